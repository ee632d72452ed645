// Replaces the UI kit (NGUI): the widgets (UIWidget, UILabel, UISprite, UITexture) with their sizes,
// colours and texts. Nothing is drawn: a widget keeps what it would show, and a label lays out its text
// with the character-width model of UIFont.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color mColor = Color.white;
	public Pivot mPivot = Pivot.Center;
	public int mWidth = 100;
	public int mHeight = 100;
	public int mDepth = 0;
	/// The object's box collider follows the widget's size.
	public bool autoResizeBoxCollider = false;

	[System.NonSerialized] protected bool mChanged = true;
	[System.NonSerialized] UIPanel mPanel;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	/// The alpha as shown: the widget's own times that of the panels above it.
	public float finalAlpha
	{
		get { return panel != null ? mColor.a * panel.finalAlpha : mColor.a; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { if (value < 0) value = 0; if (mWidth != value) { mWidth = value; MarkAsChanged(); } }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { if (value < 0) value = 0; if (mHeight != value) { mHeight = value; MarkAsChanged(); } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
	}

	/// The panel the widget belongs to: the nearest one above it, unless one was given.
	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
			return mPanel;
		}
		set
		{
			if (mPanel == value) return;
			if (mPanel != null) mPanel.RemoveWidget(this);
			mPanel = value;
			if (mPanel != null) mPanel.AddWidget(this);
		}
	}

	/// Shown: enabled, active, not transparent and, in a clipping panel, inside its region.
	public bool isVisible
	{
		get
		{
			if (!enabled || !gameObject.activeInHierarchy || finalAlpha < 0.001f) return false;
			UIPanel p = panel;
			if (p == null || !p.clipsContent) return true;
			Vector4 clip = p.finalClipRegion;
			Vector4 r = LocalRect();
			Vector3 a = p.transform.InverseTransformPoint(transform.TransformPoint(new Vector3(r.x, r.y, 0f)));
			Vector3 b = p.transform.InverseTransformPoint(transform.TransformPoint(new Vector3(r.z, r.w, 0f)));
			float cx0 = clip.x - clip.z * 0.5f, cx1 = clip.x + clip.z * 0.5f;
			float cy0 = clip.y - clip.w * 0.5f, cy1 = clip.y + clip.w * 0.5f;
			return Mathf.Max(a.x, b.x) > cx0 && Mathf.Min(a.x, b.x) < cx1 && Mathf.Max(a.y, b.y) > cy0 && Mathf.Min(a.y, b.y) < cy1;
		}
	}

	/// Where the pivot sits within the widget: (0,0) bottom left, (1,1) top right.
	public Vector2 pivotOffset
	{
		get
		{
			float x = (mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft) ? 0f :
				(mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) ? 1f : 0.5f;
			float y = (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) ? 0f :
				(mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) ? 1f : 0.5f;
			return new Vector2(x, y);
		}
	}

	/// The widget's rectangle in its own space: (xMin, yMin, xMax, yMax).
	internal Vector4 LocalRect()
	{
		Vector2 po = pivotOffset;
		float x0 = -po.x * width, y0 = -po.y * height;
		return new Vector4(x0, y0, x0 + width, y0 + height);
	}

	public void MarkAsChanged()
	{
		mChanged = true;
	}

	/// Sizes the widget after its content (sprite, texture or text).
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.localPosition = pos;
	}

	/// Re-checks which panel the widget is under after its parent was changed.
	public void ParentHasChanged()
	{
		UIPanel p = NGUITools.FindInParents<UIPanel>(gameObject);
		if (p != mPanel) panel = p;
	}

	/// Fits the object's box collider to the widget.
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null) NGUITools.UpdateWidgetCollider(box, false);
	}

	/// Brings what is derived from the widget's values up to date once they changed.
	public void Update()
	{
		if (!mChanged) return;
		mChanged = false;
		OnUpdate();
	}

	protected virtual void OnUpdate()
	{
		if (mPanel == null) panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (autoResizeBoxCollider) ResizeCollider();
	}

	protected virtual void OnDestroy()
	{
		if (mPanel != null) mPanel.RemoveWidget(this);
	}
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public string mText = "";
	public UIFont mFont;
	public Overflow mOverflow = Overflow.ShrinkContent;
	public int mMaxLineCount = 0;
	public int mFontSize = 0;

	// The font size used when no font is set.
	const int DefaultFontSize = 16;

	[System.NonSerialized] string mProcessedText;
	[System.NonSerialized] Vector2 mPrintedSize;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			Invalidate();
		}
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set { if (mFont != value) { mFont = value; Invalidate(); } }
	}

	public UIFont font
	{
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { if (mOverflow != value) { mOverflow = value; Invalidate(); } }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { if (value < 0) value = 0; if (mMaxLineCount != value) { mMaxLineCount = value; Invalidate(); } }
	}

	/// The height of a line; 0 (or unset): the font's size.
	public int fontSize
	{
		get { return lineHeight; }
		set { if (mFontSize != value) { mFontSize = value; Invalidate(); } }
	}

	/// The width lines wrap at (the widget's width).
	public int lineWidth
	{
		get { return width; }
		set { width = value; }
	}

	public override int width
	{
		get { if (mOverflow == Overflow.ResizeFreely) ProcessText(); return base.width; }
		set { if (value != base.width) { base.width = value; Invalidate(); } }
	}

	public override int height
	{
		get { if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ProcessText(); return base.height; }
		set { if (value != base.height) { base.height = value; Invalidate(); } }
	}

	/// The text as laid out: wrapped at the width and cut to the lines that fit.
	public string processedText
	{
		get { ProcessText(); return mProcessedText; }
	}

	/// The size the laid-out text takes.
	public Vector2 printedSize
	{
		get { ProcessText(); return mPrintedSize; }
	}

	int lineHeight { get { return mFontSize > 0 ? mFontSize : mFont != null ? mFont.defaultSize : DefaultFontSize; } }

	void Invalidate()
	{
		mProcessedText = null;
		MarkAsChanged();
	}

	void ProcessText()
	{
		if (mProcessedText != null) return;
		string result;
		if (mOverflow == Overflow.ResizeFreely)
		{
			UIFont.Wrap(mText, lineHeight, int.MaxValue, mMaxLineCount, out result);
			mProcessedText = result;
			mPrintedSize = UIFont.Measure(result, lineHeight);
			mWidth = Mathf.Max(1, Mathf.RoundToInt(mPrintedSize.x));
			mHeight = Mathf.Max(1, Mathf.RoundToInt(mPrintedSize.y));
			return;
		}
		int maxLines = mMaxLineCount;
		if (mOverflow == Overflow.ClampContent)
		{
			int fit = Mathf.Max(1, mHeight / lineHeight);
			maxLines = maxLines > 0 ? Mathf.Min(maxLines, fit) : fit;
		}
		UIFont.Wrap(mText, lineHeight, mWidth, maxLines, out result);
		mProcessedText = result;
		mPrintedSize = UIFont.Measure(result, lineHeight);
		if (mOverflow == Overflow.ResizeHeight) mHeight = Mathf.Max(1, Mathf.RoundToInt(mPrintedSize.y));
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		ProcessText();
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Vector2 size = printedSize;
		if (mOverflow != Overflow.ResizeHeight) mWidth = Mathf.Max(1, Mathf.RoundToInt(size.x));
		mHeight = Mathf.Max(1, Mathf.RoundToInt(size.y));
	}
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	public UIAtlas mAtlas;
	public string mSpriteName = "";
	public Type mType = Type.Simple;
	public float mFillAmount = 1f;
	public bool mInvert = false;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
	}

	public Type type
	{
		get { return mType; }
		set { if (mType != value) { mType = value; MarkAsChanged(); } }
	}

	/// The part of a filled sprite that is shown, 0..1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
	}

	/// A filled sprite fills from the other end.
	public bool invert
	{
		get { return mInvert; }
		set { if (mInvert != value) { mInvert = value; MarkAsChanged(); } }
	}

	/// The sprite's borders (left, bottom, right, top) as the atlas gives them.
	public Vector4 border
	{
		get
		{
			UISpriteData sp = GetAtlasSprite();
			if (sp == null) return new Vector4(0f, 0f, 0f, 0f);
			return new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop);
		}
	}

	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		if (sp == null || mType == Type.Sliced || mType == Type.Tiled || mType == Type.Advanced) return;
		width = sp.width + sp.paddingLeft + sp.paddingRight;
		height = sp.height + sp.paddingTop + sp.paddingBottom;
	}
}

public class UITexture : UIWidget
{
	public Texture mTexture;
	public Material mMat;
	public Shader mShader;
	public Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
	}

	public Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; MarkAsChanged(); } }
	}

	public Shader shader
	{
		get
		{
			if (mShader != null) return mShader;
			return mMat != null ? mMat.shader : null;
		}
		set { if (mShader != value) { mShader = value; MarkAsChanged(); } }
	}

	/// The part of the texture shown, in 0..1 texture coordinates.
	public Rect uvRect
	{
		get { return mRect; }
		set { if (mRect != value) { mRect = value; MarkAsChanged(); } }
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null) return;
		width = Mathf.RoundToInt(tex.width * mRect.width);
		height = Mathf.RoundToInt(tex.height * mRect.height);
	}
}
