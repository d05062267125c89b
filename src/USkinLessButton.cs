/*
 * A button that, on repaint, shows ClickedIcon while it is toggled or pressed under the mouse and
 * otherwise shows the image from mContents; other events go straight to the base.
 */
using UnityEngine;
using System;

public class USkinLessButton : UAbstractButton {

	public USkinLessButton(UWidget parent) : base(parent)
	{
	}
	
	public USkinLessButton(UWidget parent, Texture t, string lbl) : base(parent, t, lbl)
	{
	}
	
	public USkinLessButton(UWidget parent, string lbl) : base(parent, lbl)
	{
	}
	
	protected override void Draw()
	{
		if (!RepaintEvent()) {
			base.Draw();
			return;
		}
		
		bool displayClicked = Toggled || (MouseIsDown() && DrawingRect().Contains(Event.current.mousePosition));
		if (displayClicked) {
			if (ClickedIcon != null) {
				Image = ClickedIcon;
			}
		}
		else {
			Image = mContents.image;
		}
		base.Draw();
	}
}
