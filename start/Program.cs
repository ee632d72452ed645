// The start: the engine's part of starting the client, and no more. It makes what the first scene
// holds (the objects that the code finds by name before it creates anything itself), steps frames
// through the engine stand-in's loop and reads typed lines from standard input, as a person at the
// device would act:
//   frames N          run N frames (about 30 a second)
//   click PATH        a tap on the widget at PATH: a finger put down on it (the pointer there, the
//                     mouse button held; where `point` left the pointer on the widget, there) and
//                     lifted (OnPress true, OnPress false, OnClick)
//                     (PATH#N: the N-th of the objects that have that path, as show lists them)
//   type PATH TEXT    the keyboard's text into the input at PATH, then its submit ("" types nothing)
//   drag PATH DX [DY] a finger put down on the widget at PATH (the pointer there, the mouse button
//                     held), moved by DX (and DY) pixels over ten frames, then lifted there
//   hold PATH N       a finger put down on the widget at PATH as click does, held for N frames
//                     (OnPress true, the frames, OnPress false; no click)
//   key KEY N         the key (w, a, s, d ...) held down for N frames, then let go
//   point X Y         the pointer put at screen position X Y (pixels from the bottom left), where
//                     the next tap on a widget that lies there falls (clickableLayer: the world)
//   show              each active widget with its text: what the screen shows
//   sounds            each playing audio source with its clip: what the speaker plays
//   images            each shown texture widget with its texture: the pictures the screen shows
//   touch             a finger on the screen for one frame (Input.touches)
//   keyboard CAPTION  a tap on the on-screen keyboard's key with that caption (OnScreenKeyboard.PressKey);
//                     with the device's own keyboard open instead, CAPTION becomes its text (Enter
//                     or Done: its Return)
//   pause, resume     the program goes to the background and comes back (OnApplicationPause)
//   quit              ends the program
// A level that the code loads (Application.LoadLevel and its kin) is filled from the view
// Resources/levels/<name>.prefab when there is one: its top objects become the scene's roots.
// Application.LoadLevel(0), the first scene again, makes what the first scene holds again.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	const int FRAME_MILLISECONDS = 33;

	public static int Main(string[] args)
	{
		EngineLoop.LevelLoaded += FillLevel;
		EngineLoop.LevelLoaded += delegate(string level) { if (level == "0") CreateFirstScene(); };
		CreateFirstScene();
		string line;
		while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string answer = Execute(line);
			if (answer == null)
			{
				break;
			}
			if (answer.Length > 0)
			{
				Console.WriteLine(answer);
			}
		}
		// the engine ends the process on quit, whatever threads the game still runs
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// The first scene: "ControllerObject" with CController and its audio source, its overlay camera and anchor and the
	/// downloading screen that CController.Start finds under it, and "NativeXHandler", the ads
	/// plug-in's object.
	/// </summary>
	public static GameObject CreateFirstScene()
	{
		GameObject nativeX = new GameObject("NativeXHandler");
		nativeX.AddComponent<NativeXHandler>();

		GameObject controller = new GameObject("ControllerObject");
		GameObject camera = AddChild(controller, "ControllerOverlaysCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		GameObject anchor = AddChild(camera, "ControllerOverlaysAnchor");
		anchor.AddComponent<UIAnchor>();
		AddChild(anchor, "Panel").AddComponent<UIPanel>();
		GameObject downloadingScreen = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/DownloadingScreenTemplate"));
		downloadingScreen.name = "DownloadingScreenTemplate";
		downloadingScreen.transform.parent = controller.transform;
		// the music plays from the controller's audio source (CSoundManager.playMusic)
		controller.AddComponent<AudioSource>();
		controller.AddComponent<CController>();
		return controller;
	}

	/// <summary>
	/// What the level holds: the top objects of its view, made roots of the scene.
	/// </summary>
	static void FillLevel(string level)
	{
		GameObject view = Resources.Load("levels/" + level) as GameObject;
		if (view == null)
		{
			return;
		}
		// made asleep, so that each top object wakes as a root under its own name, in order
		view.SetActive(false);
		GameObject holder = (GameObject)UnityEngine.Object.Instantiate(view);
		view.SetActive(true);
		foreach (Transform root in holder.transform.Cast<Transform>().ToList())
		{
			root.parent = null;
		}
		UnityEngine.Object.DestroyImmediate(holder);
	}

	static GameObject AddChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>
	/// Carries out one typed line and gives what it prints; null for quit.
	/// </summary>
	public static string Execute(string line)
	{
		string[] words = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return string.Empty;
		}
		switch (words[0])
		{
		case "frames":
			int count = words.Length > 1 ? int.Parse(words[1]) : 1;
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
			{
				EngineLoop.Step();
				Thread.Sleep(FRAME_MILLISECONDS);
			}
			return string.Empty;
		case "click":
			words = new string[] { words[0], line.Trim().Substring(words[0].Length).Trim() };	// a name may hold spaces
			return Widget(words, 2) is GameObject button ? (UICamera.Click(button) ? string.Empty : "not touchable: " + words[1]) : "not found: " + Path(words);
		case "hold":
			return Widget(words, 3) is GameObject held ? (UICamera.Hold(held, () => Execute("frames " + words[2]), false) ? string.Empty : "not touchable: " + words[1]) : "not found: " + Path(words);
		case "key":
			if (words.Length < 3 || !Enum.TryParse(words[1], true, out KeyCode key))
			{
				return "usage: key KEY FRAMES";
			}
			Input.SetKey(key, true);
			Execute("frames " + words[2]);
			Input.SetKey(key, false);
			return Execute("frames 1");
		case "point":
			string[] xy = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (xy.Length < 3 || !float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x) ||
				!float.TryParse(xy[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y))
			{
				return "usage: point X Y";
			}
			Input.mousePosition = new Vector3(x, y, 0f);
			return string.Empty;
		case "type":
			return Widget(words, 3) is GameObject input ? (UICamera.Type(input, words[2] == "\"\"" ? string.Empty : words[2]) ? string.Empty : "not touchable: " + words[1]) : "not found: " + Path(words);
		case "drag":
			string[] parts = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int numbers = parts.Length > 3 && float.TryParse(parts[parts.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 2 : 1;
			if (parts.Length >= 3)
			{
				words = new string[] { words[0], string.Join(" ", parts, 1, parts.Length - 1 - numbers), string.Join(" ", parts, parts.Length - numbers, numbers) };	// a path may hold spaces; the last one or two numbers are the move
			}
			return Widget(words, 3) is GameObject bar ? (UICamera.Drag(bar, Delta(words[2]), () => Execute("frames 1")) ? string.Empty : "not touchable: " + words[1]) : "not found: " + Path(words);
		case "show":
			return UICamera.Describe();
		case "sounds":
			return Sounds();
		case "images":
			return Images();
		case "touch":
			Input.SetTouches(new Touch { phase = TouchPhase.Began });
			EngineLoop.Step();
			Input.SetTouches();
			return string.Empty;
		case "keyboard":
			if (words.Length < 2)
			{
				return "usage: keyboard CAPTION";
			}
			string caption = line.Trim().Substring(9);
			if (CController.onScreenKeyboard.GetKeyboardObject() != null)
			{
				CController.onScreenKeyboard.GetKeyboard().PressKey(caption);
				return string.Empty;
			}
			bool done = caption == "Enter" || caption == "Done";
			return TouchScreenKeyboard.Feed(done ? null : caption, done) ? string.Empty : "no keyboard open";
		case "pause":
		case "resume":
			EngineLoop.SetPaused(words[0] == "pause");
			return string.Empty;
		case "quit":
			return null;
		default:
			return "unknown command: " + words[0];
		}
	}

	/// <summary>
	/// Each shown texture widget (UITexture) with a texture: its object's path and its texture's name.
	/// </summary>
	static string Images()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UITexture)))
		{
			UITexture image = (UITexture)o;
			if (image.isVisible && image.mainTexture != null)
			{
				sb.Append(NGUITools.GetPath(image.transform)).Append(": image \"").Append(image.mainTexture.name).Append("\"\n");
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Each playing audio source: its object's path, its clip and whether it loops.
	/// </summary>
	static string Sounds()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			AudioSource source = (AudioSource)o;
			if (source.isPlaying && source.clip != null)
			{
				sb.Append(NGUITools.GetPath(source.transform)).Append(": sound \"").Append(source.clip.name).Append('"').Append(source.loop ? " loop" : "").Append('\n');
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// The object at the path (GameObject.Find); PATH#N is the N-th shown object of that path, in the
	/// order that show lists them, where several have the same path (the rows of a list).
	/// </summary>
	static GameObject Widget(string[] words, int needed)
	{
		if (words.Length < needed)
		{
			return null;
		}
		int mark = words[1].LastIndexOf('#');
		int n;
		if (mark < 0 || !int.TryParse(words[1].Substring(mark + 1), out n) || n < 1)
		{
			return GameObject.Find(words[1]);
		}
		string path = words[1].Substring(0, mark);
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
		{
			Transform t = (Transform)o;
			string full = NGUITools.GetPath(t);
			if (t.gameObject.activeInHierarchy && (full == path || full.EndsWith("/" + path)) && --n == 0)
			{
				return t.gameObject;
			}
		}
		return null;
	}

	/// "DX DY" in pixels, or null when it is not two numbers.
	/// "DX" or "DX DY": how far a drag moves, in pixels.
	static Vector2 Delta(string text)
	{
		string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 0f);
	}

	static string Path(string[] words)
	{
		return words.Length > 1 ? words[1] : "(no path)";
	}
}
