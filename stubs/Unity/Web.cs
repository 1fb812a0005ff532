// Stand-in for Unity's WWW, WWWForm, Resources, TextAsset, PlayerPrefs and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	// A GET, or a POST of the form's fields, on a background task.
	public class WWW
	{
		private static HttpClient client = new HttpClient();
		private Task request;
		private byte[] bytes = new byte[0];
		public string text = "";
		public string error;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			request = Task.Run(async () =>
			{
				try
				{
					var response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					bytes = await response.Content.ReadAsByteArrayAsync();
					text = Encoding.UTF8.GetString(bytes);
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					error = e.Message;
				}
			});
		}

		public bool isDone => request.IsCompleted;

		/// <summary>
		/// The bytes are kept undecoded and the texture's size is left as it was, unlike Unity,
		/// which decodes the image into the texture.
		/// </summary>
		public void LoadImageIntoTexture(Texture2D texture)
		{
			texture.bytes = bytes;
		}
	}

	public class TextAsset : Object
	{
		private string text;

		public TextAsset(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}

	// Loads from the Resources folder beside the program: .txt as TextAsset, .png as Texture2D.
	public static class Resources
	{
		/// <summary>
		/// Only .txt and .png files are found, unlike Unity, which loads any asset type.
		/// </summary>
		public static Object Load(string path)
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(file + ".txt"))
				return new TextAsset(File.ReadAllText(file + ".txt"));
			if (File.Exists(file + ".png"))
				return new Texture2D(0, 0) { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file + ".png") };
			return null;
		}
	}

	// Kept in a JSON file, in the working folder unless path points elsewhere.
	public static class PlayerPrefs
	{
		public static string path = "PlayerPrefs.json";
		internal static Dictionary<string, string> prefs;

		private static Dictionary<string, string> all => prefs ??= File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

		public static string GetString(string key)
		{
			return all.GetValueOrDefault(key, "");
		}

		public static void SetString(string key, string value)
		{
			all[key] = value;
		}

		public static int GetInt(string key)
		{
			return int.TryParse(GetString(key), out var value) ? value : 0;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static void Save()
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(all));
		}
	}

	// Fills public fields; a type without a parameterless constructor is created uninitialized.
	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			var result = typeof(T).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance<T>() : (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
			JsonConvert.PopulateObject(json, result);
			return result;
		}
	}
}
