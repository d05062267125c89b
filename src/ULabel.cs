using UnityEngine;

/// <summary>
/// Label drawing its icon and text with the current GUI style.
/// </summary>
public class ULabel : UGUIContentsWidget
{
	public ULabel (UWidget parent) : base (parent)
	{
	}

	public ULabel (UWidget parent, Texture t, string lbl) : this (parent)
	{
		Text = lbl;
		Icon = t;
	}

	public ULabel (UWidget parent, string lbl) : this (parent, null, lbl)
	{
	}

	protected override void Draw ()
	{
		base.Draw ();
		if (RepaintEvent ()) {
			ApplyStyleOverrides ();
			GUI.Label (DrawingRect(), mContents, GetDrawingStyle());
			RevertStyleOverrides ();
		}
	}
}
