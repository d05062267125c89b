using UnityEngine;

public class UBoxLabel : UBox
{
	public UBoxLabel (UWidget parent, string text) : base (parent)
	{
		string prefix = "UI/LabelBox/";
		CornerImage = ResourceLocator.FindResource<Texture2D> (prefix + "navy-corner");
		HSideCorner = ResourceLocator.FindResource<Texture2D> (prefix + "navy-top");
		VSideImage = ResourceLocator.FindResource<Texture2D> (prefix + "navy-side");
		BGImage = ResourceLocator.FindResource<Texture2D> (prefix + "navy-bg");
		Text = text;
	}

	public string Text {
		get;
		set;
	}

	public void FitSizeToText (bool anchor, bool animate = false)
	{
		var textSize = GetSkin ().label.CalcSize (new GUIContent (Text));
		var cornerRect = GetCornerRect ();
		var new_rect = rect;
		var center = new_rect.center;
		// Width gets the corner width on both sides; height gets only one corner height in total.
		new_rect.width = textSize.x + cornerRect.width * 2;
		new_rect.height = textSize.y + cornerRect.height;
		if (anchor) {
			// Only the horizontal centre is kept, so the label grows or shrinks about its middle, down
			// from its top edge; the screens' title boxes stay centred as their text changes.
			center.y = new_rect.center.y;
			new_rect.center = center;
		}
		if (animate)
			AnimateTo (new_rect);
		else
			rect = new_rect;
	}

	protected override void Draw ()
	{
		base.Draw ();
		if (RepaintEvent ()) {
			var labelStyle = GetSkin ().label;
			GUI.Label (DrawingRect (), Text, labelStyle);
		}
	}
}
