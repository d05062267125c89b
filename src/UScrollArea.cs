/*
 * A clipping scroll area whose content lives in an inner viewport widget, scrolled by placing the
 * viewport at the negative offset along ScrollOrientation. The viewport marks its size stale when
 * its children change; before measuring, the area recomputes that size from the children and grows
 * it to at least the area's own size, and maxOffset is how far the content exceeds the area. Drags
 * either scroll directly or move the optional indicator, and swipes start a velocity animation on
 * ScrollOffset. When SharingScroll is set, gestures across the scroll axis are forwarded to the
 * nearest enclosing UScrollArea. Buttons inside the viewport are disabled while a drag is in
 * progress, and re-enabled at drag end or by a delayed call.
 */
using UnityEngine;

public class UScrollArea : UImageWidget
{
	protected class UScrollAreaViewport : UImageWidget {

		public Orientation ScrollOrientation { get; set; }

		public UScrollAreaViewport(UWidget parent) : base(parent) {
			ScrollOrientation = Orientation.Vertical;
		}

		protected override void OnChildrenChanged ()
		{
			Rect r = rect;
			// A negative width is the stale flag that RecomputeSizeIfNeeded checks; setting rect
			// also fires OnRectChanged.
			r.width = -1f; // Will force recompute
			rect = r;
		}

		public bool RecomputeSizeIfNeeded() {
			if (rect.width < 0) {
				Rect dims = new Rect(0f, 0f, 0f, 0f);
				// The size becomes the furthest right and bottom edge among direct children.
				// Assigning dims also puts the viewport back at position 0,0.
				foreach (var widget in Children()) {
					dims.width = Mathf.Max(widget.rect.xMax, dims.width);
					dims.height = Mathf.Max(widget.rect.yMax, dims.height);
				}
				rect = dims;
				return true;
			}
			return false;
		}
	}


	UScrollAreaViewport mViewport;
	UImageWidget mScrollIndicator;

	public UScrollArea (UWidget parent) : base(parent)
	{
		// A scrollSpeed of 0 means GetScrollSpeed falls back to one visible page.
		scrollSpeed = 0f;
		ClipChildren = true;

		mViewport = new UScrollAreaViewport (this);
		// The ScrollOrientation setter writes through to mViewport, so it can only run after the
		// viewport has been created.
		ScrollOrientation = Orientation.Vertical;

		mScrollIndicator = null;

		HandlesDrag = true;
		SharingScroll = false;

		OnRectChanged += OnScrollRectChanged;
	}

	public Orientation ScrollOrientation {
		get {
			return mViewport.ScrollOrientation;
		}
		set {
			mViewport.ScrollOrientation = value;
		}
	}

	private float currentOffset = 0f;
	public float ScrollOffset {
		get {
			return currentOffset;
		}
		set {
			ApplyScrolling(Mathf.Clamp(value, 0, maxOffset()), false);
		}
	}

	public bool SharingScroll { get; set; }

	private void OnScrollRectChanged(Rect r) {
		UpdateViewportSize();
		// A resize can shrink maxOffset, so the current offset is re-clamped into the new range.
		ApplyScrolling(Mathf.Clamp(currentOffset, 0, maxOffset()), false);
	}

	public UImageWidget CreateScrollIndicator (float width)
	{
		mScrollIndicator = new UImageWidget (this);
		// The height starts at 0 and is filled in by UpdateScrollIndicatorPosition.
		mScrollIndicator.rect = new Rect (0, 0, width, 0);
		mScrollIndicator.Background = "UI/ScrollIndicator";
		
		UpdateScrollIndicatorPosition ();

		return (mScrollIndicator);
	}

	public UImageWidget ScrollIndicator ()
	{
		return mScrollIndicator;
	}

	public UImageWidget Viewport ()
	{
		return mViewport;
	}
	
	float RectScrollingDimension(Rect r) 
	{
		if (ScrollOrientation == Orientation.Vertical) {
			return r.height;
		} else {
			return r.width;
		}
	}

	void ApplyScrolling (float offset, bool animate = true)
	{
		currentOffset = offset;

		Rect r = mViewport.rect.Copy ();
		switch (ScrollOrientation) {
		case Orientation.Vertical:
			// A negative position shifts the content up or left by the offset, which reveals the
			// later part of the content.
			r.y = -offset;
			break;
		case Orientation.Horizontal:
			r.x = -offset;
			break;	
		}

		if (animate) {
			mViewport.AnimateTo(r);
		}
		else {
			mViewport.rect = r;
		}
		
		// The indicator jumps straight to the target offset, even while the viewport is still
		// animating toward it.
		UpdateScrollIndicatorPosition ();
	}
	
	public void UpdateScrollIndicatorPosition() 
	{
		if (mScrollIndicator != null) {
			var currentOffset = CurrentOffset();
			var maxOffset = this.maxOffset();
			var viewHeight = rect.height;
			
			// Compute indicator rect
			Rect indic = new Rect(rect.width - 1.5f * mScrollIndicator.rect.width, 0, mScrollIndicator.rect.width, 0);
			// Indicator height is proportional to the portion of the total content represented by the visible part
			indic.height = viewHeight * viewHeight / (maxOffset + viewHeight);
			// Indicator vertical offset is proportional to our current position in the possible scrolling range
			indic.y = maxOffset > 0 ? (viewHeight - indic.height) * (currentOffset / maxOffset) : 0f;
			
			// Set the position!
			mScrollIndicator.rect = indic;
		}
	}

	float CurrentOffset ()
	{
		return currentOffset;
	}

	float maxOffset ()
	{
		UpdateSizesIfNeeded ();

		// We cannot apply negative scrolling since it would mean that the content would be off from its
		// rightmost or bottommost position
		return Mathf.Max (RectScrollingDimension(mViewport.rect) - RectScrollingDimension(rect), 0);
	}


	float scrollSpeed = 0f;
	public float ScrollSpeed {
		get {
			return GetScrollSpeed();
		}
		set {
			scrollSpeed = value;
		}
	}

	float GetScrollSpeed ()
	{
		if (scrollSpeed != 0)
			return scrollSpeed;
		
		// The default step is one page, meaning the visible length along the scroll axis.
		return RectScrollingDimension(rect);
	}

	protected override void Draw ()
	{
		// This picks up children added since the last frame before anything is drawn.
		UpdateSizesIfNeeded ();

		base.Draw ();
	}

	private void UpdateViewportSize() {
		Rect r = mViewport.rect;
		// The viewport is never smaller than the area, so content shorter than the area still
		// fills it.
		if (r.height < rect.height) {
			r.height = rect.height;
		}
		if (r.width < rect.width) {
			r.width = rect.width;
		}
		mViewport.rect = r;
		UpdateScrollIndicatorPosition ();
	}

	void UpdateSizesIfNeeded ()
	{
		if (mViewport.RecomputeSizeIfNeeded ()) {
			UpdateViewportSize();
		}
	}

	VelocityPropertyInterpolator scrollAnim = null;

	void CancelScrollAnimation ()
	{
		if (scrollAnim != null) {
			scrollAnim.Cancel ();
			scrollAnim = null;
		}
	}

	void ScrollDownPressed ()
	{
		float current = CurrentOffset ();
		float next = current + GetScrollSpeed ();
		CancelScrollAnimation ();
		// This path animates the move through AnimateTo, unlike Scroll and drags.
		ApplyScrolling (Mathf.Clamp (next, 0, maxOffset ()));
	}

	void ScrollUpPressed ()
	{
		float current = CurrentOffset ();
		float next = current - GetScrollSpeed();
		CancelScrollAnimation ();
		ApplyScrolling (Mathf.Clamp (next, 0, maxOffset()));
	}
	
	public void Scroll(float delta) {
		float current = CurrentOffset ();
		float next = current + delta;
		CancelScrollAnimation ();
		ApplyScrolling (Mathf.Clamp (next, 0, maxOffset()), false);

		// Dragging the viewport around may leave the interactions disabled;
		// make sure they get enabled again shortly after scrolling stops.
		if (resetDragging != null)
		{
			resetDragging.Cancel ();
		}
		// Cancelling the previous call leaves only the timer from the latest Scroll alive, and it
		// fires 0.25 s after that call.
		resetDragging = new DelayedCall (.25f, ResetDraggingPanel);
	}

	public override bool OnSwipe (Vector2 pos, FingerGestures.SwipeDirection direction, float velocity)
	{
		// While the indicator is being dragged, swipes are swallowed without scrolling.
		if (draggingIndicator)
		{
			return true;
		}

		CancelScrollAnimation ();

		// Velocity is halved; Right and Down flip its sign, and swipes across the scroll axis
		// become 0. A downward swipe on a vertical area therefore decreases the offset toward the
		// top.
		float scrollVelocity = velocity * .5f;
		switch (direction) {
		case FingerGestures.SwipeDirection.Left:
			if (ScrollOrientation == Orientation.Vertical) {
				scrollVelocity = 0f; // not moving along the specified orientation
			}
			break;

		case FingerGestures.SwipeDirection.Right:
			if (ScrollOrientation == Orientation.Vertical) {
				scrollVelocity = 0f;
			}
			else {
				scrollVelocity = -scrollVelocity;
			}
			break;

		case FingerGestures.SwipeDirection.Up:
			if (ScrollOrientation == Orientation.Horizontal) {
				scrollVelocity = 0f;
			}
			break;

		case FingerGestures.SwipeDirection.Down:
			if (ScrollOrientation == Orientation.Horizontal) {
				scrollVelocity = 0f;
			}
			else {
				scrollVelocity = -scrollVelocity;
			}
			break;
		}

		if (scrollVelocity != 0) {
			var anim = new VelocityPropertyInterpolator (1.5f);
			anim.Velocity = scrollVelocity;
			// The interpolator drives the property by its name, so renaming ScrollOffset breaks
			// this call; each step goes through the clamping setter.
			anim.SetTarget (this, "ScrollOffset");
			anim.Start ();
			scrollAnim = anim;
		}
		else if (SharingScroll) {
			// Delegate to parent
			var parentScroll = GetParentScroll();
			if (parentScroll != null)
			{
				var globalPos = ToGlobal (pos);
				parentScroll.OnSwipe (parentScroll.ToLocal(globalPos), direction, velocity);
			}
		}

		// Swipes are always consumed here.
		return true;
	}

	protected bool InteractionsDisabled { 
		get {
			return draggingPanel;
		}
		set {
			// The viewport's buttons are walked only when the state actually flips.
			if (value != draggingPanel) {
				SetSubButtonsEnabled(mViewport, !value);
				draggingPanel = value;
			}
		}
	}

	public bool IsDraggingPanel()
	{
		return InteractionsDisabled;
	}

	UScrollArea GetParentScroll()
	{
		// The search starts at the parent, so an area never finds itself.
		for (UWidget i = this.Parent; i != null; i = i.Parent)
		{
			UScrollArea parentScroll = i as UScrollArea;
			if (parentScroll != null)
				return parentScroll;
		}

		return null;
	}

	// Dragging and indicator stuff
	private bool draggingPanel = false;
	private Vector2 startDragPos;
	public override void OnDragBegin(Vector2 startPos)
	{
		dispatchingDragToParent = false;
		firstDragMoveEvent = true;
		startDragPos = startPos;
		InteractionsDisabled = true;
		// Indicator drags compute their offset relative to this starting value.
		startDragValue = currentOffset;

		// We may get this event was we're already dragging...
		resetDragging = new DelayedCall (5f, ResetDraggingPanel);

		// An indicator drag starts only when the press lands inside the indicator's rect.
		draggingIndicator = mScrollIndicator != null && mScrollIndicator.Visible && mScrollIndicator.rect.Contains(startDragPos);

		if (SharingScroll)
		{
			var parentScroll = GetParentScroll();
			if (parentScroll != null)
			{
				var globalPos = ToGlobal(startPos);
				// With SharingScroll the parent is told about every drag begin, even one that
				// later stays on this area's axis.
				parentScroll.OnDragBegin (parentScroll.ToLocal(globalPos));
			}
		}
	}

	private bool draggingIndicator = false;
	private float startDragValue = 0f;
	private bool dispatchingDragToParent;
	private bool firstDragMoveEvent;

	public override void OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (draggingIndicator) {
			// The total displacement from the drag start is used, not the per-event delta. With a
			// 200-pixel track and a 50-pixel indicator the range is 150, so moving 75 pixels adds
			// half of maxOffset to startDragValue.
			delta = fingerPos - startDragPos;
			var padding = ScrollOrientation == Orientation.Vertical ? delta.y : delta.x;
			var rangeLength = RectScrollingDimension (rect) - RectScrollingDimension (mScrollIndicator.rect);
			var proportion = padding / rangeLength;
			padding = startDragValue + (proportion * maxOffset ());
			ApplyScrolling (Mathf.Clamp (padding, 0, maxOffset()), false);
		} 
		else {
			// The direction is decided once, on the first move. A vertical area hands the drag to
			// its parent when the horizontal movement is larger, and a horizontal area does the
			// reverse.
			if (SharingScroll && firstDragMoveEvent) {
				if (ScrollOrientation == Orientation.Vertical) {
					dispatchingDragToParent = Mathf.Abs(delta.y) < Mathf.Abs(delta.x);
				}
				else if (ScrollOrientation == Orientation.Horizontal) {
					dispatchingDragToParent = Mathf.Abs(delta.x) < Mathf.Abs(delta.y);
				}
			}

			firstDragMoveEvent = false;

			if (!dispatchingDragToParent) {
				if (ScrollOrientation == Orientation.Vertical) {
					// Vertical areas add delta.y directly, while horizontal ones negate delta.x.
					Scroll (delta.y);
				} else {
					Scroll (-delta.x);
				}
			} else {
				// Delegate to parent
				var parentScroll = GetParentScroll();
				if (parentScroll != null)
				{
					var globalPos = ToGlobal(fingerPos);
					parentScroll.OnDragMove (parentScroll.ToLocal(globalPos), delta);
				}
			}
		}
	}

	public override void OnDragEnd()
	{
		dispatchingDragToParent = false;
		// Buttons are re-enabled immediately when the drag ends.
		ResetDraggingPanel ();
		
		if (SharingScroll)
		{
			var parentScroll = GetParentScroll();
			if (parentScroll != null)
			{
				parentScroll.OnDragEnd ();
			}
		}
	}

	DelayedCall resetDragging = null;

	void ResetDraggingPanel ()
	{
		InteractionsDisabled = false;
	}

	public void EnsureVisible(string childName) {
		EnsureVisible(Viewport().FindChild(childName));
	}
	
	public void EnsureVisible(UWidget child) {
		if (child != null) {
			//
			// Find client-area local coordinates of that child
			//
			UpdateSizesIfNeeded();

			Rect childRect = child.rect;
			Vector2 childPos = new Vector2(childRect.x, childRect.y);
			// Positions are summed up the parent chain until the viewport is reached, which gives
			// the child's position in viewport coordinates.
			while (child.Parent != null && child.Parent != Viewport()) {
				child = child.Parent;
				childPos += new Vector2(child.rect.x, child.rect.y);
			}
			// If the chain never reaches this viewport, the child is not inside this area and
			// nothing scrolls. Only the vertical position is examined.
			if (child.Parent == Viewport()) {
				if (childPos.y < currentOffset) {
					// Child top not visible, make it so
					ApplyScrolling(childPos.y, false);
				} else if (childPos.y + childRect.height > currentOffset + rect.height) {
					// Example: a child at y 500 with height 40 in an area 200 tall gives 340,
					// which aligns the child's bottom with the area's bottom.
					float offset = childPos.y - rect.height + childRect.height;
					ApplyScrolling(Mathf.Clamp(offset, 0, maxOffset()), false);
				}
			}
		}
	}

}
