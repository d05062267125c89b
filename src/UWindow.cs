using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Root of a widget tree. It draws the tree on each IMGUI event and routes the gestures to the
/// widget under the finger. Gesture positions come in screen pixels with the origin at the
/// bottom left (y up) and are turned into GUI pixels (origin top left, y down) here.
/// </summary>
public class UWindow : UWidget
{
	private bool mMouseDown = false;

	// The widget a drag started on, while the drag lasts; null when no widget takes the drag.
	private UWidget mDragWidget = null;

	public UWindow() : base(null)
	{
		LastButtonPressedTime = -1.0f;
	}

	public FontManager FontMgr { get; set; }

	/// <summary>
	/// Game time of the last button press; the app state ignores gestures until time has moved
	/// past it, so one tap presses one button.
	/// </summary>
	public float LastButtonPressedTime { get; private set; }

	public void AnyButtonClicked()
	{
		LastButtonPressedTime = Time.time;
	}

	public bool MouseDown
	{
		set { mMouseDown = value; }
	}

	protected override bool MouseIsDown()
	{
		return mMouseDown;
	}

	public void OnDisplay()
	{
		TopLevelDraw();
	}

	/// <summary>
	/// Per-frame hook. The widgets are animated by TimeUpdated and drawn from OnDisplay, so there
	/// is nothing to do here.
	/// </summary>
	public void OnUpdate()
	{
	}

	public bool DispatchTap(Vector2 fingerPos)
	{
		Vector2 guiPos = ToGuiPosition(fingerPos);
		UWidget widget = WidgetAt(guiPos);
		if (widget == null)
		{
			return false;
		}
		return widget.OnTap(widget.ToLocal(guiPos));
	}

	public bool DispatchSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		Vector2 guiPos = ToGuiPosition(startPos);
		UWidget widget = WidgetAt(guiPos);
		if (widget == null)
		{
			return false;
		}
		return widget.OnSwipe(widget.ToLocal(guiPos), direction, velocity);
	}

	/// <summary>
	/// The drag belongs to the widget where it started when that widget or one of its ancestors
	/// handles drags; otherwise no widget has it and HasDragHandler() stays false.
	/// </summary>
	public void DispatchDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
		mDragWidget = null;
		Vector2 guiPos = ToGuiPosition(startPos);
		UWidget widget = WidgetAt(guiPos);
		for (UWidget w = widget; w != null; w = w.Parent)
		{
			if (w.HandlesDrag)
			{
				mDragWidget = widget;
				break;
			}
		}
		if (mDragWidget != null)
		{
			mDragWidget.OnDragBegin(mDragWidget.ToLocal(guiPos));
		}
	}

	public bool HasDragHandler()
	{
		return mDragWidget != null;
	}

	/// <summary>
	/// The position is local to the drag widget; delta stays as the gesture gives it (y up).
	/// </summary>
	public void DispatchDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (mDragWidget != null)
		{
			mDragWidget.OnDragMove(mDragWidget.ToLocal(ToGuiPosition(fingerPos)), delta);
		}
	}

	public void DispatchDragEnd()
	{
		if (mDragWidget != null)
		{
			UWidget widget = mDragWidget;
			mDragWidget = null;
			widget.OnDragEnd();
		}
	}

	private static Vector2 ToGuiPosition(Vector2 screenPos)
	{
		return new Vector2(screenPos.x, Screen.height - screenPos.y);
	}

	/// <summary>
	/// The topmost visible widget under guiPos, not counting the window itself; null if none.
	/// </summary>
	private UWidget WidgetAt(Vector2 guiPos)
	{
		UWidget found = WidgetAt(this, guiPos);
		return found == this ? null : found;
	}

	private static UWidget WidgetAt(UWidget widget, Vector2 guiPos)
	{
		if (!widget.Visible)
		{
			return null;
		}
		bool inside = widget.GlobalRect().Contains(guiPos);
		if (widget.ClipChildren && !inside)
		{
			return null;
		}
		// Children added last are drawn last, so they are on top.
		List<UWidget> children = widget.Children();
		for (int i = children.Count - 1; i >= 0; --i)
		{
			UWidget found = WidgetAt(children[i], guiPos);
			if (found != null)
			{
				return found;
			}
		}
		return inside ? widget : null;
	}
}
