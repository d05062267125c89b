using UnityEngine;

/// <summary>
/// Abstract Base class for any uGUI contents.
/// </summary>
public abstract class UGUIContentsWidget : UImageWidget
{
	protected GUIContent mContents;

	public UGUIContentsWidget (UWidget parent) : base (parent)
	{
		Style = null;
		mContents = new GUIContent ();
	}

	public UGUIContentsWidget (UWidget parent, Texture t, string lbl) : this (parent)
	{
		Icon = t;
		Text = lbl;
	}

	public UGUIContentsWidget (UWidget parent, string lbl) : this (parent,null, lbl)
	{
	}

	public Texture Icon {
		get { return mContents.image; }
		set {
			mContents.image = value;
			// Clamping keeps the edges of a stretched icon from blending with the opposite side.
			if (mContents.image != null)
				mContents.image.wrapMode = TextureWrapMode.Clamp;
		}
	}

	public string IconName {
		get {
			if (Icon != null)
				return Icon.name;
			else
				return string.Empty;
		}
		set { Icon = ResourceLocator.FindResource<Texture2D> (value); }
	}

	public string Text {
		get { return mContents.text; }
		set { mContents.text = value; }
	}

	public GUIStyle Style {
		get;
		set;
	}

	private TextAnchor _alignment;
	private bool alignmentOverridden;
	public TextAnchor alignment {
		get {
			// Until set, these properties follow the current drawing style, so they change when
			// Style changes.
			if (alignmentOverridden) {
				return _alignment;
			} else {
				return GetDrawingStyle ().alignment;
			}
		}
		set {
			alignmentOverridden = true;
			_alignment = value;
		}
	}

	private Font _font;
	private bool fontOverridden;
	public Font font {
		get {
			if (fontOverridden) {
				return _font;
			}
			return GetDrawingStyle ().font;
		}
		set {
			fontOverridden = true;
			_font = value;
		}
	}

	/// <summary>
	/// This will change the font if we find the size specified in FontMgr otherwise
	/// it will return the original font passed. When using the latter, if the original
	/// font is a shared one the font will grow in the atlas...
	/// Same font name with difference sizes will all share one common font atlas so we
	/// can not alter one of them without affecting the same font with a different size ...
	/// </summary>
	/// <param name="size">Size.</param>
	public void SetFontSize (int size)
	{
		var parent = TopLevelWidget () as UWindow;
		if (parent != null) {
			var currentFont = font;
			// The window's font manager may return a different font of the requested size; without
			// a UWindow at the top, nothing changes.
			var actualFont = parent.FontMgr.GetFontForSize (currentFont, size);
			if (actualFont != currentFont)
				font = actualFont;
		}
	}

	private ImagePosition _imgPosition;
	private bool imagePositionOverridden;
	public ImagePosition imagePosition {
		get {
			if (imagePositionOverridden) {
				return _imgPosition;
			} else {
				return GetDrawingStyle ().imagePosition;
			}
		}
		set {
			imagePositionOverridden = true;
			_imgPosition = value;
		}
	}

	protected virtual GUIStyle GetDrawingStyle ()
	{
		if (Style != null)
			return Style;
		return GetSkin ().label;
	}

	private TextAnchor _alignmentBackup;
	private Font _fontBackup;
	private ImagePosition _imgPosBackup;
	/// <summary>
	/// Overrides are written into a shared style object, so every call must be followed by
	/// RevertStyleOverrides within the same draw.
	/// </summary>
	protected void ApplyStyleOverrides ()
	{
		var style = GetDrawingStyle ();
		if (alignmentOverridden) {
			_alignmentBackup = style.alignment;
			style.alignment = _alignment;
		}
		if (fontOverridden) {
			_fontBackup = style.font;
			style.font = _font;
		}
		if (imagePositionOverridden) {
			_imgPosBackup = style.imagePosition;
			style.imagePosition = _imgPosition;
		}
	}

	protected void RevertStyleOverrides ()
	{
		var style = GetDrawingStyle ();
		if (alignmentOverridden) {
			style.alignment = _alignmentBackup;
		}
		if (fontOverridden) {
			style.font = _fontBackup;
		}
		if (imagePositionOverridden) {
			style.imagePosition = _imgPosBackup;
		}
	}

	public void FitSizeToText (bool anchor)
	{
		ApplyStyleOverrides ();
		float min, max;
		GetDrawingStyle ().CalcMinMaxWidth (new GUIContent (Text), out min, out max);
		// Uses the widest single-line width and the height at that width, so text does not wrap.
		Vector2 newSize = new Vector2 (max,
			               GetDrawingStyle ().CalcHeight (new GUIContent (Text), max));
		RevertStyleOverrides ();

		Rect r = rect;
		Vector2 center = r.center;
		r.width = newSize.x;
		r.height = newSize.y;
		if (anchor) {
			// With anchor set, the size changes around the old centre instead of the top-left
			// corner.
			r.center = center;
		}
		rect = r;
	}
}
