// Stands in for the on-screen keyboard plug-in (OnScreenKeyboard, the drawn QWERTY keyboard of the prefab
// OnScreenKeyboard/Prefabs/SimpleQWERTY_Square). Nothing is drawn: a tap on a key comes in through PressKey (from the
// start's typed input), and GetKeyPressed hands the keys on one a call, as the drawn keyboard does one a frame.
using System.Collections.Generic;
using UnityEngine;

public class OnScreenKeyboard : MonoBehaviour
{
	/// <summary>Style of the key captions (the caller sets the font size for the screen).</summary>
	public GUIStyle keyStyle = new GUIStyle();
	/// <summary>Size of the wide keys (Shift, Backspace, Enter, Done ...).</summary>
	public Vector2 lgeKeySize = new Vector2(160f, 91f);
	/// <summary>Size of a letter key.</summary>
	public Vector2 stdKeySize = new Vector2(91f, 91f);
	/// <summary>Size of the space bar.</summary>
	public Vector2 spaceKeySize = new Vector2(640f, 91f);

	private const int KEY_ROWS = 4;

	private readonly Queue<string> m_pressed = new Queue<string>();
	private ShiftState m_shiftState = ShiftState.Off;

	/// <summary>
	/// The screen area that the keyboard covers (GUI coordinates, top down): the whole width, at the
	/// bottom, four rows of keys and the row of the space bar high.
	/// </summary>
	public Rect screenRect
	{
		get
		{
			float height = KEY_ROWS * stdKeySize.y + spaceKeySize.y;
			return new Rect(0f, Screen.height - height, Screen.width, height);
		}
	}

	/// <summary>A tap on the key with this caption (e.g. "q", "Space", "Enter", "Done", "⌫ ", "⇧ ", "123").</summary>
	public void PressKey(string keyCaption)
	{
		m_pressed.Enqueue(keyCaption);
	}

	/// <summary>
	/// The next key tapped, or an empty string. A letter comes in capitals under Shift or Caps Lock;
	/// Shift holds for one letter.
	/// </summary>
	public string GetKeyPressed()
	{
		if (m_pressed.Count == 0) {
			return string.Empty;
		}
		string key = m_pressed.Dequeue();
		if (key.Length == 1 && char.IsLetter(key[0])) {
			if (m_shiftState == ShiftState.Shift || m_shiftState == ShiftState.CapsLock) {
				key = key.ToUpperInvariant();
			}
			if (m_shiftState == ShiftState.Shift) {
				m_shiftState = ShiftState.Off;
			}
		}
		return key;
	}

	public ShiftState GetShiftState()
	{
		return m_shiftState;
	}

	public void SetShiftState(ShiftState state)
	{
		m_shiftState = state;
	}
}
