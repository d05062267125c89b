using UnityEngine;

/// <summary>
/// Calls a method after a delay in seconds of game time, e.g. new DelayedCall(0.5f, Hide).
/// </summary>
public class DelayedCall : BaseDelayedCall
{
	public delegate void DelayedDelegate();

	private DelayedDelegate mCallback;

	public DelayedCall(float delay, DelayedDelegate callback) : base(delay)
	{
		mCallback = callback;
	}

	protected override void Fire()
	{
		if (mCallback != null)
		{
			mCallback();
		}
	}
}
