using UnityEngine;

/// <summary>
/// A chatBox like. Using 4 images:
///  - corner
///  - hSideCorner
///  - vSideCorner
///  - plain
/// 
///  The background color can be selected too.
/// </summary>
public class UBox : UWidget
{
	public Texture2D CornerImage;

	public Texture2D HSideCorner;

	public Texture2D VSideImage;

	public Texture2D BGImage;

	public UBox (UWidget parent) : base (parent)
	{
		string prefix = "UI/Bubble/";
		CornerImage = ResourceLocator.FindResource<Texture2D> (prefix + "corner");
		HSideCorner = ResourceLocator.FindResource<Texture2D> (prefix + "bubble-top");
		VSideImage = ResourceLocator.FindResource<Texture2D> (prefix + "bubble-side");
		BGImage = ResourceLocator.FindResource<Texture2D> (prefix + "bubble-bg");
		color = Color.white;
	}

	public Color color {
		get;
		set;
	}

	protected override void Draw ()
	{
		if (RepaintEvent ()) {
			var oldColor = GUI.color;
			GUI.color = color;

			// The box is drawn from nine pieces. Sides and corners are mirrored by giving the rect
			// a negative width or height.
			var r = DrawingRect ();
			var r2 = r.Copy ();
			var borderRect = GetCornerRect ();

			// First centered rect (center rect truncated by the 4 corners)
			r2.x += VSideImage.width;
			r2.width -= VSideImage.width * 2;
			r2.y += borderRect.height;
			// Inner area, excluding the corner height at the top and bottom and the side width at
			// the left and right.
			r2.height -= borderRect.height * 2;
			if (!r2.Empty ())
				GUI.DrawTexture (r2, BGImage);

			// Complete the center rect with the top background truncated by the corners
			r2.y = r.y + HSideCorner.height;
			// Strip between the top edge image and the bottom of the corner, which the corners do
			// not cover.
			r2.height = borderRect.height - HSideCorner.height;
			r2.x = r.x + borderRect.width;
			r2.width = r.width - 2 * borderRect.width;
			if (!r2.Empty ())
				GUI.DrawTexture (r2, BGImage);

			// same with the bottom background
			r2.y = r.y + r.height - borderRect.height;
			if (!r2.Empty ())
				GUI.DrawTexture (r2, BGImage);

			// segment from left corner to right corner at the top
			var r3 = r.Copy ();
			r3.x += borderRect.width;
			r3.width -= borderRect.width*2.0f;
			r3.height = HSideCorner.height;
			if (!r3.Empty ()) {
				GUI.DrawTexture (r3, HSideCorner);
				r3.y = r.y + r.height;
				r3.height = -r3.height;
				GUI.DrawTexture (r3, HSideCorner);
			}			

			// and same at the left
			var r4 = r.Copy ();
			r4.y += borderRect.height;
			r4.height -= borderRect.height*2.0f;
			r4.width = VSideImage.width;
			if (!r4.Empty ()) {
				GUI.DrawTexture (r4, VSideImage);
				r4.x = r.x + r.width;
				r4.width = -r4.width;
				GUI.DrawTexture (r4, VSideImage);
			}

			// top left corner
			GUI.DrawTexture (borderRect, CornerImage);

			// bottom left corner
			borderRect.y = r.y + r.height;
			borderRect.height = -borderRect.height;
			GUI.DrawTexture (borderRect, CornerImage);

			// bottom right corner
			borderRect.x = r.x + r.width;
			borderRect.width = -borderRect.width;
			GUI.DrawTexture (borderRect, CornerImage);

			// top right corner
			borderRect.y = r.y;
			borderRect.height = -borderRect.height;
			GUI.DrawTexture (borderRect, CornerImage);

			GUI.color = oldColor;
		}
	}

	protected Rect GetCornerRect ()
	{
		var r = DrawingRect ();
		var r2 = r.Copy ();
		r2.width = CornerImage.width;
		r2.height = CornerImage.height;
		// The corner is clamped to half the box in each direction, so opposite corners never
		// overlap.
		if (r2.width * 2.0f > r.width)
			r2.width = r.width / 2.0f;
		if (r2.height * 2.0f > r.height)
			r2.height = r.height / 2.0f;
		return r2;
	}
}
