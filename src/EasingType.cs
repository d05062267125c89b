using UnityEngine;

/// <summary>
/// Shape of an interpolation curve; see Interpolator.EaseInOut.
/// </summary>
public enum EasingType
{
	Linear,
	Cubic
}
