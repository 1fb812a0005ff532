// Stand-in for the Unity engine: objects, components and the player loop, written from what the
// scripts call. Nothing is rendered; the host calls PlayerLoop.frame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		// As in Unity, an object tests true when it exists.
		public static implicit operator bool(Object o)
		{
			return o != null;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			all.Add(this);
		}

		public Transform transform => GetComponent<Transform>();

		// A RectTransform replaces the Transform, as in Unity.
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			if (component is Transform)
				components.RemoveAll(c => c is Transform);
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// "Hugo/UNT-CABECA" is a path from a root object; a bare name finds the object at any depth.
		public static GameObject Find(string name)
		{
			return all.FirstOrDefault(g => ("/" + g.path()).EndsWith("/" + name));
		}

		private string path()
		{
			return (transform.parent ? transform.parent.gameObject.path() + "/" : "") + name;
		}

		// Calls the public method of that name on each component, with the value converted to its one
		// parameter or left out; an IEnumerator result runs as a coroutine.
		public void SendMessage(string methodName, string value)
		{
			var received = false;
			foreach (var component in components.ToArray())
			{
				var method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
				if (method == null)
					continue;

				var parameters = method.GetParameters();
				var result = method.Invoke(component, parameters.Length == 0 ? null : new[] { Convert.ChangeType(value, parameters[0].ParameterType, CultureInfo.InvariantCulture) });
				if (result is IEnumerator routine)
					((MonoBehaviour)component).StartCoroutine(routine);
				received = true;
			}

			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		// Runs the routine at once up to its first yield, then once a frame in the player loop.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			coroutine.step();
			if (!coroutine.done)
				PlayerLoop.coroutines.Add(coroutine);
			return coroutine;
		}

		internal object call(string methodName)
		{
			return GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public class WaitForSeconds
	{
		internal float until;

		public WaitForSeconds(float seconds)
		{
			until = Time.time + seconds;
		}
	}

	public class Coroutine
	{
		private Stack<IEnumerator> routines = new Stack<IEnumerator>();
		private object waitFor;
		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			routines.Push(routine);
		}

		// Resumes unless what it yielded still waits; null and other values wait one frame, a yielded
		// IEnumerator runs nested.
		internal void step()
		{
			if (waitFor is WaitForSeconds seconds && Time.time < seconds.until || waitFor is Coroutine coroutine && !coroutine.done || waitFor is WWW www && !www.isDone)
				return;

			while (routines.Count > 0)
			{
				if (!routines.Peek().MoveNext())
				{
					routines.Pop();
					continue;
				}

				waitFor = routines.Peek().Current;
				if (waitFor is IEnumerator nested)
					routines.Push(nested);
				else
					return;
			}

			done = true;
		}
	}

	public static class PlayerLoop
	{
		internal static List<Coroutine> coroutines = new List<Coroutine>();

		// One frame: time advances by the frame's seconds x timeScale, Start runs once before a
		// behaviour's first Update, then coroutines and animations step; the frame's input is dropped.
		public static void frame(float seconds)
		{
			Time.time += seconds * Time.timeScale;

			var components = GameObject.all.SelectMany(g => g.components).ToArray();
			foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => b.enabled && !b.started).ToArray())
			{
				behaviour.started = true;
				if (behaviour.call("Start") is IEnumerator routine)
					behaviour.StartCoroutine(routine);
			}

			foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => b.enabled))
				behaviour.call("Update");

			foreach (var coroutine in coroutines.ToArray())
				coroutine.step();
			coroutines.RemoveAll(c => c.done);

			foreach (var animation in components.OfType<Animation>())
				animation.frame();

			Input.touches = new Touch[0];
			Input.axes.Clear();
		}

		// A new scene: objects, coroutines, time, input and the loaded prefs are dropped.
		public static void reset()
		{
			GameObject.all.Clear();
			coroutines.Clear();
			Time.time = 0;
			Time.timeScale = 1;
			Screen.fullScreen = true;
			Input.touches = new Touch[0];
			Input.axes.Clear();
			PlayerPrefs.prefs = null;
		}
	}

	public static class Time
	{
		public static float time;
		public static float timeScale = 1;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Application
	{
		public static bool isEditor = false;

		// The page that embeds the player would receive this call; here the host reads it on standard
		// output.
		public static void ExternalCall(string functionName, params object[] args)
		{
			Console.WriteLine(functionName + " " + string.Join(" ", args));
		}
	}

	public static class Screen
	{
		public static bool fullScreen = true;
	}

	public static class Input
	{
		// Set by the host for one frame.
		public static Touch[] touches = new Touch[0];
		public static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static int touchCount => touches.Length;

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static float GetAxis(string axisName)
		{
			return axes.GetValueOrDefault(axisName);
		}
	}

	public enum TouchPhase
	{
		Moved,
		Ended
	}

	public struct Touch
	{
		public int tapCount;
		public TouchPhase phase;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude => MathF.Sqrt(x * x + y * y);

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up => new Vector3(0, 1, 0);

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180;
	}

	public class Transform : Component
	{
		public Transform parent;
		public Vector3 localPosition;
		public Vector3 eulerAngles;

		// Angles add up as Euler angles: exact for turns about one axis, the only kind made here.
		public void Rotate(Vector3 axis, float angle)
		{
			eulerAngles = eulerAngles + axis * angle;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public class Camera : Behaviour
	{
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	// Keeps the image's bytes undecoded: no renderer is rebuilt.
	public class Texture : Object
	{
		public byte[] bytes = new byte[0];
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}
	}

	public enum TextAnchor
	{
		MiddleLeft,
		MiddleCenter
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public int fontSize;
		public TextAnchor alignment;

		// Estimated: no font is rendered, a character takes half the font size.
		public float preferredWidth => text.Length * fontSize * 0.5f;
	}
}
