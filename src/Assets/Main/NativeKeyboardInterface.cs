/*
 * Wraps Unity's TouchScreenKeyboard behind IKeyboard and logs most calls. Open stores the keyboard
 * handle that the text, active, done and cancel accessors read through, so those calls must come
 * after Open.
 */
using UnityEngine;

namespace Assets.Main
{
	public class NativeKeyboardInterface : IKeyboard
	{
		/// <summary>
		/// Null until Open runs. Each Open replaces it with the handle of a newly opened keyboard.
		/// </summary>
		protected TouchScreenKeyboard mKeyboard;
		
		public NativeKeyboardInterface ()
		{
		}

		public void Open(string startString)
		{
			mKeyboard = TouchScreenKeyboard.Open (startString);
			Debug.Log ("NativeKeyboard Open");
		}

		public void HideInput(bool hide)
		{
			// This is a static flag, so it does not depend on mKeyboard and works before Open.
			TouchScreenKeyboard.hideInput = hide;
			Debug.Log ("NativeKeyboard hide: " + hide);
		}

		public bool Visible()
		{
			return TouchScreenKeyboard.visible;
		}

		public string GetText()
		{
			Debug.Log ("NativeKeyboard GetText: " + mKeyboard.text);
			return mKeyboard.text;
		}

		public void SetText(string value)
		{
			Debug.Log ("NativeKeyboard SetText:" + value);
			mKeyboard.text = value;
		}

		public bool IsActive()
		{
			Debug.Log ("NativeKeyboard IsActive:" + mKeyboard.active);
			return mKeyboard.active;
		}

		public void SetActive(bool active)
		{
			Debug.Log ("NativeKeyboard SetActive: " + active);
			mKeyboard.active = active;
		}

		public bool IsDone()
		{
			Debug.Log ("NativeKeyboard IsDone: " + mKeyboard.done);
			return mKeyboard.done;
		}

		public bool WasCancelled()
		{
			Debug.Log ("NativeKeyboard WasCancelled: " + mKeyboard.wasCanceled);
			return mKeyboard.wasCanceled;
		}

		public string GetInProgressText()
		{
			// Reads the IME composition string from Input, not from the keyboard handle.
			return Input.compositionString;
		}
	}
}
