/*
 * UI_NumBox callbacks; NumberChanged passes the number by ref, letting the owner replace it.
 */
using UnityEngine;
using Lidgren.Network;

public interface INumBoxOwner
{
	void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox);
	void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox);
	void NumBox_CancelPressed(UI_NumBox numBox);
	void NumBox_BoxClosed(UI_NumBox numBox);
}
