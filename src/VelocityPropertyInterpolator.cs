using UnityEngine;

/// <summary>
/// Moves a float property from its current value at Velocity units per second, slowing down
/// evenly to a stop after Duration; the whole move is Velocity * Duration / 2.
/// </summary>
public class VelocityPropertyInterpolator : PropertyInterpolator
{
	public float Velocity;

	public VelocityPropertyInterpolator(float duration) : base(duration)
	{
	}

	protected override void Update(float currentTime)
	{
		if (startValue == null)
		{
			startValue = GetValue();
		}
		float elapsed = Mathf.Clamp(currentTime - startTime, 0, Mathf.Max(Duration, 0));
		float distance = Duration > 0 ? Velocity * (elapsed - elapsed * elapsed / (2.0f * Duration)) : 0;
		SetValue(System.Convert.ToSingle(startValue) + distance);
		if (currentTime - startTime >= Duration)
		{
			Cancel();
		}
	}
}
