/*
 * A one-axis slider built on UPicker that uses only x or only y, chosen by SliderOrientation, and
 * converts floats to and from Vector2 with the TranslateValue overloads. Its pick rect is a thin
 * strip through the middle, recomputed whenever the rect or the orientation changes. Changes to
 * the base Vector2 value are relayed as floats through its own OnValueChanged.
 */
using UnityEngine;

public class USlider : UPicker
{
	public delegate void ValueChanged(float value);
	/// <summary>
	/// The new field hides the base delegate; base.OnValueChanged still carries RepositionIndicator
	/// and InternalOnValueChange.
	/// </summary>
	public new ValueChanged OnValueChanged;

	private Orientation _sliderOrientation;
	
	public USlider(UWidget parent, Texture2D texture = null) : base(parent, texture)
	{
		SliderOrientation = Orientation.Horizontal;
		MinimumValue = 0f;
		MaximumValue = 100f;
		
		// The base. prefix is required here, because without it the handler would target the float
		// delegate declared above.
		base.OnValueChanged += InternalOnValueChange;
		OnRectChanged += InternalOnRectChanged;
	}
	
	float TranslateValue(Vector2 value)
	{
		if (SliderOrientation == Orientation.Horizontal) {
			return value.x;
		} else {
			return value.y;
		}
	}
	
	Vector2 TranslateValue(float v)
	{
		if (SliderOrientation == Orientation.Horizontal) {
			return new Vector2(v, 0f);
		} else {
			return new Vector2(0f, v);
		}
	}
	
	public float MinimumValue {
		get {
			return TranslateValue(minValue);
		}
		set {
			minValue = TranslateValue(value);
		}
	}
	
	public float MaximumValue {
		get {
			return TranslateValue(maxValue);
		}
		set {
			Vector2 v = new Vector2(value, value);
			
			//
			// Must ensure this is not zero, or rounding effects won't work...
			//
			if (SliderOrientation == Orientation.Horizontal) {
				v.y = .01f;
			} else {
				v.x = .01f;
			}
			maxValue = v;
		}
	}
	
	public new float Value {
		get {
			return TranslateValue(base.Value);
		}
		set {
			base.Value = TranslateValue(value);
		}
	}
	
	public Orientation SliderOrientation {
		get {
			return _sliderOrientation;
		}
		set {
			if (_sliderOrientation != value) {
				// These values are read under the old orientation before the switch, because every
				// getter reads the axis picked by the orientation; they are then written back onto
				// the new axis.
				float min = MinimumValue;
				float max = MaximumValue;
				float val = Value;
				
				_sliderOrientation = value;
				RefreshPickRect();
				
				MinimumValue = min;
				MaximumValue = max;
				Value = val;
			}
		}
	}
	
	private void InternalOnRectChanged(Rect r) {
		SetBackgroundRect(new Rect(0, 0, r.width, r.height));
		RefreshPickRect();
	}
	private void RefreshPickRect() {
		if (_sliderOrientation == Orientation.Horizontal) {
			// Example: with a height of 40 the strip sits at y 18 and is 0.1 tall.
			SetPickRect(new Rect(0, rect.height * .45f, rect.width, 0.1f));	// Slider will be 10% thick at y-center
		}
		else {
			SetPickRect(new Rect(rect.width * .45f, 0, 0.1f, rect.height));	// Slider will be 10% thick at x-center
		}
	}

	private void InternalOnValueChange(Vector2 v)
	{
		if (OnValueChanged != null) {
			OnValueChanged(TranslateValue(v));
		}
	}

	public void SetRange(float minValue, float maxValue) {
		MinimumValue = minValue;
		MaximumValue = maxValue;
	}
}
