/*
 * Edits a color held as HSV through a two-axis picker for hue and saturation and a slider for
 * value. Both controls write into colorHSV, which raises OnValueChanged only when the color really
 * changes; ApplyValues is itself subscribed to that event, pushing the new color back into the
 * controls and their tints. Resizing the widget re-lays out the controls through GeometryChanged.
 */
using System;
using UnityEngine;

public class UColorPicker : UWidget
{
	public delegate void ValueChanged (Color c);

	public ValueChanged OnValueChanged;

	private HSVColor _color;

	private UImageWidget hsColor;
	private UPicker hsPicker;
	private UImageWidget vColor;
	private USlider vPicker;

	public UColorPicker (UWidget parent) : this(parent, Color.white)
	{}

	public UColorPicker (UWidget parent, Color col) : base (parent)
	{
		_color = HSVColor.FromColor (col);
		OnRectChanged += GeometryChanged;

		hsColor = new UImageWidget (this, ResourceLocator.FindResource<Texture2D> ("UI/WhitePixel"));
		hsPicker = new UPicker (this,
			ResourceLocator.FindResource<Texture2D> ("UI/tg.colorPicker.hs.03"));
		hsPicker.Marker ().Background = "UI/HollowPickerCursor";
		hsPicker.minValue = new Vector2 (0.0f, 0.0f);
		hsPicker.maxValue = new Vector2 (1.0f, 1.0f);

		vColor = new UImageWidget (this, ResourceLocator.FindResource<Texture2D> ("UI/WhitePixel"));
		vPicker = new USlider (this,
			ResourceLocator.FindResource<Texture2D> ("UI/tg.colorPicker.v.02"));
		vPicker.Marker ().Background = "UI/HollowPickerCursor";
		vPicker.SetRange (0.0f, 1.0f);

		// The controls are set to the initial color before their change handlers are attached.
		ApplyValues (color);

		hsPicker.OnValueChanged += OnHsPickerValueChanged;
		vPicker.OnValueChanged += OnVPickerValueChanged;

		OnValueChanged += ApplyValues;
	}

	public HSVColor colorHSV {
		get { return _color; }
		set {
			if (!_color.Equals (value)) {
				_color = value;
				if (OnValueChanged != null)
					OnValueChanged (_color.ToColor ());
			}
		}
	}

	public Color color {
		get { return _color.ToColor (); }
		set {
			colorHSV = HSVColor.FromColor (value);
		}
	}

	protected void GeometryChanged (Rect r)
	{
		// The value bar sits at the bottom, one label tall; the hue-saturation area takes the rect
		// Layout.PreviousVertical gives for it, stretched up to the top margin. Picker background
		// and pick rects are given in local coordinates from (0,0).
		var barRect = Layout.BottomRightRect (r, r.width - 2 * Layout.HorizontalSpacing, Layout.LabelHeight ());
		vColor.rect = barRect;
		vPicker.rect = barRect;

		barRect = Layout.PreviousVertical (barRect);
		var top = Layout.VerticalMargin;
		barRect.height = barRect.yMax - top;
		barRect.y = top;
		hsColor.rect = barRect;
		hsPicker.rect = barRect;
		hsPicker.SetBackgroundRect (new Rect (0, 0, barRect.width, barRect.height));
		hsPicker.SetPickRect (new Rect (0, 0, barRect.width, barRect.height));
	}

	private void OnHsPickerValueChanged (Vector2 pickerValue)
	{
		colorHSV = new HSVColor (pickerValue.x, 1.0f - pickerValue.y, _color.v);
	}

	private void OnVPickerValueChanged (float v)
	{
		colorHSV = new HSVColor (_color.h, _color.s, 1.0f - v);
	}

	private void ApplyValues (Color c)
	{
		var colorHsv = _color;

		// Both axes are inverted against saturation and value: e.g. v = 0.25 puts the slider at
		// 0.75 and the hue-saturation background alpha at 0.25.
		hsPicker.Value = new Vector2 (colorHsv.h, 1.0f - colorHsv.s);
		vPicker.Value = 1.0f - colorHsv.v;
		var hsBg = hsPicker.Background ();
		var bg_col = hsBg.color;
		bg_col.a = colorHsv.v;
		hsBg.color = bg_col;
		vColor.color = new HSVColor (colorHsv.h, colorHsv.s, 1.0f).ToColor ();
		hsColor.color = new HSVColor (1.0f, 0.0f, 0.0f).ToColor ();
	}
}
