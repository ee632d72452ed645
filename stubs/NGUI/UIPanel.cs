// Replaces the UI kit (NGUI): panels (alpha, depth, clip region) and scroll views that move their
// content under the panel's clip region, with the scroll bars that follow them.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public float mAlpha = 1f;
	public int mDepth = 0;
	// Centre x, y and size z, w of the clip region in the panel's space; a zero size clips nothing.
	public Vector4 mClipRange = new Vector4(0f, 0f, 0f, 0f);
	public Vector2 mClipOffset = new Vector2(0f, 0f);

	[System.NonSerialized] public List<UIWidget> widgets = new List<UIWidget>();

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// The alpha as shown: this panel's times that of the panels above it.
	public float finalAlpha
	{
		get
		{
			Transform parent = transform.parent;
			UIPanel above = parent != null ? NGUITools.FindInParents<UIPanel>(parent.gameObject) : null;
			return above != null ? mAlpha * above.finalAlpha : mAlpha;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector4 clipRange
	{
		get { return baseClipRegion; }
		set { baseClipRegion = value; }
	}

	/// Moves the clip region without moving the content (scroll views use it).
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// The clip region with its offset, in the panel's space.
	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	/// The width of what the panel shows: its clip region's, or the screen's when it does not clip.
	public float width
	{
		get { return clipsContent ? mClipRange.z : Screen.width; }
	}

	internal bool clipsContent { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

	/// Brings the widgets under the panel up to date now.
	public void Refresh()
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			if (w.panel != this) continue;
			w.MarkAsChanged();
			w.Update();
		}
	}

	public void AddWidget(UIWidget w)
	{
		if (w != null && !widgets.Contains(w)) widgets.Add(w);
	}

	public void RemoveWidget(UIWidget w)
	{
		widgets.Remove(w);
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public float scrollWheelFactor = 0.25f;
	public bool restrictWithinPanel = true;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	/// Where ResetPosition puts the content: (0,0) top left, (1,1) bottom right.
	public Vector2 relativePositionOnReset = new Vector2(0f, 0f);

	[System.NonSerialized] UIPanel mPanel;
	[System.NonSerialized] bool mPressed = false;
	[System.NonSerialized] bool mIgnoreCallbacks = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	/// The bounds of the widgets under the scroll view, in its space.
	public Bounds bounds
	{
		get { return NGUITools.CalculateRelativeWidgetBounds(transform, transform, false); }
	}

	void Start()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars(true);
	}

	void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	/// Puts the content at relativePositionOnReset (the top left unless set otherwise).
	public void ResetPosition()
	{
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	/// Moves the content so that the clip region shows the part x (0 left .. 1 right) and
	/// y (0 top .. 1 bottom) of it.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		Vector3 move = new Vector3(0f, 0f, 0f);
		if (canMoveHorizontally && b.size.x > clip.z)
		{
			float target = Mathf.Lerp(b.min.x + hx, b.max.x - hx, Mathf.Clamp01(x));
			move.x = clip.x - target;
		}
		if (canMoveVertically && b.size.y > clip.w)
		{
			float target = Mathf.Lerp(b.max.y - hy, b.min.y + hy, Mathf.Clamp01(y));
			move.y = clip.y - target;
		}
		MoveRelative(move, updateScrollbars);
	}

	/// Moves the content by relative, keeping the clip region where it is.
	public void MoveRelative(Vector3 relative)
	{
		MoveRelative(relative, true);
	}

	void MoveRelative(Vector3 relative, bool updateScrollbars)
	{
		UIPanel p = panel;
		transform.localPosition = transform.localPosition + relative;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// Sets the scroll bars' values and sizes from the content's position under the clip region.
	public void UpdateScrollbars(bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null)
			SetBar(horizontalScrollBar, b.size.x, clip.z, (clip.x - clip.z * 0.5f) - b.min.x);
		if (verticalScrollBar != null)
			SetBar(verticalScrollBar, b.size.y, clip.w, b.max.y - (clip.y + clip.w * 0.5f));
		mIgnoreCallbacks = false;
	}

	static void SetBar(UIProgressBar bar, float contentSize, float viewSize, float scrolled)
	{
		UIScrollBar sb = bar as UIScrollBar;
		if (contentSize > viewSize && contentSize > 0f)
		{
			if (sb != null) sb.barSize = viewSize / contentSize;
			bar.value = scrolled / (contentSize - viewSize);
		}
		else
		{
			if (sb != null) sb.barSize = 1f;
			bar.value = 0f;
		}
	}

	/// Keeps the content within the clip region (when it is larger than the region).
	public void RestrictWithinBounds()
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.finalClipRegion;
		float x = 0f, y = 0f;
		if (b.size.x > clip.z) x = Mathf.Clamp01(((clip.x - clip.z * 0.5f) - b.min.x) / (b.size.x - clip.z));
		if (b.size.y > clip.w) y = Mathf.Clamp01((b.max.y - (clip.y + clip.w * 0.5f)) / (b.size.y - clip.w));
		SetDragAmount(x, y, true);
	}

	/// A press (true) or release (false) on something that drags this view.
	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (!pressed && restrictWithinPanel) RestrictWithinBounds();
	}

	/// A drag of the current touch on something that drags this view.
	public void Drag()
	{
		if (!mPressed || UICamera.currentTouch == null) return;
		Vector2 delta = UICamera.currentTouch.delta;
		MoveRelative(new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f));
	}

	/// The mouse wheel over something that drags this view.
	public void Scroll(float delta)
	{
		UIPanel p = panel;
		if (p == null || delta == 0f) return;
		float step = -delta * scrollWheelFactor * p.finalClipRegion.w;
		if (canMoveVertically) MoveRelative(new Vector3(0f, step, 0f));
		else if (canMoveHorizontally) MoveRelative(new Vector3(step, 0f, 0f));
		if (restrictWithinPanel) RestrictWithinBounds();
	}
}

/// Makes presses, drags and the wheel on its object drag a scroll view.
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	public UIScrollView draggablePanel
	{
		get { return scrollView; }
		set { scrollView = value; }
	}

	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Drag();
	}

	void OnScroll(float delta)
	{
		if (scrollView != null && enabled && gameObject.activeInHierarchy) scrollView.Scroll(delta);
	}
}
