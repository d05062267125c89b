using UnityEngine;

/// <summary>
/// Easing curves mapping linear progress 0..1 to eased progress 0..1.
/// </summary>
public static class Interpolator
{
	/// <summary>
	/// Slow at both ends for Cubic: 0.25 gives 0.0625, 0.5 gives 0.5, 0.75 gives 0.9375.
	/// </summary>
	public static float EaseInOut(float linearStep, EasingType type)
	{
		switch (type)
		{
		case EasingType.Cubic:
			float t = linearStep * 2.0f;
			if (t < 1.0f)
			{
				return 0.5f * t * t * t;
			}
			t -= 2.0f;
			return 0.5f * (t * t * t + 2.0f);
		default:
			return linearStep;
		}
	}
}
