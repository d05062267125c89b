using UnityEngine;

/// <summary>
/// Screen size in pixels, as the GUI and the gestures see it.
/// </summary>
public static class ScreenHelper
{
	public static float Width()
	{
		return Screen.width;
	}

	public static float Height()
	{
		return Screen.height;
	}

	/// <summary>
	/// Width over height; above 1 in landscape.
	/// </summary>
	public static float AspectRatio()
	{
		return Width() / Height();
	}

	/// <summary>
	/// High-density screens (640 pixels high or more) show the art at full size, others at half.
	/// </summary>
	public static bool IsRetina()
	{
		return Height() >= 640;
	}

	/// <summary>
	/// The width that keeps the screen's aspect ratio for the given height.
	/// </summary>
	public static int GetWidthForHeight(int height)
	{
		return Mathf.RoundToInt(height * AspectRatio());
	}
}
