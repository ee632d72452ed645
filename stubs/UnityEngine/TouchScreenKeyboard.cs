// Stand-in for the game engine's on-screen keyboard of the device. Nothing is shown: the start (and
// the tests) type into the keyboard that was opened last with TouchScreenKeyboard.Feed.
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		static TouchScreenKeyboard s_last;

		public static bool hideInput { get; set; }

		/// A keyboard is open and not yet done.
		public static bool visible { get { return s_last != null && s_last.active && !s_last.done; } }

		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }

		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false); }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
		{
			s_last = new TouchScreenKeyboard { text = text ?? string.Empty, active = true };
			return s_last;
		}

		/// Types into the keyboard opened last: its text becomes the given text (null leaves it); done
		/// (Return or Cancel pressed) closes it. Returns false when no keyboard is open.
		public static bool Feed(string text, bool done, bool canceled = false)
		{
			if (s_last == null || s_last.done) return false;
			if (text != null) s_last.text = text;
			if (done)
			{
				s_last.done = true;
				s_last.wasCanceled = canceled;
				s_last.active = false;
			}
			return true;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default,
		ASCIICapable,
		NumbersAndPunctuation,
		URL,
		NumberPad,
		PhonePad,
		NamePhonePad,
		EmailAddress,
	}
}
