using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sizes of the button grid that the screens are laid out on, and the rect arithmetic to walk it.
/// Rects for a container are local to it: only its width and height are used.
/// </summary>
public class LayoutMargins
{
	public float ButtonHeight;
	public float ButtonWidth;
	public float HorizontalMargin;
	public float VerticalMargin;
	public float HorizontalSpacing;
	public float VerticalSpacing;

	// Screen height over design height, as set by ScaleForHeight; 1 until then.
	public float scalingRatio = 1.0f;

	public Texture2D dividerImage;

	public Dictionary<string, Color> TemplateColors;

	/// <summary>
	/// Scales every size from the design height to the screen height, e.g. 112 designed for 640
	/// becomes 168 on a 960 pixel high screen.
	/// </summary>
	public void ScaleForHeight(float designHeight, float screenHeight)
	{
		scalingRatio = screenHeight / designHeight;
		ButtonHeight *= scalingRatio;
		ButtonWidth *= scalingRatio;
		HorizontalMargin *= scalingRatio;
		VerticalMargin *= scalingRatio;
		HorizontalSpacing *= scalingRatio;
		VerticalSpacing *= scalingRatio;
	}

	public LayoutMargins Copy()
	{
		return (LayoutMargins)MemberwiseClone();
	}

	public Color GetTemplateColor(string colorName, Color defaultColor)
	{
		Color result;
		if (TemplateColors != null && colorName != null && TemplateColors.TryGetValue(colorName, out result))
		{
			return result;
		}
		return defaultColor;
	}

	/// <summary>
	/// One row of text: a third of a button.
	/// </summary>
	public float LabelHeight()
	{
		return ButtonHeight / 3.0f;
	}

	public Rect TopLeftButtonRect()
	{
		return new Rect(HorizontalMargin, VerticalMargin, ButtonWidth, ButtonHeight);
	}

	public Rect TopRightButtonRect(Rect container)
	{
		return new Rect(container.width - HorizontalMargin - ButtonWidth, VerticalMargin, ButtonWidth, ButtonHeight);
	}

	public Rect BottomLeftButtonRect(Rect container)
	{
		return new Rect(HorizontalMargin, container.height - VerticalMargin - ButtonHeight, ButtonWidth, ButtonHeight);
	}

	public Rect BottomRightButtonRect(Rect container)
	{
		return BottomRightRect(container, ButtonWidth, ButtonHeight);
	}

	public Rect BottomRightRect(Rect container, float width, float height)
	{
		return new Rect(container.width - HorizontalMargin - width, container.height - VerticalMargin - height, width, height);
	}

	public Rect CenterRect(Rect container, float width, float height)
	{
		return new Rect((container.width - width) / 2.0f, (container.height - height) / 2.0f, width, height);
	}

	public Rect NextVertical(Rect r)
	{
		r.y += r.height + VerticalSpacing;
		return r;
	}

	public Rect PreviousVertical(Rect r)
	{
		r.y -= r.height + VerticalSpacing;
		return r;
	}

	public Rect NextHorizontal(Rect r)
	{
		r.x += r.width + HorizontalSpacing;
		return r;
	}

	public Rect PreviousHorizontal(Rect r)
	{
		r.x -= r.width + HorizontalSpacing;
		return r;
	}

	/// <summary>
	/// The same row, two button columns wide.
	/// </summary>
	public Rect GetWideButtonRect(Rect r)
	{
		r.width = ButtonWidth * 2 + HorizontalSpacing;
		return r;
	}

	/// <summary>
	/// Scales a size given in design pixels to the screen; the position is kept.
	/// </summary>
	public Rect ScaleRectangle(Rect r)
	{
		r.width *= scalingRatio;
		r.height *= scalingRatio;
		return r;
	}

	/// <summary>
	/// Puts a divider line under the row r in parent, across the parent's width inside the margins
	/// (at least the row's width), and returns the row below it, the same size as r.
	/// </summary>
	public Rect AddDivider(UWidget parent, Rect r)
	{
		UImageWidget divider = new UImageWidget(parent, dividerImage);
		float lineHeight = Mathf.Max(1.0f, 2.0f * scalingRatio);
		float width = Mathf.Max(r.width, parent.rect.width - 2 * r.x);
		divider.rect = new Rect(r.x, r.yMax + VerticalSpacing, width, lineHeight);

		r.y = divider.rect.yMax + VerticalSpacing;
		return r;
	}
}
