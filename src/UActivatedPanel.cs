/*
 * Slides a panel between its activated rect and an off-screen rect derived from the alignment
 * edge. Setting ActivatedRect or alignment recomputes both rects and snaps to whichever matches
 * the current state; Activate and Deactivate animate between them, while the Immediate variants
 * jump. After an animated deactivation a delayed call hides the panel half a second later, and any
 * later activation or deactivation cancels that pending call first. Button children can be
 * disabled while deactivated, and their icons loaded from a skin folder named after the panel and
 * the button.
 */
using System;
using UnityEngine;

/// <summary>
/// Panel whose position can be animated between an activated
/// and a deactivated position.
///
/// You are supposed to setup rect in activated position, then
/// call Deactivate(). The panel will slide off (depending of
/// the "alignment" you gave) until you call Activate.
/// </summary>
public class UActivatedPanel : UImageWidget
{
	public delegate void ActivationDelegate ();
	
	private bool activated;

	private DelayedCall deactivationCall;

	private Rect activatedRect;

	private Rect deactivatedRect;

	private UWidget.Alignment _alignment;

	public ActivationDelegate ActivationEvent;

	public ActivationDelegate DeactivationEvent;

	public UActivatedPanel (UWidget parent) : base (parent)
	{
		HandlesDrag = true;
		_alignment = UWidget.Alignment.Right;
		HideOnDeactivation = true;
		DisableButtonsOnDeactivation = true;
		// Starts activated so that the first Deactivate call is not stopped by its early return.
		activated = true;
	}

	public UWidget.Alignment alignment {
		get { return _alignment; }
		set {
			_alignment = value;
			SetActivatedRect (activatedRect);
		}
	}

	public Rect ActivatedRect {
		get { return activatedRect; }
		set { SetActivatedRect (value); }
	}

	public bool Activated {
		get { return activated; }
		set {
			if (value)
				Activate ();
			else
				Deactivate ();
		}
	}

	public bool HideOnDeactivation {
		get;
		set;
	}

	public bool DisableButtonsOnDeactivation {
		get;
		set;
	}

	public void ToggleActivation ()
	{
		if (activated)
			Deactivate ();
		else
			Activate ();
	}

	public void ActivateImmediate ()
	{
		InternalActivate (true);
	}

	public void Activate ()
	{
		InternalActivate (false);
	}

	void InternalActivate (bool immediate)
	{
		if (activated)
			return;

		activated = true;

		if (deactivationCall != null) {
			deactivationCall.Cancel ();
			deactivationCall = null;
		}

		if (immediate)
			rect = activatedRect;
		else
			AnimateTo (activatedRect);

		Visible = true;
		SetSubButtonsEnabled (this, true);

		if (ActivationEvent != null)
			ActivationEvent ();
	}

	public void DeactivateImmediate ()
	{
		InternalDeactivate (true);
	}

	public void Deactivate ()
	{
		InternalDeactivate (false);
	}

	void InternalDeactivate (bool immediate)
	{
		if (!activated)
			return;

		activated = false;

		if (deactivationCall != null) {
			deactivationCall.Cancel ();
			deactivationCall = null;
		}

		if (immediate) {
			rect = deactivatedRect;
			OnDeactivationCompleted ();
		} else {
			AnimateTo (deactivatedRect);
			// The hide waits 0.5 s, so the panel stays visible while AnimateTo moves it away.
			deactivationCall =
				new DelayedCall (0.5f, OnDeactivationCompleted);
		}

		if (DisableButtonsOnDeactivation)
			SetSubButtonsEnabled (this, false);

		if (DeactivationEvent != null)
			DeactivationEvent ();
	}

	void OnDeactivationCompleted ()
	{
		if (HideOnDeactivation)
			Visible = false;
	}

	void SetActivatedRect (Rect r)
	{
		activatedRect = r;
		deactivatedRect = ComputeDeactivatedRect (r);
		if (activated)
			rect = activatedRect;
		else
			rect = deactivatedRect;
	}

	/// <summary>
	/// Keeps the size and moves one coordinate just past the chosen edge; e.g. Right with a parent
	/// 800 wide puts x at 800, and Top puts y at minus the height. Bottom and Right read
	/// Parent.rect when the rect is set, so a later parent resize is not reflected until
	/// ActivatedRect is set again.
	/// </summary>
	protected virtual Rect ComputeDeactivatedRect (Rect r)
	{
		var r2 = r;
		switch (_alignment) {
		case UWidget.Alignment.Top:
			r2.y = -r2.height;
			break;
		case UWidget.Alignment.Bottom:
			r2.y = Parent.rect.height;
			break;
		case UWidget.Alignment.Left:
			r2.x = -r2.width;
			break;
		case UWidget.Alignment.Right:
			r2.x = Parent.rect.width;
			break;
		}
		return r2;
	}

	/// <summary>
	/// Recurses into non-button children but not into buttons; every button found uses this panel's
	/// name, not its direct parent's, in the skin path.
	/// </summary>
	void AutoLoadButtonIcons (UWidget w)
	{
		foreach (var child in w.Children()) {
			var button = child as UAbstractButton;
			if (button != null)
				button.LoadIcons ("UI/Skin/" + name + "/" + button.name);
			else
				AutoLoadButtonIcons (child);
		}
	}

	public void AutoLoadButtonsIcons ()
	{
		AutoLoadButtonIcons (this);
	}

	public void ToggleButton (string name)
	{
		foreach (var child in Children()) {
			var button = child as UAbstractButton;
			// Only direct, named children are touched: the one whose name matches becomes toggled,
			// every other named button untoggled.
			if (button != null && child.name != null && child.name.Length > 0)
				button.Toggled = (child.name == name);
		}
	}

	public override bool Interactive ()
	{
		return true;
	}

	public override bool OnSwipe (Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		return true;
	}

	public override bool OnTap (Vector2 fingerPos)
	{
		return true;
	}

	protected override void Draw ()
	{
		if (!RepaintEvent ()) {
			bool eventHandledInRect = false;
			// Outside repaint, a mouse press or release inside the panel is marked handled before
			// the base draw runs.
			if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp) {
				eventHandledInRect = DrawingRect ().Contains (Event.current.mousePosition);
			}

			if (eventHandledInRect)
				SetEventHandled ();
		}
		base.Draw ();
	}
}
