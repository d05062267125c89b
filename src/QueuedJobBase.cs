using UnityEngine;

/// <summary>
/// One step of a JobQueue. The queue starts it; the step calls JobCompleted() when it is done,
/// possibly from inside its own start, and the queue moves on to the next step.
/// </summary>
public abstract class QueuedJobBase
{
	public delegate void JobEvent();

	// The queue running this job; null before it is queued and once it has completed or the
	// queue was cleared, so a late JobCompleted does nothing.
	internal JobQueue mQueue;

	internal abstract void StartJob();

	public void JobCompleted()
	{
		JobQueue queue = mQueue;
		mQueue = null;
		if (queue != null)
		{
			queue.OnJobCompleted(this);
		}
	}
}
