/*
 * Base for push buttons: a tap goes through FireOnClick, which first notifies the top-level window
 * and then runs OnClick only when clicking is allowed and the button is enabled. Icons for the
 * normal, pressed and disabled states are looked up under one shared path with fixed suffixes.
 */
using UnityEngine;

/// <summary>
/// Abstract button. Base class to implement push-buttons.
/// </summary>
public abstract class UAbstractButton : UGUIContentsWidget
{
	public delegate void ClickedDelegate ();

	public ClickedDelegate OnClick;
	public Texture ClickedIcon;

	public Texture StandardIcon;

	public Texture DisabledIcon;

	public UAbstractButton (UWidget parent)
		: base (parent)
	{
		init ();
	}

	public UAbstractButton (UWidget parent, Texture t, string lbl)
		: base (parent, t, lbl)
	{
		init ();
	}

	public UAbstractButton (UWidget parent, string lbl)
		: base (parent, lbl)
	{
		init ();
	}

	public bool Toggled {
		get;
		set;
	}

	private void init ()
	{
		clickingEnabled = true;
		HandlesDrag = true;
		Enabled = true;
	}

	public override bool Interactive ()
	{
		return false;
	}

	protected override void Draw ()
	{
		base.Draw ();
		if (!RepaintEvent ()) {
		}
	}

	public override bool OnTap (Vector2 fingerPos)
	{
		FireOnClick ();
		return true; // We handled it
	}

	public bool clickingEnabled {
		get;
		set;
	}

	public bool Enabled {
		get;
		set;
	}

	protected void FireOnClick ()
	{
		// The window is told of every click, even one where OnClick is then skipped because the
		// button is disabled or clicking is off.
		var parent = TopLevelWidget () as UWindow;
		if (parent != null)
			parent.AnyButtonClicked ();

		if (OnClick != null && clickingEnabled && Enabled) {
			_sender = this;
			OnClick ();
		}
	}

	/// <summary>
	/// With the path "UI/Skin/Main/Play" this loads Play-up, Play-active and Play-disabled; a
	/// missing texture leaves that icon as it was.
	/// </summary>
	public void LoadIcons (string iconPath)
	{
		var t = ResourceLocator.FindResource<Texture2D> (iconPath + "-up");
		if (t != null) {
			StandardIcon = t;
			Icon = t;
		}

		t = ResourceLocator.FindResource<Texture2D> (iconPath + "-active");
		if (t != null) {
			ClickedIcon = t;
		}

		t = ResourceLocator.FindResource<Texture2D> (iconPath + "-disabled");
		if (t != null) {
			DisabledIcon = t;
		}
	}
}
