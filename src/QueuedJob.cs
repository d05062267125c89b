using UnityEngine;

/// <summary>
/// A job step that calls a method to start; that method (or something it sets off) calls
/// JobCompleted() when the step is done.
/// </summary>
public class QueuedJob : QueuedJobBase
{
	public delegate void QueuedJobDelegate();

	private QueuedJobDelegate mStart;

	public QueuedJob(QueuedJobDelegate start)
	{
		mStart = start;
	}

	internal override void StartJob()
	{
		if (mStart != null)
		{
			mStart();
		}
	}
}
