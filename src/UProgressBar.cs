/*
 * Draws a box from the base class, then a progress texture inset evenly on all sides and cropped
 * horizontally to Percentage, which is clamped to 0..100, of the inset width.
 */
using UnityEngine;

class UProgressBar : UBox
{
	private float _percentage = 0f;
	public float Percentage {
		get {
			return _percentage;
		}
		set {
			_percentage = Mathf.Clamp (value, 0, 100);
		}
	}
	public Texture2D ProgressImage;
	public float ProgressImageScaling { get; set; }
	
	public UProgressBar (UWidget parent) : base(parent)
	{
		ProgressImageScaling = 1f;
		ProgressImage = ResourceLocator.FindResource<Texture2D>("UI/ProgressBackground");
	}
	
	protected override void Draw ()
	{
		base.Draw ();
		
		if (ProgressImage != null && RepaintEvent()) {
			Rect r = DrawingRect();
			
			// The inset centers the scaled image height inside the bar and is applied to all four
			// sides; height 30 with a 20-pixel image at scale 1 gives dx = 5.
			float dx = (r.height - ProgressImage.height * ProgressImageScaling) / 2;
			
			r.x += dx;
			r.y += dx;
			r.height -= 2 * dx;
			r.width -= 2 * dx;
			
			Rect cropped = r.Copy ();
			cropped.width *= Percentage / 100f;
			
			GUI.BeginGroup (cropped);
			{
				// Group coordinates start at the group's corner, so the full texture is drawn from
				// the origin and the group clips all but the left Percentage of it.
				r.x = r.y = 0f;
				GUI.DrawTexture (r, ProgressImage);
			}
			GUI.EndGroup ();
		}
	}
}
