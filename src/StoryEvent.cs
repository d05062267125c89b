/*
 * Abstract base for one event in a StoryBlock. It drives the subclass hooks Init, Intro, Tick,
 * Outro and IsDone through a state machine advanced in Update: Unactivated, optionally Delayed,
 * then Running and Finished, or Cancelled. Non-blocking or disabled events start the next event in
 * the block as soon as they start. Blocking events start the next one only when they exit on their
 * own. It also records which fields the user may edit, as hashes of their names, and offers
 * copying with the instance id kept, for editor reordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(StoryBlock))]
public abstract class StoryEvent : MonoBehaviour, FSM
{
    public GameObject Actor;

    /// <summary>
    /// The length written from idle to idle.
    /// </summary>
    public abstract float Length { get; }

    public float StartTime { get; protected set; }
    /// <summary>
    /// Measured from StartFSM, so it includes any Delay.
    /// </summary>
    public float Elapsed { get { return Time.time - StartTime; } }

    public bool IsNotStarted { get { return mState == States.Unactivated; } }
    /// <summary>
    /// Delayed counts as running, so the owning block waits for events that have not begun their
    /// Intro yet.
    /// </summary>
    public bool IsRunning { get { return mState == States.Running || mState == States.Delayed; } }
    public bool IsFinished { get { return mState == States.Finished; } }

    /// <summary>
    /// A blocking event holds back the next event until it exits. A non-blocking one lets the next
    /// event start at the same time as itself.
    /// </summary>
    public bool Blocking = true;

    /// <summary>
    /// Use to force the length of the event if not set by the StoryEvent.
    /// </summary>
    public float ForcedLength;

    /// <summary>
    /// Holds string hash codes of field names rather than the names themselves.
    /// </summary>
    public List<int> EditableFields = new List<int>();
    
    /// <summary>
    /// Seconds, compared against Elapsed in UpdateFSM.
    /// </summary>
    public float Delay;
    public bool Enabled = true;   

    /// <summary>
    /// The subclass builds the item, and the shared settings are then copied onto it.
    /// </summary>
    public StoryBlockItem GetBlockItem()
    {
      StoryBlockItem result = GetInternalBlockItem();
      
      result.Actor = this.Actor;
      result.ForcedLength = this.ForcedLength;
      result.Blocking = this.Blocking;
      result.Delay = this.Delay;
      result.Enabled = this.Enabled;
      result.Length = this.Length;
      return result;
    }

    public abstract StoryBlockItem GetInternalBlockItem();
    public abstract void Init();
    public abstract void Intro();
    public abstract void Tick();
    public abstract void Outro();
    public abstract bool IsDone();

    States mState;

    public void InitFSM()
    {
        // Resetting to Unactivated is what makes the default IsReady true again.
        mState = States.Unactivated;
        Init();
    }

    public void StartFSM()
    {
        // Calls after the event has left Unactivated are ignored.
        if (mState == States.Unactivated)
        {
            if (Enabled) 
            {
                UnityGate.DebugLog("Starting event " + this.GetType().Name);
                StartTime = Time.time;
                // A zero delay runs Intro at once. Otherwise Intro waits until Elapsed is strictly
                // greater than Delay.
                if (Delay == 0.0f)
                {
                    mState = States.Running;
                    Intro();
                } else {
                    mState = States.Delayed;
                }
            }
            else
            {
                  UnityGate.DebugLog("Skipping disabled event " + this);
                  mState = States.Finished;
            }

            // Non-blocking and disabled events hand over to the next event right away.
            if (!Blocking || !Enabled) StartNext();
        }
    }

    public void StopFSM()
    {
        // A running or delayed event gets Outro without starting the next event. Any other state
        // is simply marked Finished.
        if (IsRunning)
        {
            ExitFSM(false);
        } else {
           mState = States.Finished;
        }
    }

    private void UpdateFSM()
    {
        if (IsRunning)
        {
            if (mState == States.Delayed && Elapsed > Delay)
            {
                mState = States.Running;
                Intro();
            }
            else if (mState == States.Running)
            {
                // Both conditions must hold. With ForcedLength 3 and IsDone true after 1 second,
                // Tick keeps being called until more than 3 seconds have elapsed.
                if (IsDone() && IsExpired())
                {
                    ExitFSM(true);
                }
                else
                {
                    Tick();
                }
            }
        }
    }

    private void ExitFSM(bool startNextEvent)
    {
        UnityGate.DebugLog("Exit event " + this.GetType().Name);
        Outro();
        // The next event is started before this one is marked Finished. Non-blocking events skip
        // this because they started the next one at StartFSM.
        if (Blocking && startNextEvent) StartNext();
        mState = States.Finished;
    }

    protected bool IsExpired()
    {
        // A ForcedLength of 0 sets no minimum running time.
        return (ForcedLength == 0.0f || Elapsed > ForcedLength);
    }
    
    public virtual bool IsReady
    {
      get { return mState == States.Unactivated; }
    }

    public void AddEditableField(String fieldname)
    {
      if (!String.IsNullOrEmpty(fieldname))
      {
        // Only the hash is stored and compared, so field names are never kept.
        int fieldHash = fieldname.GetHashCode();
        int index = EditableFields.IndexOf(fieldHash);
        if (index == -1)
        {
          EditableFields.Add(fieldHash);
        }
      }
    }
    
    public void RemoveEditableField(string fieldname)
    {
      if (!String.IsNullOrEmpty(fieldname))
      {
        int fieldHash = fieldname.GetHashCode();
        int index = EditableFields.IndexOf(fieldHash);
        if (index != -1)
        {
          EditableFields.RemoveAt(index);
        }     
      }
    }
    
    public bool IsFieldUserEditable(string fieldname)
    {
    		return !String.IsNullOrEmpty(fieldname) && EditableFields.Contains(fieldname.GetHashCode());
    }
    
    /// <summary>
    /// Copies the public fields of a StoryEvent, maintaining its ID.
    /// </summary>
    public void CopyFrom(StoryEvent source)
    {
        // Copies every public field through reflection, including Actor, Delay and Enabled. The
        // private mId is then copied separately.
        foreach (var field in this.GetType().GetFields())
        {
            field.SetValue(this, field.GetValue(source));
        }

        mId = source.mId;
    }
    
    /// <summary>
    /// Does a shallow copy of a StoryEvent, maintaining it's ID.
    /// </summary>
    public StoryEvent ShallowCopy()
    {
       // The clone keeps the same mId as the source.
       StoryEvent result = this.MemberwiseClone() as StoryEvent;
       
       result.mId = mId;
       
       return result;
    }

    private StoryBlock mOwner;

    /// <summary>
    /// Starts the event that follows this one in the owner's Events list. The last event starts
    /// nothing, which lets the block end.
    /// </summary>
    private void StartNext()
    {
        if (mOwner == null)
        {
            mOwner = this.gameObject.GetComponent<StoryBlock>();
        }

        int index = mOwner.Events.IndexOf(this);
        if (index != mOwner.Events.Count - 1)
        {
            var next = mOwner.Events[index + 1];
            next.StartFSM();
        }
    }

    /// <summary>
    /// Resets the state and looks up the owning block. An error is logged if there is none.
    /// </summary>
    protected virtual void OnEnable()
    {
        mState = States.Unactivated;
        mOwner = this.gameObject.GetComponent<StoryBlock>();
        
        if (mOwner == null)
        {
            UnityGate.ErrorLog(String.Format("Owner of event '{0}' is null please add a StoryBlock component to the object containing this story event.", this.ToString()));
        }
    }
    
    protected virtual void Update()
    {
        UpdateFSM();
    }
    
    public override bool Equals(object o)
    {
      // Equal only for the same runtime type and the same hash code.
      return this.GetType() == o.GetType() && this.GetHashCode() == o.GetHashCode();
    }
    
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
    
    /// <summary>
    /// For subclasses. A cancelled event is no longer running, so Update stops driving it, and
    /// Story returns to Stopped if it is still Starting.
    /// </summary>
    protected void Cancel()
    {
      mState = States.Cancelled;
    }
    
    public bool IsCancelled() 
    {
      return mState == States.Cancelled;
    }
    
    private static int msCount = 0;
    
    /// <summary>
    /// Each instance takes the next value of the shared counter. CopyFrom and ShallowCopy then
    /// carry the source's id over.
    /// </summary>
    private int mId = msCount++;
}
