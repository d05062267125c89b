/*
 * Drawer variant of the sliding panel whose deactivated rect collapses to zero width or height.
 */
using UnityEngine;

/// <summary>
/// Panel that collapses to a zero width or height when deactivated.
/// </summary>
public class UDrawerPanel : UActivatedPanel
{
	public UDrawerPanel (UWidget parent) : base (parent)
	{
		ClipChildren = true;
		SetFlatColor ("DefaultPanel", new Color (0.0f, 0.0f, 0.0f, 0.5f));
	}

	protected override Rect ComputeDeactivatedRect (Rect r)
	{
		var r2 = r;
		switch (alignment) {
		case UWidget.Alignment.Top:
			r2.y = -r2.height;
			r2.height = 0.0f;
			break;
		case UWidget.Alignment.Bottom:
			r2.y = r.yMax;
			r2.height = 0.0f;
			break;
		case UWidget.Alignment.Left:
			r2.x = -r2.width;
			r2.width = 0.0f;
			break;
		// Right and Bottom collapse onto the panel's own far edge, so e.g. x 600 with width 200
		// becomes x 800 with width 0.
		case UWidget.Alignment.Right:
			r2.x = r.xMax;
			r2.width = 0.0f;
			break;
		}
		return r2;
	}
}
