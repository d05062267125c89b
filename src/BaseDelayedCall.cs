using UnityEngine;

/// <summary>
/// A call made once after a delay of game time, or every delay seconds when oneShot is false.
/// It is scheduled on construction and never fires inside the constructor.
/// </summary>
public abstract class BaseDelayedCall : TimeUpdated
{
	private float mDelay;
	private float mFireTime;

	public bool oneShot = true;

	protected BaseDelayedCall(float delay)
	{
		mDelay = delay;
		mFireTime = Time.time + delay;
		Register(this);
	}

	/// <summary>
	/// True while the call is still to come.
	/// </summary>
	public bool Registered
	{
		get { return IsRegistered(this); }
	}

	/// <summary>
	/// Drops the call; safe to repeat and to call from inside the callback.
	/// </summary>
	public void Cancel()
	{
		Unregister(this);
	}

	protected override void Update(float currentTime)
	{
		if (currentTime < mFireTime)
		{
			return;
		}
		if (oneShot)
		{
			Unregister(this);
		}
		else
		{
			// At most one call per pass, even with a delay of zero or less.
			mFireTime = Mathf.Max(mFireTime + mDelay, currentTime);
		}
		Fire();
	}

	protected abstract void Fire();
}
