// Replaces the UI kit (NGUI): UIButtonMessage, the component of a view's button that sends a message
// (functionName, with the button as its argument) to a target object when the button is clicked.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	/// The object whose scripts get the message; the button itself when none is set.
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
