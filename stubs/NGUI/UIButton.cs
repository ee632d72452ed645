// Replaces the UI kit (NGUI): the controls. Buttons (colour or sprite per state, onClick), toggles
// (value, groups; a change told by onChange and to an eventReceiver), progress bars, sliders and scroll bars (value 0..1 with steps), and text inputs
// (value shown by their label, submit). They react to the messages that UICamera sends.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;

	/// The object whose widget takes the state colours; this one if not set.
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[System.NonSerialized] Color mDefaultColor;
	[System.NonSerialized] bool mDefaultKnown = false;

	UIWidget targetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	/// The colour of the normal state: the target widget's colour when first asked.
	public Color defaultColor
	{
		get
		{
			if (!mDefaultKnown)
			{
				UIWidget w = targetWidget;
				mDefaultColor = w != null ? w.color : Color.white;
				mDefaultKnown = true;
			}
			return mDefaultColor;
		}
		set
		{
			mDefaultColor = value;
			mDefaultKnown = true;
		}
	}

	/// A disabled button takes no touches: its collider (or, without one, the button) is off.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			UpdateColor(value, false);
		}
	}

	void SetColor(Color c)
	{
		UIWidget w = targetWidget;
		if (w != null) w.color = c;
	}

	/// Shows the normal or the disabled colour.
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		SetColor(shouldBeEnabled ? defaultColor : disabledColor);
	}

	void OnPress(bool isPressed)
	{
		if (isEnabled) SetColor(isPressed ? pressed : defaultColor);
	}

	void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		EventDelegate.Execute(onClick);
		current = null;
	}
}

/// A button that shows a sprite per state on its target sprite.
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string pressedSprite;
	public string disabledSprite;

	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			UpdateImage();
		}
	}

	void Awake()
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
	}

	void OnEnable()
	{
		UpdateImage();
	}

	void UpdateImage()
	{
		if (target == null) return;
		SetSprite(isEnabled ? normalSprite : disabledSprite);
	}

	void SetSprite(string sprite)
	{
		if (target != null && !string.IsNullOrEmpty(sprite)) target.spriteName = sprite;
	}

	void OnPress(bool isPressed)
	{
		if (isEnabled) SetSprite(isPressed ? pressedSprite : normalSprite);
	}
}

/// A check box or, with a group, one of a set of options of which one is on.
public class UIToggle : MonoBehaviour
{
	static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	/// Toggles of the same group (non-zero) turn each other off.
	public int group = 0;
	/// The widget that shows the on state (its alpha is 1 when on, 0 when off).
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// The kit's older way of telling a change: functionName(bool state) sent to eventReceiver.
	public GameObject eventReceiver;
	public string functionName = "OnActivate";

	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	public bool isChecked
	{
		get { return value; }
		set { this.value = value; }
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}

	void Set(bool state)
	{
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
				if (other != this && other.group == group && other.mStarted) other.Set(false);
		}
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		UIToggle previous = current;
		current = this;
		EventDelegate.Execute(onChange);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
		current = previous;
	}
}

/// A bar that shows a value 0..1 (optionally in steps) by its foreground widget.
public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

	public delegate void OnDragFinished();

	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public FillDirection fillDirection = FillDirection.LeftToRight;
	/// More than 1: the value snaps to that many evenly spaced steps.
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// Called when a press on the bar ends.
	public OnDragFinished onDragFinished;

	public float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			float before = this.value;
			mValue = v;
			if (before == this.value) return;
			ForceUpdate();
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	protected bool isHorizontal
	{
		get { return fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft; }
	}

	protected bool isInverted
	{
		get { return fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom; }
	}

	protected virtual void Start()
	{
		// A press on the bar's parts counts as one on the bar.
		if (backgroundWidget != null && backgroundWidget.gameObject != gameObject)
		{
			UIEventListener.Get(backgroundWidget.gameObject).onPress += OnPartPressed;
			UIEventListener.Get(backgroundWidget.gameObject).onDrag += OnPartDragged;
		}
		if (foregroundWidget != null && foregroundWidget.gameObject != gameObject)
		{
			UIEventListener.Get(foregroundWidget.gameObject).onPress += OnPartPressed;
			UIEventListener.Get(foregroundWidget.gameObject).onDrag += OnPartDragged;
		}
		ForceUpdate();
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	void OnPartPressed(GameObject go, bool isPressed) { OnPress(isPressed); }

	void OnPartDragged(GameObject go, Vector2 delta) { OnDrag(delta); }

	void OnPress(bool isPressed)
	{
		if (!isPressed && onDragFinished != null) onDragFinished();
	}

	/// A drag moves the value by the dragged part of the background's length.
	void OnDrag(Vector2 delta)
	{
		if (backgroundWidget == null) return;
		float length = isHorizontal ? backgroundWidget.width : backgroundWidget.height;
		if (length <= 0f) return;
		float moved = (isHorizontal ? delta.x : delta.y) / length;
		value = mValue + (isInverted ? -moved : moved);
	}

	/// Shows the value on the foreground: a filled sprite fills that far, any other widget takes that
	/// part of the background's length.
	public virtual void ForceUpdate()
	{
		if (foregroundWidget == null) return;
		UISprite sprite = foregroundWidget as UISprite;
		if (sprite != null && sprite.type == UISprite.Type.Filled)
		{
			sprite.fillAmount = value;
			sprite.invert = isInverted;
			return;
		}
		if (backgroundWidget == null) return;
		if (isHorizontal) foregroundWidget.width = Mathf.RoundToInt(backgroundWidget.width * value);
		else foregroundWidget.height = Mathf.RoundToInt(backgroundWidget.height * value);
	}
}

public class UISlider : UIProgressBar
{
	public float sliderValue
	{
		get { return value; }
		set { this.value = value; }
	}
}

/// A scroll bar: the foreground is barSize of the background long and sits at value along it.
public class UIScrollBar : UISlider
{
	public float mSize = 1f;

	public float scrollValue
	{
		get { return value; }
		set { this.value = value; }
	}

	public float barSize
	{
		get { return mSize; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mSize == v) return;
			mSize = v;
			ForceUpdate();
		}
	}

	public override void ForceUpdate()
	{
		if (foregroundWidget == null || backgroundWidget == null) return;
		Vector3 pos = foregroundWidget.transform.localPosition;
		Vector3 bg = backgroundWidget.transform.localPosition;
		float along = isInverted ? 1f - value : value;
		if (isHorizontal)
		{
			foregroundWidget.width = Mathf.RoundToInt(backgroundWidget.width * mSize);
			pos.x = bg.x + (along - 0.5f) * (backgroundWidget.width - foregroundWidget.width);
		}
		else
		{
			foregroundWidget.height = Mathf.RoundToInt(backgroundWidget.height * mSize);
			pos.y = bg.y + (along - 0.5f) * (backgroundWidget.height - foregroundWidget.height);
		}
		foregroundWidget.transform.localPosition = pos;
	}
}

/// A text field: its value is shown by its label (starred for a password, the default text when
/// empty and not selected); it takes typed text while selected and runs onSubmit on Submit.
public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, AutoCorrect, Password }

	public static UIInput current;

	public UILabel label;
	public InputType mInputType = InputType.Standard;
	/// 0: any length.
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public string mValue = "";
	public string mDefaultText = "";

	[System.NonSerialized] bool mInitialized = false;
	[System.NonSerialized] TouchScreenKeyboard mKeyboard;

	// The label's first text is the default text, unless one was given.
	void Init()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (mInitialized || label == null) return;
		mInitialized = true;
		if (string.IsNullOrEmpty(mDefaultText) && label.text != mValue) mDefaultText = label.text;
	}

	public string defaultText
	{
		get { Init(); return mDefaultText; }
		set { Init(); mDefaultText = value ?? ""; UpdateLabel(); }
	}

	public string value
	{
		get { return mValue; }
		set
		{
			Init();
			if (value == null) value = "";
			value = value.Replace("\r", "");
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			UIInput previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	/// A password shows as stars.
	public InputType inputType
	{
		get { return mInputType; }
		set { if (mInputType != value) { mInputType = value; UpdateLabel(); } }
	}

	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value) { if (isSelected) UICamera.selectedObject = null; }
			else UICamera.selectedObject = gameObject;
		}
	}

	/// The keyboard whose text goes into this input while it is selected.
	public void SetKeyboard(TouchScreenKeyboard keyboard)
	{
		mKeyboard = keyboard;
	}

	void Start()
	{
		Init();
		UpdateLabel();
	}

	protected virtual void OnSelect(bool isSelected)
	{
		Init();
		if (!isSelected) mKeyboard = null;
		UpdateLabel();
	}

	void Update()
	{
		if (mKeyboard == null || !isSelected) return;
		if (mKeyboard.text != mValue) value = mKeyboard.text;
		if (mKeyboard.done)
		{
			mKeyboard = null;
			Submit();
			isSelected = false;
		}
	}

	/// Runs onSubmit with UIInput.current set to this input.
	public void Submit()
	{
		if (!gameObject.activeInHierarchy) return;
		UIInput previous = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = previous;
	}

	void UpdateLabel()
	{
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue) && !isSelected) label.text = mDefaultText;
		else if (mInputType == InputType.Password) label.text = new string('*', mValue.Length);
		else label.text = mValue;
	}
}
