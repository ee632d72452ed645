/*
 * Declares a single callback, PopupClosed, receiving a StatusEffectBox.
 */
using UnityEngine;

using Lidgren.Network;


internal interface IStatusPopupHolder
{
	void PopupClosed(StatusEffectBox effectBox);
}
