// Replaces the UI kit (skeleton, being filled).
using UnityEngine;
public class UIWidget : MonoBehaviour {}
public class UILabel : UIWidget {}
public class UISprite : UIWidget {}
public class UITexture : UIWidget {}
public class UIPanel : MonoBehaviour {}
public class UIInput : MonoBehaviour { protected virtual void OnSelect(bool isSelected) {} }
public class UIToggle : MonoBehaviour {}
public class UIButton : MonoBehaviour {}
public class UIImageButton : MonoBehaviour {}
public class UIProgressBar : MonoBehaviour {}
public class UISlider : UIProgressBar {}
public class UIScrollBar : UISlider {}
public class UIScrollView : MonoBehaviour {}
public class UIDragScrollView : MonoBehaviour {}
public class UIAtlas : MonoBehaviour {}
public class UIFont : MonoBehaviour {}
public class UIAnchor : MonoBehaviour { public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center } }
public class UISpriteAnimation : MonoBehaviour {}
public class UICamera : MonoBehaviour {}
public class UISpriteData {}
public class UIEventListener : MonoBehaviour {
 public delegate void VoidDelegate(GameObject go);
 public delegate void BoolDelegate(GameObject go, bool state);
 public delegate void FloatDelegate(GameObject go, float delta);
 public delegate void VectorDelegate(GameObject go, Vector2 delta);
 public delegate void StringDelegate(GameObject go, string text);
 public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);
 public delegate void KeyCodeDelegate(GameObject go, KeyCode key);
}
public static class NGUITools {}
public class EventDelegate { public delegate void Callback(); }
