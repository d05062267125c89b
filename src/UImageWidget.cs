using UnityEngine;

/// <summary>
/// Base class for image widget. Easy to use image widget using 1 material.
/// </summary>
public class UImageWidget : ULayeredImageWidget
{
	private TextureLayer mFirstLayer;

	private string bgTextureName;

	public UImageWidget (UWidget parent) : base (parent)
	{
		// The first layer holds Background, Image and color; subclasses rely on it being
		// Layers[0].
		mFirstLayer = AddLayer ();
		color = Color.white;
	}

	public UImageWidget (UWidget parent, Texture2D img) : this (parent)
	{
		Image = img;
	}

	public string Background {
		get { return mFirstLayer.Background; }
		set { mFirstLayer.Background = value; }
	}

	public Texture Image {
		get { return mFirstLayer.Image; }
		set { mFirstLayer.Image = value; }
	}

	public Color color {
		get { return mFirstLayer.color; }
		set { mFirstLayer.color = value; }
	}

	/// <summary>
	/// Wrapper for code (lua) that has no access to properties.
	/// </summary>
	/// <param name="c">C.</param>
	public void SetColor (Color c)
	{
		color = c;
	}

	/// <summary>
	/// Scale the widget rect using the scalingRatio of the layout.
	/// Image scale is not affected (use StretchToFit for that purpose).
	/// </summary>
	public void ScaleToImage ()
	{
		Rect r = rect;
		if (Image != null) {
			// The image's pixel size, scaled; for example, 64 px at a ratio of 1.5 gives 96.
			r.width = Image.width * Layout.scalingRatio;
			r.height = Image.height * Layout.scalingRatio;
		} else {
			r.width *= Layout.scalingRatio;
			r.height *= Layout.scalingRatio;
		}
		rect = r;
	}

	public void AutoScaleToLayout ()
	{
		Rect r = rect;
		r.width *= Layout.scalingRatio;
		r.height *= Layout.scalingRatio;
		rect = r;
	}

	public void SetFlatColor (string colorName, Color defaultColor)
	{
		Background = "UI/WhitePixel";
		color = Layout.GetTemplateColor (colorName, defaultColor);
	}
}
