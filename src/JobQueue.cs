using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs jobs one after another, each starting when the one before it has completed, and raises
/// OnJobQueueFinished after the last.
/// </summary>
public class JobQueue
{
	public event QueuedJobBase.JobEvent OnJobQueueFinished;

	private List<QueuedJobBase> mPendingJobs = new List<QueuedJobBase>();
	private QueuedJobBase mCurrentJob = null;
	private bool mRunning = false;

	public void AddJob(QueuedJobBase job)
	{
		job.mQueue = this;
		mPendingJobs.Add(job);
	}

	public void Start()
	{
		mRunning = true;
		StartNextJob();
	}

	public bool IsRunning()
	{
		return mRunning;
	}

	/// <summary>
	/// Drops every job and stops, without raising OnJobQueueFinished.
	/// </summary>
	public void Clear()
	{
		foreach (QueuedJobBase job in mPendingJobs)
		{
			job.mQueue = null;
		}
		if (mCurrentJob != null)
		{
			mCurrentJob.mQueue = null;
		}
		mPendingJobs.Clear();
		mCurrentJob = null;
		mRunning = false;
	}

	internal void OnJobCompleted(QueuedJobBase job)
	{
		if (mRunning && job == mCurrentJob)
		{
			StartNextJob();
		}
	}

	private void StartNextJob()
	{
		if (mPendingJobs.Count == 0)
		{
			mCurrentJob = null;
			mRunning = false;
			if (OnJobQueueFinished != null)
			{
				OnJobQueueFinished();
			}
			return;
		}
		mCurrentJob = mPendingJobs[0];
		mPendingJobs.RemoveAt(0);
		mCurrentJob.StartJob();
	}
}
