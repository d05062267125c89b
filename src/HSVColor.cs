using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A colour as hue, saturation and value, each 0..1. A struct, so Equals compares the values.
/// </summary>
public struct HSVColor
{
	public float h;
	public float s;
	public float v;

	public HSVColor(float h, float s, float v)
	{
		this.h = h;
		this.s = s;
		this.v = v;
	}

	public static HSVColor FromColor(Color color)
	{
		float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
		float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
		float delta = max - min;

		float hue = 0.0f;
		if (delta > 0.0f)
		{
			if (max == color.r)
			{
				hue = (color.g - color.b) / delta;
			}
			else if (max == color.g)
			{
				hue = 2.0f + (color.b - color.r) / delta;
			}
			else
			{
				hue = 4.0f + (color.r - color.g) / delta;
			}
			hue /= 6.0f;
			if (hue < 0.0f)
			{
				hue += 1.0f;
			}
		}
		float saturation = max > 0.0f ? delta / max : 0.0f;
		return new HSVColor(hue, saturation, max);
	}

	/// <summary>
	/// The opaque RGB colour; a hue of 1 is the same as 0 (red).
	/// </summary>
	public Color ToColor()
	{
		if (s <= 0.0f)
		{
			return new Color(v, v, v);
		}
		float sector = (h - Mathf.Floor(h)) * 6.0f;
		int i = (int)Mathf.Floor(sector);
		float f = sector - i;
		float p = v * (1.0f - s);
		float q = v * (1.0f - s * f);
		float t = v * (1.0f - s * (1.0f - f));
		switch (i)
		{
		case 0: return new Color(v, t, p);
		case 1: return new Color(q, v, p);
		case 2: return new Color(p, v, t);
		case 3: return new Color(p, q, v);
		case 4: return new Color(t, p, v);
		default: return new Color(v, p, q);
		}
	}

	/// <summary>
	/// The colour of the list with the highest saturation (the first of equals); white for an
	/// empty list.
	/// </summary>
	public static Color FindMostSaturated(List<Color> colors)
	{
		Color best = Color.white;
		float bestSaturation = -1.0f;
		foreach (Color c in colors)
		{
			float saturation = FromColor(c).s;
			if (saturation > bestSaturation)
			{
				best = c;
				bestSaturation = saturation;
			}
		}
		return best;
	}
}
