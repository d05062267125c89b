/*
 * Plays the StoryBlock components found under its GameObject one after another, through a state
 * machine advanced in Update. Prepare collects the blocks and initialises their events. Update
 * waits until every block reports ready, then takes blocks from a queue and starts each one after
 * the previous finishes. Calling Play from Stopped or Finished prepares the story and moves it to
 * Starting, so playback begins by itself once everything is ready. From Ready, Play starts
 * playback at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Ixterex/Story/Story")]
public class Story : MonoBehaviour
{
    /// <summary>
    /// When true, Update calls Play every frame while the story is Stopped.
    /// </summary>
    public bool PlayAutomatically = false;
    /// <summary>
    /// mBlocks is the full list used for length and readiness. mToPlay is the queue that
    /// StartNextBlock consumes, so the two are kept as separate lists.
    /// </summary>
    private List<StoryBlock> mBlocks = new List<StoryBlock>();
    private List<StoryBlock> mToPlay = new List<StoryBlock>();
    private StoryBlock mCurrent;

    public enum State
    {
			  Stopped,
				Preparing,
				Starting,
				Ready,
        Running,
        Finished,
    }

    public State CurrentState { get; private set; }

    private float mStartTime;
    
    // Public screening events of play back.
    public delegate void StoryStarted();
		public StoryStarted OnStoryStarted;
		
		public delegate void StoryFinished();
		public StoryFinished OnStoryFinished;
		
    public delegate void StoryStopped();
    public StoryStopped OnStoryStopped;
    
    public delegate void StoryReady();
    public StoryReady OnStoryReady;
    
    
    public List<StoryBlock> GetBlocks()
    {
        return mBlocks;
    }

    /// <summary>
    /// Sum of the block lengths. This is 0 before Prepare has filled mBlocks.
    /// </summary>
    public float Length
    {
        get
        {
            float result = 0.0f;
            foreach (StoryBlock block in mBlocks)
            {
                result += block.Length;
            }
            return result;
        }
    }
    
    /// <summary>
    /// Also true when there are no blocks.
    /// </summary>
    private bool IsStoryReady
    {
        get
        {
            foreach (StoryBlock block in mBlocks)
            {
                if (!block.IsReady)
                {
                    return false;
                }
            }
            return true;
        }
    }
    
    private bool IsStoryCancelled
    {
      get
      {
        foreach (StoryBlock block in mBlocks)
        {
           if (block.IsCancelled)
           {
              return true;
           }
        }
        return false;
      }
    }

    public void Play()
    {
				UnityGate.DebugLog("Starting executing the story.");
        // From Preparing, Play only moves to Starting, and Update begins playback once the blocks
        // are ready. In Starting or Running, Play does nothing beyond logging.
        if (CurrentState == State.Stopped || CurrentState == State.Finished)
        {
            UnityGate.DebugLog("Preparing story.");
            Prepare();
            CurrentState = State.Starting;
        }
       	else if (CurrentState == State.Ready)
       	{
       		  UnityGate.DebugLog("Playing story.");
       			StartPlaying();
       	}
       	else if (CurrentState == State.Preparing)
       	{
       			CurrentState = State.Starting;
       	}
        else 
        {
           UnityGate.DebugLog("Story in WTF state.");
		    }
    }

    public void Stop()
    {
        // Stops only the events still running in the current block. Blocks not yet started stay in
        // mToPlay until the next Prepare rebuilds it.
        if (mCurrent != null) mCurrent.StopFSM();
        UnityGate.DebugLog("Story was stopped.");
        mCurrent = null;
        CurrentState = State.Stopped;
        if (OnStoryStopped != null) OnStoryStopped();
    }

    public void Prepare()
    {
        // Has no effect unless the story is Finished or Stopped.
        if (CurrentState == State.Finished || CurrentState == State.Stopped)
        {
            CurrentState = State.Preparing;
            // GetComponentsInChildren only returns active components by default, so blocks on
            // inactive objects are not played.
            mBlocks = new List<StoryBlock>(gameObject.GetComponentsInChildren<StoryBlock>());
            mToPlay = new List<StoryBlock>(gameObject.GetComponentsInChildren<StoryBlock>());
            
			      foreach (StoryBlock block in mBlocks)
            { 
                foreach (StoryEvent storyEvent in block.gameObject.GetComponents<StoryEvent>())
                {
                    // Resets each event to Unactivated, which is what the default IsReady checks.
                    storyEvent.InitFSM();
                }
            }
        }
    }
    
    void StartPlaying() 
    {
        if (OnStoryStarted != null) OnStoryStarted();
        // Kept only to log the total playing time.
        mStartTime = Time.time;
        StartNextBlock();
        CurrentState = State.Running;
    }

    void Update() 
    {
      switch (CurrentState)  {
        case State.Stopped:
        		if (PlayAutomatically == true)
        		{
        			  Play();
        		}
        		break;

        case State.Preparing:
            if (IsStoryReady) {
                if (OnStoryReady != null) OnStoryReady();
                CurrentState = State.Ready;
            }
            break;


        // If a block reports a cancelled event before all blocks are ready, the story returns to
        // Stopped without raising OnStoryStopped.
        case State.Starting:
            if (IsStoryReady) {
                StartPlaying();
      			} else if (IsStoryCancelled) {
      			    CurrentState = State.Stopped;
      			} 
            break;

        case State.Ready:
            break;

        case State.Running:
            if (mCurrent != null) {
                // Moves to the next block when the current one is finished. When the queue is
                // empty, the story finishes.
                if (mCurrent.IsFinished && !StartNextBlock()) {
                    if (OnStoryFinished != null) OnStoryFinished();
                    UnityGate.DebugLog(String.Format("Story finished in {0} seconds", (Time.time - mStartTime)));
                    CurrentState = State.Finished;
                }
            } else {
                // Reached when there were no blocks at all. The story finishes without raising
                // OnStoryFinished.
                CurrentState = State.Finished;
            }
            break;
        
          case State.Finished:
              break;
      }
    }

    /// <summary>
    /// Takes the first queued block. On an empty queue, FirstOrDefault gives null, Remove(null)
    /// does nothing, and false is returned.
    /// </summary>
    private bool StartNextBlock()
    {
        mCurrent = mToPlay.FirstOrDefault();
        mToPlay.Remove(mCurrent);
        if (mCurrent != null) mCurrent.StartFSM();
        return mCurrent != null;
    }
}
