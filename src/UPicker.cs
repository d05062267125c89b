/*
 * A two-dimensional picker that maps a finger position inside a pick rectangle to a value between
 * minValue and maxValue on each axis, and places a marker image at the spot that matches the
 * current value. Drag begin, drag move and tap all go through MoveCursor, which converts the
 * position into a value and assigns it to Value. The Value setter clamps the value, optionally
 * rounds it, and fires OnValueChanged only when the value actually changes. The constructor
 * subscribes RepositionIndicator to that delegate, so each change moves the marker. Geometry
 * changes and SetPickRect also reposition the marker, and Draw covers the case where nothing has
 * positioned it yet.
 */
using UnityEngine;
using System;

public class UPicker : UWidget {

	public delegate void ValueChanged(Vector2 val);

	public Vector2 minValue { get; set; }
	public Vector2 maxValue { get; set; }
	public bool RoundToIntegers { get; set; }
	private Vector2 _value;
	public Vector2 Value {
		get {
			return _value;
		}
		set {
			// Each axis is clamped on its own, so with the default range 0..100 an input of (120,
			// -5) becomes (100, 0).
			Vector2 newValue = new Vector2(Mathf.Clamp(value.x, minValue.x, maxValue.x), Mathf.Clamp(value.y, minValue.y, maxValue.y));
			if (RoundToIntegers) {
				newValue = new Vector2(Mathf.Round(newValue.x), Mathf.Round(newValue.y));
			}
			// Rounding can collapse a small drag into an unchanged value, and in that case no
			// listener is notified.
			if (newValue != _value) {
				_value = newValue;
				if (OnValueChanged != null) {
					OnValueChanged(_value);
				}
			}
		}
	}
	
	/// <summary>
	/// The constructor adds RepositionIndicator to this delegate, so assigning to it with = instead
	/// of += would drop the marker updates.
	/// </summary>
	public ValueChanged OnValueChanged;

	UImageWidget mBackgroundArea = null;
	protected UImageWidget mSliderMark = null;
	protected Rect mPickRect;
	
	public UPicker(UWidget parent, Texture2D texture) : base(parent)
	{
		RoundToIntegers = false;
		HandlesDrag = true;
		minValue = new Vector2(0f, 0f);
		maxValue = new Vector2(100, 100);
		
		mBackgroundArea = new UImageWidget(this, texture);
		mBackgroundArea.name = "backgroundArea";
		
		mSliderMark = new UImageWidget(this);
		mSliderMark.Background = "UI/SliderMark";
		mSliderMark.ScaleToImage();
		mSliderMark.name = "scroll";
		
		// _value already starts at (0,0), so the setter sees no change here and nothing is fired;
		// this is also before the RepositionIndicator subscription.
		Value = new Vector2(0f, 0f);
		OnValueChanged += new ValueChanged(RepositionIndicator);
		OnRectChanged += OnGeometryChanged;
	}

	private void OnGeometryChanged(Rect r) {
		RepositionIndicator(_value);
	}

	public UImageWidget Background()
	{
		return mBackgroundArea;
	}
	
	public UImageWidget Marker()
	{
		return mSliderMark;
	}
	
	public void SetPickRect(Rect pickRect)
	{
		mPickRect = pickRect;
		RepositionIndicator(Value);
	}
	
	public void SetBackgroundRect(Rect backgroundRect)
	{
		mBackgroundArea.rect = backgroundRect;
	}
	
	private bool _repositioned = false;

	protected override void Draw ()
	{
		base.Draw ();
		// _repositioned is set only inside RepositionIndicator, so this positions the marker on
		// the first repaint if no value, rect or pick-rect change has done so yet.
		if (RepaintEvent() && mSliderMark != null && !_repositioned) {
			RepositionIndicator(Value);
		}
	}

	private Vector2 startDragPos;
	private bool draggingIndicator = false;

	public override void OnDragBegin(Vector2 startPos)
	{
		startDragPos = startPos;
		// A missing or hidden marker makes the picker ignore the drag entirely.
		draggingIndicator = mSliderMark != null && mSliderMark.Visible;
		if (draggingIndicator) {
			MoveCursor(startPos);
		}
	}

	public override void OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		draggingIndicator = mSliderMark != null && mSliderMark.Visible;
		if (draggingIndicator) {
			MoveCursor(fingerPos);
		}
	}

	public override bool OnTap(Vector2 fingerPos)
	{
		draggingIndicator = mSliderMark != null && mSliderMark.Visible;
		if (draggingIndicator) {
			MoveCursor(fingerPos);
		}

		// The tap is always reported as handled, even when the marker is hidden, so it is never
		// passed on to parents.
		return true;
	}

	void MoveCursor(Vector2 fingerPos)
	{
		// Convert to local coordinates
		fingerPos.x = Mathf.Clamp(fingerPos.x, mPickRect.x, mPickRect.xMax);
		fingerPos.y = Mathf.Clamp(fingerPos.y, mPickRect.y, mPickRect.yMax);
		// Example: pick rect x=10 and width=200 with a range of 0..100, finger at x=110: (100 *
		// 100 / 200) + 0 = 50.
		float x = ((fingerPos.x - mPickRect.x) * (maxValue.x - minValue.x) / mPickRect.width) + minValue.x;
		float y = ((fingerPos.y - mPickRect.y) * (maxValue.y - minValue.y) / mPickRect.height) + minValue.y;
		Value = new Vector2(x, y);
	}

	public override void OnDragEnd()
	{
	}

	private void RepositionIndicator(Vector2 newValue)
	{
		if (mSliderMark != null) {
			_repositioned = true;
			float x, y;

			float w = mSliderMark.rect.width;
			float h = mSliderMark.rect.height;

			// This is the inverse of MoveCursor's mapping. A value of 50 in 0..100 over x=10 and
			// width=200 gives 50 * 200 / 100 + 10 = 110 before centering.
			x = ((newValue.x - minValue.x) * mPickRect.width / (maxValue.x - minValue.x)) + mPickRect.x;
			y = ((newValue.y - minValue.y) * mPickRect.height / (maxValue.y - minValue.y)) + mPickRect.y;

			// Center the slider on indicator mark
			x -= mSliderMark.rect.width / 2;
			y -= mSliderMark.rect.height / 2;

			// Rounding suppresses jitter while dragging around
			mSliderMark.rect = new Rect(Mathf.Round(x), Mathf.Round(y), Mathf.Round(w), Mathf.Round(h));
		}
	}
}
