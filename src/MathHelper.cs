using UnityEngine;

public static class MathHelper
{
	/// <summary>
	/// A random number from the normal distribution (Box-Muller on Random.value); it can fall
	/// below zero whatever the mean.
	/// </summary>
	public static float NormalDistribution(float mean, float standardDeviation)
	{
		// Random.value can be 0, whose logarithm is infinite.
		float u1 = Mathf.Max(Random.value, 1e-6f);
		float u2 = Random.value;
		float standardNormal = Mathf.Sqrt(-2.0f * Mathf.Log(u1)) * Mathf.Sin(2.0f * Mathf.PI * u2);
		return mean + standardDeviation * standardNormal;
	}

	/// <summary>
	/// All four components with five decimals, e.g. "(0.00000, 0.70711, 0.00000, 0.70711)".
	/// </summary>
	public static string QuaternionString(Quaternion q)
	{
		return string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"({0:F5}, {1:F5}, {2:F5}, {3:F5})", q.x, q.y, q.z, q.w);
	}
}
