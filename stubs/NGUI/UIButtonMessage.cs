// Replaces the UI kit (NGUI): UIButtonMessage, the component of a view's button that sends a message
// naming the button to a target object on a tap. The pages' views use it where the page's script takes
// its buttons through a method of its own (buttonPressed(GameObject)) rather than through onClick.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease,
	}

	/// The object that gets the message; this button if not set.
	public GameObject target;
	/// The method called on the target's scripts, with this button as its argument.
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
