// The engine host's part: builds the scene the scripts look up, runs the frames in real time and
// passes the embedding app's messages from standard input, a command a line (see the README).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// Each name becomes a child "UNT-&lt;name&gt;" of the avatar with its own renderer, and `show`
	/// reports them in this order.
	/// </summary>
	private static string[] parts = { "BRACOS", "CABECA", "CABELO", "CALCA", "CAMISA_MCURTA", "CAMISA_MLONGA", "CAMISA_MLONGA_SGRAVATA", "CHAPEU_NATAL", "CHAPEU_PALHA", "CINTO", "SAPATO" };

	public static void Main(string[] args)
	{
		buildScene(args[0]);
		// Standard input is read on a background task, so frames keep running while no line comes.
		var commands = new BlockingCollection<string>();
		Task.Run(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				commands.Add(line);
			// Once input ends, `IsCompleted` turns true after the last queued command is taken,
			// and the loop stops.
			commands.CompleteAdding();
		});

		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!commands.IsCompleted)
		{
			// Each frame advances by the real time since the previous one. The `TryTake` below
			// waits at most 16 ms, which paces idle frames.
			PlayerLoop.frame((float)clock.Elapsed.TotalSeconds);
			clock.Restart();
			try
			{
				if (commands.TryTake(out var command, 16))
					run(command);
			}
			catch (Exception e)
			{
				// Messages reach the scripts through reflection, which wraps their exceptions, so
				// the inner message is logged.
				Debug.LogError((e.InnerException ?? e).Message);
			}
		}
	}

	// The server's address gives the customization URL and the translation address.
	public static GameObject buildScene(string address)
	{
		PlayerLoop.reset();
		var avatar = new GameObject("Hugo");
		var animation = avatar.AddComponent<Animation>();
		// Clips are the fixed rest and punctuation names plus every code in the tutorial resource,
		// whose codes are joined by '$'. The fingerspelling letters "@a" to "@z" are added below,
		// and every clip lasts 1 s.
		var clips = "repouso @ced @til @agu @cra @cir @exclamacao @interrogacao @ponto @espaco " + Resources.Load("tutorial").ToString().Replace('$', ' ');
		foreach (var name in clips.Split(' ').Concat("abcdefghijklmnopqrstuvwxyz".Select(c => "@" + c)))
			animation.AddClip(new AnimationClip { name = name, length = 1 }, name);

		var hugo = avatar.AddComponent<Hugo>();
		hugo.hugo = avatar;
		hugo.customURL = address + "/custom.json";
		avatar.AddComponent<Rotate>();
		foreach (var part in parts)
		{
			var child = new GameObject("UNT-" + part);
			child.transform.parent = avatar.transform;
			child.AddComponent<SkinnedMeshRenderer>();
		}

		var camera = new GameObject("Camera");
		camera.AddComponent<Camera>();
		var pinch = camera.AddComponent<PinchCamera>();
		pinch.camTransform = camera.transform;
		pinch.camZoomInTransform = new GameObject("ZoomIn").transform;
		pinch.camZoomInTransform.localPosition = new Vector3(0, 1, -2);
		pinch.camZoomOutTransform = new GameObject("ZoomOut").transform;
		pinch.camZoomOutTransform.localPosition = new Vector3(0, 1, -4);
		camera.AddComponent<SetFullScreen>();

		var subtitle = new GameObject("Subtitle");
		subtitle.AddComponent<RectTransform>();
		subtitle.AddComponent<Text>();
		subtitle.AddComponent<Subtitle>();

		// This runs before any frame, so the address arrives before any `Start` has run.
		avatar.SendMessage("setTranslateServerURL", address);
		return avatar;
	}

	// One frame of input, "show", or a message: "<object> <method> [argument]".
	public static void run(string command)
	{
		// At most three pieces, so the argument keeps its spaces: "Hugo sign Olá, tudo bem?" gives
		// "Hugo", "sign", "Olá, tudo bem?".
		var words = command.Split(' ', 3);
		float value() => UnityScript.Lang.UnityBuiltins.parseFloat(words[1]);
		switch (words[0])
		{
			case "tap":
				// A single tap ending this frame; the player loop clears it after the frame.
				Input.touches = new[] { new Touch { tapCount = 1, phase = TouchPhase.Ended } };
				break;
			case "scroll":
				Input.axes["Mouse ScrollWheel"] = value();
				break;
			case "pinch":
				// The fingers had been 100 apart and are now 100 + value apart; for "pinch -4",
				// the finger at -48 came from -50 and the one at 48 from 50.
				Touch finger(float side) => new Touch { phase = TouchPhase.Moved, position = new Vector2(side * (50 + value() / 2), 0), deltaPosition = new Vector2(side * value() / 2, 0), deltaTime = 0.01f };
				Input.touches = new[] { finger(-1), finger(1) };
				break;
			case "drag":
				Input.axes["Mouse X"] = value();
				// The drag message goes straight to the avatar, which reads the axis set on the
				// line above.
				GameObject.Find("Hugo").SendMessage("OnMouseDrag", null);
				break;
			case "show":
				Console.WriteLine("subtitle \"" + Subtitle.uiText.text + "\" x " + Subtitle.trans.localPosition.x + (Subtitle.uiText.enabled ? "" : " hidden"));
				var animation = GameObject.Find("Hugo").GetComponent<Animation>();
				// Prints the first clip playing, or nothing after "clip " when none is.
				Console.WriteLine("clip " + animation.Cast<AnimationState>().FirstOrDefault(state => animation.IsPlaying(state.name))?.name);
				Console.WriteLine("camera " + GameObject.Find("Camera").transform.localPosition + ", avatar turned " + GameObject.Find("Hugo").transform.eulerAngles.y);
				foreach (var part in parts)
				{
					var renderer = GameObject.Find("Hugo/UNT-" + part).GetComponent<Renderer>();
					Console.WriteLine("UNT-" + part + " " + renderer.material.mainTexture?.name + " " + renderer.material.mainTexture?.bytes.Length + " bytes" + (renderer.enabled ? "" : " hidden"));
				}
				break;
			default:
				// A first word naming no object is ignored. A one-word command naming an object
				// throws, and the exception is logged by `Main`.
				GameObject.Find(words[0])?.SendMessage(words[1], words.Length > 2 ? words[2] : null);
				break;
		}
	}
}
