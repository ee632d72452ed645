// Replaces the UI kit (NGUI): NGUITools (children, activity, parents, widget bounds and colliders,
// sound volume), UIAnchor (places its object against the screen or a container) and
// UISpriteAnimation (steps its sprite through the atlas' sprites of a name prefix).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class NGUITools
{
	static float mGlobalVolume = 1f;
	static bool mVolumeLoaded = false;

	/// The volume of the kit's sounds, kept in PlayerPrefs ("Sound").
	public static float soundVolume
	{
		get
		{
			if (!mVolumeLoaded)
			{
				mVolumeLoaded = true;
				mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return mGlobalVolume;
		}
		set
		{
			mVolumeLoaded = true;
			if (mGlobalVolume == value) return;
			mGlobalVolume = value;
			PlayerPrefs.SetFloat("Sound", value);
		}
	}

	/// A new empty child of parent, placed at its origin.
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(parent, go);
		return go;
	}

	/// A copy of prefab as a child of parent, placed at its origin.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = new Vector3(0f, 0f, 0f);
		t.localRotation = Quaternion.identity;
		t.localScale = new Vector3(1f, 1f, 1f);
		go.layer = parent.layer;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	/// The component on the object or the nearest one above it.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// The object's path from its root, "Root/Child/Grandchild".
	internal static string GetPath(Transform t)
	{
		StringBuilder sb = new StringBuilder(t.name);
		for (Transform p = t.parent; p != null; p = p.parent) sb.Insert(0, p.name + "/");
		return sb.ToString();
	}

	/// The bounds of the widgets under content (itself included), in the space of relativeTo.
	internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
		bool any = false;
		Bounds b = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
		foreach (UIWidget w in widgets)
		{
			if (!considerInactive && !w.enabled) continue;
			Vector4 r = w.LocalRect();
			Vector3[] corners = {
				new Vector3(r.x, r.y, 0f), new Vector3(r.x, r.w, 0f),
				new Vector3(r.z, r.y, 0f), new Vector3(r.z, r.w, 0f) };
			foreach (Vector3 c in corners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(c));
				if (!any) { b = new Bounds(p, new Vector3(0f, 0f, 0f)); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	/// Fits the box collider to the widgets of its object and those under it.
	public static void UpdateWidgetCollider(BoxCollider box, bool considerInactive)
	{
		if (box == null) return;
		Bounds b = CalculateRelativeWidgetBounds(box.transform, box.transform, considerInactive);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
	}
}

/// Places its object at a side of the screen (or of a container widget or panel), moved by
/// relativeOffset (a part of that rectangle's size) and pixelOffset.
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
	public GameObject container;
	public Vector2 relativeOffset = new Vector2(0f, 0f);
	public Vector2 pixelOffset = new Vector2(0f, 0f);

	void Update()
	{
		// The rectangle (xMin, yMin, xMax, yMax): the container's in world space, or else the screen's in
		// the parent's space (the UI root's pixels, centred).
		Vector4 rect;
		bool world = true;
		UIWidget widget = container != null ? container.GetComponent<UIWidget>() : null;
		UIPanel panel = container != null && widget == null ? container.GetComponent<UIPanel>() : null;
		if (widget != null)
		{
			rect = WorldRect(container.transform, widget.LocalRect());
		}
		else if (panel != null && panel.clipsContent)
		{
			Vector4 c = panel.finalClipRegion;
			rect = WorldRect(container.transform, new Vector4(c.x - c.z * 0.5f, c.y - c.w * 0.5f, c.x + c.z * 0.5f, c.y + c.w * 0.5f));
		}
		else
		{
			world = false;
			rect = new Vector4(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width * 0.5f, Screen.height * 0.5f);
		}

		float x = (rect.x + rect.z) * 0.5f, y = (rect.y + rect.w) * 0.5f;
		if (side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft) x = rect.x;
		else if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) x = rect.z;
		if (side == Side.Top || side == Side.TopLeft || side == Side.TopRight) y = rect.w;
		else if (side == Side.Bottom || side == Side.BottomLeft || side == Side.BottomRight) y = rect.y;
		x += relativeOffset.x * (rect.z - rect.x) + pixelOffset.x;
		y += relativeOffset.y * (rect.w - rect.y) + pixelOffset.y;

		if (world)
		{
			Vector3 p = transform.position;
			transform.position = new Vector3(x, y, p.z);
		}
		else
		{
			Vector3 p = transform.localPosition;
			transform.localPosition = new Vector3(x, y, p.z);
		}
	}

	static Vector4 WorldRect(Transform t, Vector4 local)
	{
		Vector3 a = t.TransformPoint(new Vector3(local.x, local.y, 0f));
		Vector3 b = t.TransformPoint(new Vector3(local.z, local.w, 0f));
		return new Vector4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
	}
}

/// Steps the sprite on its object through the atlas' sprites whose names start with namePrefix,
/// framesPerSecond of them a second.
public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";

	[System.NonSerialized] UISprite mSprite;
	[System.NonSerialized] List<string> mNames = new List<string>();
	[System.NonSerialized] string mNamesFor;
	[System.NonSerialized] float mDelta = 0f;
	[System.NonSerialized] int mIndex = 0;

	void Start()
	{
		mSprite = GetComponent<UISprite>();
	}

	void Update()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		if (mSprite == null || mSprite.atlas == null || framesPerSecond <= 0) return;
		if (mNamesFor != namePrefix)
		{
			mNamesFor = namePrefix;
			mNames = mSprite.atlas.GetSpriteNames(namePrefix);
			mIndex = 0;
			if (mNames.Count > 0) mSprite.spriteName = mNames[0];
		}
		if (mNames.Count < 2) return;
		mDelta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (mDelta >= rate)
		{
			mDelta -= rate;
			mIndex = (mIndex + 1) % mNames.Count;
			mSprite.spriteName = mNames[mIndex];
		}
	}
}
