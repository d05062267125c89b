/*
 * Draws a push button in one of three looks: disabled with a dedicated skin style and
 * DisabledIcon, pressed while toggled or held down over it with ClickedIcon, or normal; an
 * optional badge texture is painted over it.
 */
using System;
using UnityEngine;

/// <summary>
/// Push-able button.
/// </summary>
public class UButton : UAbstractButton
{
	ULayeredImageWidget.TextureLayer badgeLayer;

	public UButton (UWidget parent) : base (parent)
	{
	}

	public UButton (UWidget parent, Texture t, string lbl) : base (parent, t, lbl)
	{
	}

	public UButton (UWidget parent, string lbl) : base (parent, lbl)
	{
	}

	public void AddBadgeLayer (string badgeImage)
	{
		// Only one badge exists at a time; a second call is ignored even with another image.
		if (badgeLayer != null)
			return;
		badgeLayer = AddLayer (badgeImage);
	}

	public void RemoveBadgeLayer ()
	{
		if (badgeLayer == null)
			return;
		RemoveLayer (badgeLayer);
		badgeLayer = null;
	}

	protected override GUIStyle GetDrawingStyle ()
	{
		// The disabled style wins over any Style set on the button.
		if (!Enabled)
			return GetSkin ().customStyles [4];
		if (Style != null)
			return Style;
		return GetSkin ().button;
	}

	protected override void Draw ()
	{
		if (RepaintEvent ()) {
			// Overrides are written into the shared GUIStyle, so RevertStyleOverrides must run at
			// the end of this branch before other widgets draw with that style.
			ApplyStyleOverrides ();
			var content = mContents;
			if (!Enabled) {
				if (DisabledIcon != null) {
					content = new GUIContent ();
					content.text = mContents.text;
					content.image = DisabledIcon;
				}
				GUI.Button (DrawingRect (), content, GetDrawingStyle ());
			} else if (Toggled || (MouseIsDown () && DrawingRect().Contains(Event.current.mousePosition))) {
				if (ClickedIcon != null) {
					content = new GUIContent ();
					content.text = mContents.text;
					content.image = ClickedIcon;
				}
				GetDrawingStyle ().Draw (DrawingRect(), content, false, MouseIsDown(), true, false);
			} else {
				GUI.Button (DrawingRect (), mContents, GetDrawingStyle ());
			}

			// Somehow this needs to be drawn here and not in ULayeredImageWidget
			if (badgeLayer != null) {
				GUI.DrawTexture (DrawingRect (), badgeLayer.Image);
			}
			
			RevertStyleOverrides ();
		} else {
			base.Draw ();
		}
	}
}
