using UnityEngine;

/// <summary>
/// Calls a method with one argument after a delay in seconds of game time.
/// </summary>
public class TypedDelayedCall<T> : BaseDelayedCall
{
	private System.Action<T> mCallback;
	private T mArgument;

	public TypedDelayedCall(float delay, System.Action<T> callback, T argument) : base(delay)
	{
		mCallback = callback;
		mArgument = argument;
	}

	protected override void Fire()
	{
		if (mCallback != null)
		{
			mCallback(mArgument);
		}
	}
}
