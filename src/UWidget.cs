/*
 * The base of a widget tree drawn with Unity's immediate-mode GUI. Each widget keeps its parent,
 * its ordered children, a rect relative to its parent and overridable hooks. TopLevelDraw runs the
 * tree once per GUI event: repaint draws each parent before its children in insertion order, while
 * input events go to children newest-first and then to interactive parents, stopping once a widget
 * marks the event handled. The static _sender holds the widget currently inside Draw, which
 * SetEventHandled checks. Drag, swipe and tap callbacks bubble up to the nearest ancestor with
 * HandlesDrag, with positions converted through global coordinates.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class UWidget
{
	protected delegate void RectChanged (Rect r);
	
	public enum Alignment { Top, Bottom, Left, Right }
	public enum Orientation { Vertical, Horizontal }

	private UWidget mParent;
	protected List<UWidget> mChildren;
	
	public string name;
	
	protected RectChanged OnRectChanged;
	
	private Rect _mRect;
	public Rect rect {
		get {
			return _mRect;
		}
		set {
			// Listeners fire only on an actual change, so assigning the same rect is silent.
			if (_mRect != value) {
				_mRect = value;
				if (OnRectChanged != null) {
					OnRectChanged(value);
				}
			}
		}
	}
	
	public GUISkin skin { get; set; }
	
	public bool Visible { get; set; }
	public bool ClipChildren { get; set; }
	
	private LayoutMargins _layout;

	public UWidget(UWidget parent) {
		AnimationTime = 0.5f;
		Visible = true;
		mChildren = new List<UWidget>();
		DisplayBorders = false;
		HandlesDrag = false;
		name = string.Empty;
		tag = -1;
		Tooltip = string.Empty;
		TooltipWidget = null;
		// Attaching runs during the base constructor, so the parent's OnChildrenChanged runs
		// before any subclass constructor body.
		SetParent(parent);
	}
	
	protected static UWidget _sender = null;

	public List<UWidget> Children() {
		return mChildren;
	}

	public int ChildrenCount {
		get {
			return mChildren.Count;
		}
	}

	public UWidget Parent {
		get {
			return mParent;
		}
		set {
			SetParent(value);
		}
	}

	public static UWidget sender() {
		return _sender;
	}

	public bool HandlesDrag { get; set; }
	public bool DisplayBorders { get; set; }
	public int tag;

	public string Tooltip { get; set; }
	public UWidget TooltipWidget { get; set; }

	public void SetParent(UWidget parent) {
		if (mParent != null) {
			// Detaching first keeps a widget in at most one parent's list.
			mParent.RemoveChild(this);
		}
		mParent = parent;
		if (parent != null) {
			parent.AddChild(this);
		}
		OnParentChanged();
	}
	
	protected UWidget TopLevelWidget() {
		UWidget current = this;
		while (current.Parent != null) {
			current = current.Parent;
		}
		return current;
	}

	public void ClearChildren() {
		while (mChildren.Count > 0) {
			// SetParent(null) removes the child through RemoveChild, so the list shrinks on each
			// pass and index 0 is always the next child.
			mChildren[0].SetParent(null);
		}
	}

	protected void AddChild(UWidget child) {
		mChildren.Add(child);
		OnChildrenChanged();
	}

	protected void RemoveChild(UWidget child) {
		mChildren.Remove(child);
		OnChildrenChanged();
	}

	public UWidget FindChild(string childName) {
		// Direct children are checked first, then each subtree depth-first; the first match wins,
		// and this widget's own name is not checked.
		int index = mChildren.FindIndex(c => c.name == childName);
		if (index >= 0) {
			return mChildren[index];
		}
		foreach (var child in Children()) {
			UWidget found = child.FindChild(childName);
			if (found != null)
				return found;
		}
		return null;
	}

	public List<UWidget> FindChildrenWithTag(int tag)
	{
		// Only direct children are searched.
		return mChildren.FindAll(c => c.tag == tag);
	}

	protected virtual void OnChildrenChanged() {
	}

	protected virtual void OnParentChanged() {
	}

	public GUISkin GetSkin() {
		// The skin is inherited from the nearest ancestor that has one, or is null if none does.
		if (this.skin != null) {
			return this.skin;
		}
		if (mParent != null) {
			return mParent.GetSkin();
		}
		return null;
	}

	public LayoutMargins Layout {
		get {
			if (_layout != null) 
			{
				return _layout;
			}
			if (mParent != null) {
				return mParent.Layout;
			}
			return null;
		}
		set {
			_layout = value;
		}
	}

	public virtual bool Interactive() {
		return false;
	}
	
	protected bool RepaintEvent ()
	{
		return Event.current.type == EventType.Repaint;
	}
	
	static bool EventHandled = false;
	
	protected void SetEventHandled() {
		// The event is marked only while this widget is inside its own Draw; otherwise only a
		// warning is logged.
		if (this == _sender) {
			EventHandled = true;
		} else {
			Debug.LogWarning("Widgets can only handle events during their Draw() call: " + name  + " [" + this.GetType().ToString() + "]");
		}
	}

	protected void TopLevelDraw() {
		// The handled flag is static and is reset once per event at the root.
		EventHandled = false;
		InternalDraw();
	}
	
	protected void InternalDraw() {
		if (Visible) {
			if (RepaintEvent()) {
				SendDraw();
			}
			if (mChildren.Count > 0) {
				if (ClipChildren) {
					GUI.BeginGroup (DrawingRect ());
				}
				
				// The copy lets Draw handlers add or remove children without disturbing this loop.
				var widgets = new List<UWidget>();
				widgets.AddRange(mChildren);
				IEnumerable<UWidget> actualList = widgets;
				
				//
				// Widgets added latest must be drawn above earlier ones
				// ... but not for interacting events, so we reverse the
				// list only during drawing in this case.
				//
				if (!RepaintEvent()) {
					actualList = widgets.Reverse<UWidget>();
				}
				
				foreach (var child in actualList) {
					if (!EventHandled) {
						child.InternalDraw();
					}
				}

				if (ClipChildren) {
					GUI.EndGroup ();
				}
			}
			// Interactive widgets see input only after their children, so children get the first
			// chance to handle it.
			if (!RepaintEvent() && Interactive()) {
				SendDraw ();
			}
		}
	}
	
	private void SendDraw() {
		if (!EventHandled) {
			_sender = this;
			if (DisplayBorders) {
				GUI.Box(DrawingRect(), string.Empty);
			}
			Draw();
			_sender = null;
		}
	}

	public Rect GlobalRect()
	{
		if (mParent == null) {
			return rect;
		} else {
			var parentRect = mParent.GlobalRect();
			var thisRect = rect.Copy();
			// This sums all ancestor offsets: a parent at (10,20) with a child rect at (5,5) gives
			// (15,25).
			return thisRect.Translate(parentRect.x, parentRect.y);
		}
	}

	protected Rect DrawingRect ()
	{
		// A clipping parent's BeginGroup already shifts the origin, so the rect is used as is;
		// otherwise the parent's drawing offset is added.
		if (mParent == null || mParent.ClipChildren) {
			return rect;
		} else {
			var parentRect = mParent.DrawingRect();
			var thisRect = rect.Copy();
			return thisRect.Translate(parentRect.x, parentRect.y);
		}
	}
	
	private PropertyInterpolator geometryAnimation = null;

	public float AnimationTime { get; set; }
	
	public void AnimateTo(Rect newGeometry) {
		// A running animation is cancelled first, so two animations never drive rect at once.
		if (geometryAnimation != null) {
			geometryAnimation.Cancel();
			geometryAnimation = null;
		}
		// An AnimationTime of zero or less sets the rect immediately.
		if (AnimationTime > 0) {
			PropertyInterpolator anim = new PropertyInterpolator (AnimationTime);
			anim.SetTarget (this, "rect");
			anim.endValue = newGeometry;
			anim.startValue = rect;
			anim.Start ();
			geometryAnimation = anim;
		}
		else {
			rect = newGeometry;
		}
	}

	public bool IsAnimating ()
	{
		if (geometryAnimation != null) {
			return geometryAnimation.IsRunning ();
		}
		return false;
	}


	public void Show() {
		Visible = true;
	}

	public void Hide() {
		Visible = false;
	}

	//
	// Other utility methods
	//

	protected virtual bool MouseIsDown() {
		// By default the question is passed up the chain, and the root answers false unless
		// overridden.
		if (Parent != null) {
			return Parent.MouseIsDown();
		}
		return false;
	}

	public Vector2 ToLocal(Vector2 globalPos)
	{
		var global = GlobalRect ();
		globalPos.x -= global.x;
		globalPos.y -= global.y;
		return globalPos;
	}

	public Vector2 ToGlobal(Vector2 localPos)
	{
		var global = GlobalRect();
		localPos.x += global.x;
		localPos.y += global.y;
		return localPos;
	}

	public static void SetSubButtonsEnabled(UWidget parent, bool enable) {
		var button = parent as UAbstractButton;
		// Recursion stops at a button, so widgets nested inside a button are left untouched.
		if (button != null) {
			button.clickingEnabled = enable;
		} else {
			foreach (var widget in parent.Children()) {
				SetSubButtonsEnabled(widget, enable);
			}
		}
	}

	protected virtual void Draw() {
	}

	private UWidget GetDragParent()
	{
		// The search starts at the parent, so a widget never forwards to itself.
		for (UWidget i = this.Parent; i != null; i = i.Parent)
		{
			if (i.HandlesDrag)
				return i;
		}

		return null;
	}

	public virtual void OnDragBegin(Vector2 pos)
	{
		UWidget parent = GetDragParent();
		if (parent != null)
		{
			var globalPos = ToGlobal (pos);
			parent.OnDragBegin(parent.ToLocal(globalPos));
		}
	}

	public virtual void OnDragMove(Vector2 pos, Vector2 delta)
	{
		UWidget parent = GetDragParent();
		if (parent != null)
		{
			var globalPos = ToGlobal (pos);
			parent.OnDragMove(parent.ToLocal(globalPos), delta);
		}
	}
	
	public virtual void OnDragEnd()
	{
		UWidget parent = GetDragParent();
		if (parent != null) {
			parent.OnDragEnd();
		}
	}

	public virtual bool OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		// return true if swipe was handled in the widget and should be consumed.
		UWidget parent = this.Parent;
		var globalPos = ToGlobal (startPos);
		while (parent != null) {
			if (parent.HandlesDrag) {
				// The first ancestor with HandlesDrag decides the result, and swipes above it go
				// no further.
				return parent.OnSwipe(parent.ToLocal(globalPos), direction, velocity);
			}
			parent = parent.Parent;
		}
		return false;
	}

	public virtual bool OnTap(Vector2 fingerPos)
	{
		UWidget parent = GetDragParent();
		if (parent != null) {
			var globalPos = ToGlobal (fingerPos);
			return parent.OnTap(parent.ToLocal(globalPos));
		}

		return false;
	}

	public virtual bool HasTooltip() {
		// Either a text tooltip or a tooltip widget counts as having a tooltip.
		return Tooltip != string.Empty || TooltipWidget != null;
	}
}
