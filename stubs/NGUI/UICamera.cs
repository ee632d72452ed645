// Replaces the UI kit (NGUI): the event side. UICamera sends the events of a touch to an object as
// messages (and a copy to genericEventHandler); UIEventListener turns those messages into delegates;
// EventDelegate is the kit's callback list. UICamera.Click, UICamera.Drag, UICamera.Type and UICamera.Describe
// are what the start uses for a tap, a drag, typed text and the list of what the screen shows.
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

/// The state of the touch (or mouse) that is sending events.
public class MouseOrTouch
{
	public GameObject current;
	public Vector2 delta;
}

public class UICamera : MonoBehaviour
{
	/// Gets a copy of every event sent to any object.
	public static GameObject genericEventHandler;
	public static MouseOrTouch currentTouch;

	/// How far (pixels) a touch may move and still count as a click.
	public float mouseClickThreshold = 10f;

	static GameObject mSelected;

	/// The object that has the focus (an input being typed into); a change sends OnSelect.
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject old = mSelected;
			mSelected = null;
			if (old != null) Notify(old, "OnSelect", false);
			mSelected = value;
			if (value != null) Notify(value, "OnSelect", true);
		}
	}

	/// Sends funcName(obj) to the object, and a copy to genericEventHandler.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// Whether a touch can reach the object: active, shown (see IsShown), its collider (if any) on, and not a disabled button.
	public static bool IsTouchable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy || !IsShown(go)) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return false;
		UIImageButton imageButton = go.GetComponent<UIImageButton>();
		if (imageButton != null && !imageButton.isEnabled) return false;
		return true;
	}

	/// Not under a panel whose final alpha is 0: the kit neither draws nor hits what is there.
	static bool IsShown(GameObject go)
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
		return panel == null || panel.finalAlpha >= 0.001f;
	}

	static void BeginTouch(GameObject go)
	{
		currentTouch = new MouseOrTouch();
		currentTouch.current = go;
	}

	static void EndTouch()
	{
		currentTouch = null;
	}

	/// A tap on the object, as a person's finger would: it is put down on the object (see Press),
	/// OnPress(true), the focus moves to it, then lifted there: OnPress(false), OnClick.
	/// Returns false (and sends nothing) when a tap cannot reach it.
	public static bool Click(GameObject go)
	{
		return Hold(go, () => { }, true);
	}

	/// A finger put down on the object (see Press), OnPress(true), the focus moves to it; held
	/// while held (engine frames) runs; lifted there: OnPress(false) and, when click, OnClick.
	/// Returns false (and sends nothing) when a touch cannot reach it.
	public static bool Hold(GameObject go, System.Action held, bool click)
	{
		if (!IsTouchable(go)) return false;
		Vector2 at = Press(go);
		BeginTouch(go);
		Notify(go, "OnPress", true);
		selectedObject = go;
		held();
		Finger(at, TouchPhase.Ended, false);
		Notify(go, "OnPress", false);
		if (click) Notify(go, "OnClick", null);
		EndTouch();
		Input.SetTouches();
		return true;
	}

	/// The finger put down on the object: where the pointer already lies on its collider (as
	/// `point` puts it on the full-screen clickableLayer), else on the object's position.
	static Vector2 Press(GameObject go)
	{
		Vector2 at = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		if (!Covers(go, at)) at = ScreenPosition(go);
		Finger(at, TouchPhase.Began, true);
		return at;
	}

	/// Whether the screen position lies on the object's box collider (seen from its camera, one unit a pixel).
	static bool Covers(GameObject go, Vector2 at)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		Camera camera = NGUITools.FindInParents<Camera>(go);
		if (box == null || camera == null) return false;
		Vector3 local = go.transform.InverseTransformPoint(camera.transform.TransformPoint(new Vector3(at.x - Screen.width / 2f, at.y - Screen.height / 2f, 0f)));
		Vector3 from = box.center - box.size * 0.5f, to = box.center + box.size * 0.5f;
		return local.x >= from.x && local.x <= to.x && local.y >= from.y && local.y <= to.y;
	}

	/// A finger dragging the object by delta (pixels), as a person's finger would: it is put down on
	/// the object (the pointer there, the mouse button held and, on a phone platform, a touch),
	/// OnPress(true), the focus moves to it; then in ten equal steps the pointer moves, OnDrag is sent
	/// (the touch's delta set) and frame (an engine frame) runs; OnPress(false) where it ends, as the
	/// finger is lifted; no OnClick, as the touch moved. Returns false (and sends nothing) when a touch
	/// cannot reach it.
	public static bool Drag(GameObject go, Vector2 delta, System.Action frame)
	{
		if (!IsTouchable(go)) return false;
		Vector2 at = ScreenPosition(go);
		Finger(at, TouchPhase.Began, true);
		BeginTouch(go);
		Notify(go, "OnPress", true);
		selectedObject = go;
		frame();
		const int steps = 10;
		Vector2 step = new Vector2(delta.x / steps, delta.y / steps);
		for (int i = 0; i < steps; i++)
		{
			at += step;
			Finger(at, TouchPhase.Moved, true);
			currentTouch.delta = step;
			Notify(go, "OnDrag", step);
			frame();
		}
		Finger(at, TouchPhase.Ended, false);
		Notify(go, "OnPress", false);
		EndTouch();
		frame();
		Input.SetTouches();
		return true;
	}

	/// The pointer at the screen position, the mouse button down or up and, on a phone platform, the touch there in that phase.
	static void Finger(Vector2 at, TouchPhase phase, bool down)
	{
		Input.mousePosition = new Vector3(at.x, at.y, 0f);
		Input.SetMouseButton(0, down);
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			Input.SetTouches(new Touch { position = at, phase = phase });
	}

	/// Where the object is on the screen (pixels from the bottom left): its position seen from the
	/// camera it lies under, one unit a pixel, the camera at the screen's centre.
	static Vector2 ScreenPosition(GameObject go)
	{
		Camera camera = NGUITools.FindInParents<Camera>(go);
		Vector3 local = camera != null ? camera.transform.InverseTransformPoint(go.transform.position) : go.transform.position;
		return new Vector2(local.x + Screen.width / 2f, local.y + Screen.height / 2f);
	}

	/// The keyboard's text into the object: a tap on it (see Click) gives it the focus, its UIInput
	/// (if any) takes the text, OnInput(text) is sent, then the input is submitted and loses the focus.
	/// Returns false (and sends nothing) when a tap cannot reach it.
	public static bool Type(GameObject go, string text)
	{
		if (!Click(go)) return false;
		UIInput input = go.GetComponent<UIInput>();
		if (input != null) input.value = text;
		Notify(go, "OnInput", text);
		if (input != null) input.Submit();
		if (selectedObject == go) selectedObject = null;
		return true;
	}

	/// What the screen shows, one line a shown widget (see IsShown) in creation order: its path, then for a label its
	/// text, for an input its value, for a toggle its state, for a button whether it is enabled, for a progress bar or slider its value.
	public static string Describe()
	{
		StringBuilder sb = new StringBuilder();
		foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			MonoBehaviour mb = o as MonoBehaviour;
			if (mb == null || !mb.gameObject.activeInHierarchy || !IsShown(mb.gameObject)) continue;
			string line = null;
			// A disabled button is still shown (greyed); other disabled parts are not.
			if (mb is UIButton || mb is UIImageButton) line = "button" + (IsTouchable(mb.gameObject) ? "" : " disabled");
			else if (!mb.enabled) continue;
			else if (mb is UILabel)
			{
				UILabel label = (UILabel)mb;
				if (label.isVisible && label.text.Length > 0) line = "label \"" + UIFont.StripSymbols(label.processedText).Replace("\n", "\\n") + "\"";
			}
			else if (mb is UIInput)
			{
				UIInput input = (UIInput)mb;
				string shown = input.inputType == UIInput.InputType.Password ? new string('*', input.value.Length) : input.value;
				line = "input \"" + shown + "\"" + (input.isSelected ? " selected" : "");
			}
			else if (mb is UIToggle) line = "toggle " + (((UIToggle)mb).value ? "on" : "off");
			// a scroll bar read when its drag ends is a setting's slider; those of scroll views are left out
			else if (mb is UIProgressBar && (!(mb is UIScrollBar) || ((UIScrollBar)mb).onDragFinished != null)) line = "bar " + ((UIProgressBar)mb).value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
			if (line != null) sb.Append(NGUITools.GetPath(mb.transform)).Append(": ").Append(line).Append('\n');
		}
		return sb.ToString();
	}
}

/// Turns the messages an object gets into delegates.
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void StringDelegate(GameObject go, string text);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public BoolDelegate onSelect;
	public VectorDelegate onDrag;
	public StringDelegate onInput;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnInput(string text) { if (onInput != null) onInput(gameObject, text); }

	/// The object's listener, added if it has none.
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

/// A callback: a delegate, or a method (without parameters) by name on a target script.
public class EventDelegate
{
	public delegate void Callback();

	MonoBehaviour mTarget;
	string mMethodName;
	Callback mCachedCallback;

	public EventDelegate(Callback call)
	{
		mCachedCallback = call;
		if (call != null)
		{
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	/// The script the method is called on; a new target drops the delegate, so the method of
	/// that name is then looked up on the new target.
	public MonoBehaviour target
	{
		get { return mTarget; }
		set
		{
			if (mTarget == value) return;
			mTarget = value;
			mCachedCallback = null;
		}
	}

	Callback Resolve()
	{
		if (mCachedCallback != null || mTarget == null || string.IsNullOrEmpty(mMethodName)) return mCachedCallback;
		MethodInfo method = mTarget.GetType().GetMethod(mMethodName,
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
		if (method != null) mCachedCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, method);
		else Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName + "()");
		return mCachedCallback;
	}

	public bool Execute()
	{
		Callback call = Resolve();
		if (call == null) return false;
		call();
		return true;
	}

	/// Runs each delegate of the list.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
			if (del != null) del.Execute();
	}

	bool Matches(Callback call)
	{
		if (mCachedCallback != null) return mCachedCallback == call;
		return call != null && mTarget == (call.Target as MonoBehaviour) && mMethodName == call.Method.Name;
	}

	/// Adds the callback unless the list has it already.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (EventDelegate del in list)
			if (del != null && del.Matches(callback)) return del;
		EventDelegate ed = new EventDelegate(callback);
		list.Add(ed);
		return ed;
	}

	/// Makes the callback the only one of the list.
	public static void Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return;
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
