using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Helpers used all over the client: logging, finding and switching objects in a hierarchy,
/// routing button presses, formatting strings with the "%@" / "%d" specifiers of the game's text
/// data, loading resources and the addresses of the servers.
///
/// The server addresses are settings read once from the environment; their defaults point at the
/// game-server stand-in on this machine (HTTP on port 8480):
///   PATCH_SERVER_ROOT   the folder of the patch server's pages, ending with "/"
///                       (default http://127.0.0.1:8480/)
///   PATCH_SERVER_ADDR   the page that answers the patch version and world list
///                       (default PATCH_SERVER_ROOT + "patchInfo.aspx")
///   SERVER_STATUS_ADDR  the page that answers the servers' status
///                       (default PATCH_SERVER_ROOT + "serverStatus.aspx")
///   OBB_DOWNLOAD_ADDR   the expansion file that the Android client fetches when it has none
///                       (default PATCH_SERVER_ROOT + "obb/main.obb")
///   INTERNET_TEST_ADDR  the address pinged to tell whether the internet can be reached
///                       (default 127.0.0.1)
/// </summary>
internal static class CUtilities
{
	//////////////////////////////////////////////////////////////
	// Settings
	//////////////////////////////////////////////////////////////

	private const string HW_DEFAULT_PATCH_SERVER_ROOT = "http://127.0.0.1:8480/";
	private const string HW_DEFAULT_PATCH_PAGE = "patchInfo.aspx";
	private const string HW_DEFAULT_SERVER_STATUS_PAGE = "serverStatus.aspx";
	private const string HW_DEFAULT_OBB_PAGE = "obb/main.obb";
	private const string HW_DEFAULT_INTERNET_TEST_ADDR = "127.0.0.1";

	/// <summary>
	/// The version of this client, sent to the patch server ("cver") and compared with the latest
	/// client version that the server answers: a client older than that one may not play.
	/// </summary>
	internal const int INTERNAL_APP_VERSION = 100;

	internal static readonly string PATCH_SERVER_ROOT = ReadRootSetting("PATCH_SERVER_ROOT", HW_DEFAULT_PATCH_SERVER_ROOT);
	internal static readonly string PATCH_SERVER_ADDR = ReadSetting("PATCH_SERVER_ADDR", PATCH_SERVER_ROOT + HW_DEFAULT_PATCH_PAGE);
	internal static readonly string SERVER_STATUS_ADDR = ReadSetting("SERVER_STATUS_ADDR", PATCH_SERVER_ROOT + HW_DEFAULT_SERVER_STATUS_PAGE);
	internal static readonly string OBB_DOWNLOAD_ADDR = ReadSetting("OBB_DOWNLOAD_ADDR", PATCH_SERVER_ROOT + HW_DEFAULT_OBB_PAGE);
	internal static readonly string INTERNET_TEST_ADDR = ReadSetting("INTERNET_TEST_ADDR", HW_DEFAULT_INTERNET_TEST_ADDR);

	/// <summary>
	/// Progress of the file being downloaded, 0 to 100; FileDownloader sets it and the downloading
	/// screen shows it.
	/// </summary>
	internal static int downloadPercentage = 0;

	/// <summary>
	/// Set when the expansion file had to be fetched by the client itself rather than by the store.
	/// </summary>
	internal static bool obbDownloadedManually = false;

	private static string ReadSetting(string name, string defaultValue)
	{
		string value = Environment.GetEnvironmentVariable(name);
		if (string.IsNullOrEmpty(value))
		{
			return defaultValue;
		}
		return value.Trim();
	}

	/// <summary>
	/// The pages are appended to the root, so the root always ends with "/".
	/// </summary>
	private static string ReadRootSetting(string name, string defaultValue)
	{
		string value = ReadSetting(name, defaultValue);
		if (!value.EndsWith("/"))
		{
			value += "/";
		}
		return value;
	}

	//////////////////////////////////////////////////////////////
	// Logging
	//////////////////////////////////////////////////////////////

	internal static void logDebug(string message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// Logs the label with the memory that the managed heap holds now.
	/// </summary>
	internal static void LogHeapSize(string label)
	{
		long heapBytes = GC.GetTotalMemory(false);
		logDebug(label + " heap size: " + (heapBytes / 1024) + " KB");
	}

	//////////////////////////////////////////////////////////////
	// Hierarchy
	//////////////////////////////////////////////////////////////

	/// <summary>
	/// The first object named childName below parent, at any depth, active or not; children are
	/// searched in order, each one's own children before its next sibling. Null if none or if
	/// parent is null. Also called on the object itself: gameObject.RecursiveFind(name).
	/// </summary>
	internal static GameObject RecursiveFind(this GameObject parent, string childName)
	{
		if (parent == null)
		{
			logDebug("RecursiveFind: no parent to look for " + childName + " in");
			return null;
		}

		foreach (Transform child in parent.transform)
		{
			if (child.name == childName)
			{
				return child.gameObject;
			}
			GameObject found = RecursiveFind(child.gameObject, childName);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the object and every object below it active or inactive.
	/// </summary>
	internal static void SetActiveRecursively(GameObject root, bool active)
	{
		if (root == null)
		{
			return;
		}

		root.SetActive(active);
		foreach (Transform child in root.transform)
		{
			SetActiveRecursively(child.gameObject, active);
		}
	}

	/// <summary>
	/// Puts the object and every object below it on the layer.
	/// </summary>
	internal static void SetLayerRecursively(GameObject root, int layer)
	{
		if (root == null)
		{
			return;
		}

		root.layer = layer;
		foreach (Transform child in root.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	/// <summary>
	/// Routes a click on each button in the handler's ButtonContainingObject (the object itself and
	/// every object below it that can be touched: one with a collider or a button or toggle of the
	/// UI kit) to handler.ButtonPressed, with the button's object. A part below it that carries a
	/// handler of its own (a popup or page) keeps its buttons to that handler. A button is bound
	/// once however often this is called.
	/// </summary>
	internal static void SetUpButtonManager(IButtonHandler handler)
	{
		if (handler == null)
		{
			return;
		}

		GameObject container = handler.ButtonContainingObject;
		if (container == null)
		{
			logDebug("SetUpButtonManager: the handler has no object holding its buttons");
			return;
		}

		List<GameObject> buttons = new List<GameObject>();
		CollectButtons(container, handler, true, buttons);
		UIEventListener.VoidDelegate pressed = handler.ButtonPressed;
		for (int i = 0; i < buttons.Count; i++)
		{
			UIEventListener listener = UIEventListener.Get(buttons[i]);
			listener.onClick -= pressed;
			listener.onClick += pressed;
		}
	}

	private static void CollectButtons(GameObject root, IButtonHandler handler, bool isContainer, List<GameObject> buttons)
	{
		if (!isContainer)
		{
			MonoBehaviour[] scripts = root.GetComponents<MonoBehaviour>();
			for (int i = 0; i < scripts.Length; i++)
			{
				IButtonHandler other = scripts[i] as IButtonHandler;
				if (other != null && other != handler)
				{
					return;
				}
			}
		}

		if (root.GetComponent<Collider>() != null ||
			root.GetComponent<UIButton>() != null ||
			root.GetComponent<UIImageButton>() != null ||
			root.GetComponent<UIToggle>() != null)
		{
			buttons.Add(root);
		}

		foreach (Transform child in root.transform)
		{
			CollectButtons(child.gameObject, handler, false, buttons);
		}
	}

	/// <summary>
	/// Moves the content of a scroll view by the drag, kept inside the view's bounds.
	/// </summary>
	internal static void ManualDrag(UIScrollView scrollView, Vector2 drag)
	{
		if (scrollView == null)
		{
			return;
		}

		scrollView.MoveRelative(new Vector3(drag.x, drag.y, 0.0f));
		scrollView.RestrictWithinBounds();
	}

	/// <summary>
	/// The index in Input.touches of the touch of the finger, or -1 when that finger is no longer
	/// on the screen.
	/// </summary>
	internal static int getTouchWithFingerID(int fingerID)
	{
		Touch[] touches = Input.touches;
		for (int i = 0; i < touches.Length; i++)
		{
			if (touches[i].fingerId == fingerID)
			{
				return i;
			}
		}
		return -1;
	}

	//////////////////////////////////////////////////////////////
	// Strings
	//////////////////////////////////////////////////////////////

	/// <summary>
	/// Fills the specifiers of the format with the arguments in turn, printf style as in the game's
	/// text data: "%@" and "%s" the argument's text, "%d" "%i" "%u" "%ld" a whole number, "%f" (with
	/// an optional precision, "%.1f") a decimal, "%x" hexadecimal, "%c" a character and "%%" a
	/// percent sign; "%2$@" takes the second argument. A specifier without an argument stays as
	/// written, and arguments without a specifier are left out.
	/// </summary>
	internal static string CreateFormattedString(string format, params object[] args)
	{
		if (format == null)
		{
			return string.Empty;
		}
		if (args == null)
		{
			args = new object[0];
		}

		StringBuilder result = new StringBuilder(format.Length + 16);
		int nextArg = 0;
		int i = 0;
		while (i < format.Length)
		{
			char c = format[i];
			if (c != '%' || i + 1 >= format.Length)
			{
				result.Append(c);
				i++;
				continue;
			}

			if (format[i + 1] == '%')
			{
				result.Append('%');
				i += 2;
				continue;
			}

			// %[n$][flags][width][.precision][length]conversion
			int j = i + 1;
			int position = -1;
			int digitsStart = j;
			while (j < format.Length && char.IsDigit(format[j]))
			{
				j++;
			}
			if (j > digitsStart && j < format.Length && format[j] == '$')
			{
				position = int.Parse(format.Substring(digitsStart, j - digitsStart)) - 1;
				j++;
			}
			else
			{
				j = digitsStart;
			}

			bool leftAlign = false;
			bool zeroPad = false;
			bool plusSign = false;
			while (j < format.Length && "-+ 0#".IndexOf(format[j]) >= 0)
			{
				if (format[j] == '-') leftAlign = true;
				if (format[j] == '0') zeroPad = true;
				if (format[j] == '+') plusSign = true;
				j++;
			}

			int width = 0;
			while (j < format.Length && char.IsDigit(format[j]))
			{
				width = width * 10 + (format[j] - '0');
				j++;
			}

			int precision = -1;
			if (j < format.Length && format[j] == '.')
			{
				j++;
				precision = 0;
				while (j < format.Length && char.IsDigit(format[j]))
				{
					precision = precision * 10 + (format[j] - '0');
					j++;
				}
			}

			while (j < format.Length && "hlqLzjt".IndexOf(format[j]) >= 0)
			{
				j++;
			}

			if (j >= format.Length || "@sdiuxXfFeEgGc".IndexOf(format[j]) < 0)
			{
				// Not a specifier: the percent sign is plain text.
				result.Append(c);
				i++;
				continue;
			}

			char conversion = format[j];
			int argIndex = (position >= 0) ? position : nextArg;
			if (position < 0)
			{
				nextArg++;
			}

			if (argIndex >= args.Length)
			{
				result.Append(format, i, j + 1 - i);
				i = j + 1;
				continue;
			}

			string text = FormatArgument(args[argIndex], conversion, precision, plusSign);
			if (text.Length < width)
			{
				if (leftAlign)
				{
					text = text.PadRight(width);
				}
				else if (zeroPad && conversion != '@' && conversion != 's' && conversion != 'c')
				{
					bool negative = text.StartsWith("-") || text.StartsWith("+");
					string sign = negative ? text.Substring(0, 1) : string.Empty;
					string digits = negative ? text.Substring(1) : text;
					text = sign + digits.PadLeft(width - sign.Length, '0');
				}
				else
				{
					text = text.PadLeft(width);
				}
			}
			result.Append(text);
			i = j + 1;
		}
		return result.ToString();
	}

	private static string FormatArgument(object arg, char conversion, int precision, bool plusSign)
	{
		if (arg == null)
		{
			return (conversion == '@' || conversion == 's') ? "(null)" : "0";
		}

		System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
		string text;
		switch (conversion)
		{
		case 'd':
		case 'i':
		case 'u':
			text = ToWholeNumber(arg).ToString(invariant);
			break;
		case 'x':
			text = ToWholeNumber(arg).ToString("x", invariant);
			break;
		case 'X':
			text = ToWholeNumber(arg).ToString("X", invariant);
			break;
		case 'f':
		case 'F':
			text = ToDecimal(arg).ToString("F" + (precision >= 0 ? precision : 6), invariant);
			break;
		case 'e':
		case 'E':
			text = ToDecimal(arg).ToString((conversion == 'e' ? "e" : "E") + (precision >= 0 ? precision : 6), invariant);
			break;
		case 'g':
		case 'G':
			text = ToDecimal(arg).ToString("G" + (precision > 0 ? precision : 6), invariant);
			break;
		case 'c':
			text = (arg is char) ? arg.ToString() : ((char)ToWholeNumber(arg)).ToString();
			break;
		default:
			text = Convert.ToString(arg, invariant);
			if (precision >= 0 && text.Length > precision)
			{
				text = text.Substring(0, precision);
			}
			return text;
		}

		if (plusSign && !text.StartsWith("-"))
		{
			text = "+" + text;
		}
		return text;
	}

	private static long ToWholeNumber(object arg)
	{
		if (arg is float || arg is double || arg is decimal)
		{
			return (long)Math.Round(Convert.ToDouble(arg), MidpointRounding.AwayFromZero);
		}
		if (arg is Enum)
		{
			return Convert.ToInt64(arg);
		}
		long value;
		if (arg is string && long.TryParse((string)arg, out value))
		{
			return value;
		}
		try
		{
			return Convert.ToInt64(arg);
		}
		catch (Exception)
		{
			return 0;
		}
	}

	private static double ToDecimal(object arg)
	{
		double value;
		if (arg is string && double.TryParse((string)arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		try
		{
			return Convert.ToDouble(arg);
		}
		catch (Exception)
		{
			return 0.0;
		}
	}

	/// <summary>
	/// The formatted string in the colour (a colour code of the UI kit, such as "[FF0000]"); the
	/// caller closes the colour with "[-]".
	/// </summary>
	internal static string CreateFormattedColouredString(string format, string colour, params object[] args)
	{
		return (colour ?? string.Empty) + CreateFormattedString(format, args);
	}

	/// <summary>
	/// Words that the profanity filter hides; each is matched as a whole word in any case.
	/// </summary>
	private static readonly string[] HW_FILTERED_WORDS =
	{
		"arse", "arsehole", "ass", "asshole", "bastard", "bitch", "bollocks", "bugger", "cock",
		"crap", "cunt", "damn", "dick", "fag", "faggot", "fuck", "fucked", "fucker", "fucking",
		"motherfucker", "nigger", "piss", "prick", "pussy", "shit", "shite", "slut", "twat", "wank",
		"wanker", "whore",
	};

	private static Regex m_filterExpression;

	/// <summary>
	/// With filterProfanity, the text with each filtered word replaced by as many '*'; without it,
	/// the text as it is.
	/// </summary>
	internal static string GetFilteredString(string text, bool filterProfanity)
	{
		if (!filterProfanity || string.IsNullOrEmpty(text))
		{
			return text;
		}

		if (m_filterExpression == null)
		{
			string[] escaped = new string[HW_FILTERED_WORDS.Length];
			for (int i = 0; i < HW_FILTERED_WORDS.Length; i++)
			{
				escaped[i] = Regex.Escape(HW_FILTERED_WORDS[i]);
			}
			m_filterExpression = new Regex("\\b(" + string.Join("|", escaped) + ")\\b", RegexOptions.IgnoreCase);
		}

		return m_filterExpression.Replace(text, delegate(Match match) { return new string('*', match.Length); });
	}

	/// <summary>
	/// Base64 of the text's UTF-8 bytes, as the account pages of the patch server take it.
	/// </summary>
	internal static string EncodeTo64(string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		return Convert.ToBase64String(bytes);
	}

	/// <summary>
	/// A player's name without what is put before it: tags in brackets such as "(A)", caret colour
	/// codes ("^r") and colour codes of the UI kit ("[FF0000]", "[-]").
	/// </summary>
	internal static string GetNameNoPrefixes(string name)
	{
		if (name == null)
		{
			return null;
		}

		string result = Regex.Replace(name, "\\[([0-9A-Fa-f]{6}|-)\\]", string.Empty);
		result = Regex.Replace(result, "\\^[0-9A-Za-z]", string.Empty);
		result = result.Trim();
		while (result.StartsWith("("))
		{
			int close = result.IndexOf(')');
			if (close < 0)
			{
				break;
			}
			result = result.Substring(close + 1).TrimStart();
		}
		return result;
	}

	/// <summary>
	/// A masked texture comes as two textures named after it: its colours ("name_rgb") and its
	/// mask ("name_mask"); an extension stays at the end.
	/// </summary>
	internal static string getRGBName(string textureName)
	{
		return AddToTextureName(textureName, "_rgb");
	}

	internal static string getMaskName(string textureName)
	{
		return AddToTextureName(textureName, "_mask");
	}

	private static string AddToTextureName(string textureName, string ending)
	{
		if (string.IsNullOrEmpty(textureName))
		{
			return textureName;
		}

		int slash = textureName.LastIndexOf('/');
		int dot = textureName.LastIndexOf('.');
		if (dot > slash)
		{
			return textureName.Substring(0, dot) + ending + textureName.Substring(dot);
		}
		return textureName + ending;
	}

	//////////////////////////////////////////////////////////////
	// Maths
	//////////////////////////////////////////////////////////////

	internal static float DEGTORAD(float degrees)
	{
		return degrees * (float)(Math.PI / 180.0);
	}

	internal static float RADTODEG(float radians)
	{
		return radians * (float)(180.0 / Math.PI);
	}

	/// <summary>
	/// The direction on the ground that a yaw of angle degrees about the Y axis faces, as the
	/// engine turns: 0 faces +Z and 90 faces +X.
	/// </summary>
	internal static Vector3 GetDirectionFromYAngle(float angle)
	{
		float radians = DEGTORAD(angle);
		return new Vector3((float)Math.Sin(radians), 0.0f, (float)Math.Cos(radians));
	}

	/// <summary>
	/// The signed distance of point from the plane through planePoint with the normal: positive on
	/// the side that the normal points to.
	/// </summary>
	internal static float GetDistanceFromPointToPlane(Vector3 point, Vector3 planePoint, Vector3 planeNormal)
	{
		Vector3 normal = planeNormal.normalized;
		return Vector3.Dot(normal, point - planePoint);
	}

	/// <summary>
	/// The box around every renderer below root; a box of no size at root's position when there is
	/// none.
	/// </summary>
	internal static Bounds getBounds(GameObject root)
	{
		if (root == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return new Bounds(root.transform.position, Vector3.zero);
		}

		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
		{
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	//////////////////////////////////////////////////////////////
	// Rendering
	//////////////////////////////////////////////////////////////

	/// <summary>
	/// Sets the shadows of every renderer below root from its object's tag: "Shadows_Y_Y" casts and
	/// receives, "Shadows_N_Y" only receives, any other neither.
	/// </summary>
	internal static void scanForShadowCasters(GameObject root)
	{
		if (root == null)
		{
			return;
		}

		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			string tag = renderers[i].gameObject.tag;
			if (tag == "Shadows_Y_Y")
			{
				renderers[i].castShadows = true;
				renderers[i].receiveShadows = true;
			}
			else if (tag == "Shadows_N_Y")
			{
				renderers[i].castShadows = false;
				renderers[i].receiveShadows = true;
			}
			else
			{
				renderers[i].castShadows = false;
				renderers[i].receiveShadows = false;
			}
		}
	}

	//////////////////////////////////////////////////////////////
	// Platform and resources
	//////////////////////////////////////////////////////////////

	/// <summary>
	/// True on the phones and tablets, where input is by touch.
	/// </summary>
	internal static bool isMobile()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	/// <summary>
	/// Where the application's own data is: on Android the expansion file (a "main.*.obb") once one
	/// is in the expansion-file folder, else the package.
	/// </summary>
	internal static string GetDataPath()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			string mainObbPath = GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath(), true);
			if (mainObbPath != null)
			{
				return mainObbPath;
			}
		}
		return Application.dataPath;
	}

	/// <summary>
	/// The folder of the files shipped beside the game (text.db ...), ending with "/" so that a file
	/// name can follow. On Android they are inside the package, where a file cannot be opened, so
	/// the copy that ObbDecompressor unpacks into the persistent data folder is used.
	/// </summary>
	internal static string getStreamingPath()
	{
		string path = (Application.platform == RuntimePlatform.Android) ? Application.persistentDataPath : Application.streamingAssetsPath;
		if (!path.EndsWith("/"))
		{
			path += "/";
		}
		return path;
	}

	/// <summary>
	/// Loads a resource at once. The path is given with the file's extension ("TextFiles/x.txt",
	/// "Particles/y.prefab"), which Resources.Load does not take.
	/// </summary>
	internal static UnityEngine.Object loadResourceImmediate(Type type, string path)
	{
		string resourcePath = path;
		int slash = resourcePath.LastIndexOf('/');
		int dot = resourcePath.LastIndexOf('.');
		if (dot > slash)
		{
			resourcePath = resourcePath.Substring(0, dot);
		}

		UnityEngine.Object loaded = Resources.Load(resourcePath, type);
		if (loaded == null)
		{
			logDebug("failed to load resource " + path);
		}
		return loaded;
	}

	/// <summary>
	/// Opens at once the uncompressed asset bundle of the object type and file name, which is found
	/// beside the game as "&lt;type&gt;_&lt;name&gt;.unity3d" (the same file that a background
	/// loading task fetches); on Android in the folder "assets" that ObbDecompressor unpacks them
	/// into. Null if it cannot be opened.
	/// </summary>
	internal static AssetBundle loadUncompressedImmediate(Type objectType, string filename)
	{
		string folder = (Application.platform == RuntimePlatform.Android) ? getStreamingPath() + "assets/" : getStreamingPath();
		string path = folder + objectType.Name + "_" + filename + ".unity3d";
		AssetBundle bundle = AssetBundle.CreateFromFile(path);
		if (bundle == null)
		{
			logDebug("failed to open asset bundle " + path);
		}
		return bundle;
	}

	/// <summary>
	/// Drops the assets that nothing uses any more and collects the garbage.
	/// </summary>
	internal static void unloadUnusedResources()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// Starts the game again from its first scene, as after a change of graphics quality: the game
	/// in progress is left (logged out), the restarting screen is shown until the new controller's
	/// loading screen replaces it, and the objects that the last run kept across scene loads are
	/// destroyed so that the first scene makes them again.
	/// </summary>
	internal static void RestartGame()
	{
		logDebug("Restarting game");

		GameObject controllerObject = GameObject.Find("ControllerObject");
		CController controller = (controllerObject != null) ? controllerObject.GetComponent<CController>() : null;
		if (controller != null)
		{
			if (controller.m_networkManager != null)
			{
				if (controller.m_networkManager.m_loggedIn)
				{
					controller.m_networkManager.logout();
				}
				else
				{
					controller.m_networkManager.disconnect();
				}
			}
			if (controller.m_game != null)
			{
				controller.m_game.DestroyForRestart();
				controller.m_game = null;
			}
		}

		// The listeners belong to the run that ends here; the new controller adds its own.
		EventManager.instance.Clear();

		if (GameObject.Find("UIRestartingScreen") == null)
		{
			GameObject restartingScreen = new GameObject("UIRestartingScreen");
			GameObject restartingCamera = new GameObject("UIRestartingScreenCamera");
			restartingCamera.AddComponent<Camera>();
			restartingCamera.transform.parent = restartingScreen.transform;
			restartingScreen.AddComponent<UIRestartScreen>();
			GameObject.DontDestroyOnLoad(restartingScreen);
		}

		GameObject nativeXObject = GameObject.Find("NativeXHandler");
		if (nativeXObject != null)
		{
			GameObject.Destroy(nativeXObject);
		}
		if (controllerObject != null)
		{
			GameObject.Destroy(controllerObject);
		}

		Application.LoadLevel(0);
	}
}
