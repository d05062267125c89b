using UnityEngine;

/// <summary>
/// Something that runs for Duration seconds of game time from Start(); subclasses do the work in
/// Update(currentTime) and unregister when done.
/// </summary>
public abstract class TimedInterpolator : TimeUpdated
{
	protected float startTime;

	public float Duration;

	public TimedInterpolator(float duration)
	{
		Duration = duration;
	}

	public void Start()
	{
		startTime = Time.time;
		Register(this);
	}

	public void Cancel()
	{
		Unregister(this);
	}

	public bool IsRunning()
	{
		return IsRegistered(this);
	}

	/// <summary>
	/// Linear progress 0..1 since Start(); 1 at once for a duration of zero or less.
	/// </summary>
	protected float GetInterpolationFactor(float currentTime)
	{
		if (Duration <= 0)
		{
			return 1.0f;
		}
		return Mathf.Clamp01((currentTime - startTime) / Duration);
	}
}
