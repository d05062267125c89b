/*
 * Runs the StoryEvent components on one GameObject as a single step of a Story. StartFSM starts
 * only the first event, and later events start each other through StoryEvent's StartNext chaining.
 * Update ends the block once no event is running or delayed. It also estimates the block's length,
 * treating non-blocking events as running alongside the next blocking one. In the editor it
 * reorders events by destroying all the event components and adding copies back in the new order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ixterex/Story/StoryBlock")]
public class StoryBlock : MonoBehaviour, FSM
{
    private States mState;
   
    /// <summary>
    /// mState is reset to Unactivated in OnEnable.
    /// </summary>
    public bool IsNotStarted { get { return mState == States.Unactivated; } }
    public bool IsRunning { get { return mState == States.Running; } }
    public bool IsFinished { get { return mState == States.Finished; } }
    
    private List<StoryEvent> mEvents;
    
    public List<StoryEvent> GetEvents()
    {
        return mEvents;
    }
    
    /// <summary>
    /// Ready when every enabled event is ready. Disabled events are skipped, and a block with no
    /// events is ready.
    /// </summary>
    public bool IsReady
    {
        get
        {
           foreach (StoryEvent ev in mEvents) 
           {
              // Skip disabled events
              if (ev.Enabled && !ev.IsReady)
              {
                 return false;
              }
           }
           return true;
        }  
    }
    
    public bool IsCancelled
    {
      get 
      {
        foreach (StoryEvent ev in mEvents) 
        {
           if (ev.Enabled && ev.IsCancelled())
            {
               return true;
            }   
        }  
        return false;
      }

    }

    /// <summary>
    /// Running or delayed events. The block ends when this list is empty.
    /// </summary>
    internal List<StoryEvent> Currents { get { return mEvents.Where(x => x.IsRunning).ToList(); } }
    /// <summary>
    /// Falls back to reading the components directly when mEvents has not been filled yet by
    /// OnEnable.
    /// </summary>
    public List<StoryEvent> Events { get { return mEvents == null ? this.gameObject.GetComponents<StoryEvent>().ToList() : mEvents; } }
    
    /// <summary>
    /// Non-blocking events accumulate until the next blocking event, which then counts as the
    /// longest of itself and the accumulated ones. For example, non-blocking events of 2 and 5
    /// seconds followed by a blocking 3 add max(3, 5) = 5, and a further blocking 4 adds 4, giving
    /// 9. Non-blocking events after the last blocking one add nothing.
    /// </summary>
    public float Length
    {
        get
        {
            float result = 0.0f;
            List<float> accumulateLengths = new List<float>();

            foreach (StoryEvent ev in Events.Where(x => x.Enabled == true))
            {
                if (ev.Blocking)
                {
                    if (accumulateLengths.Count > 0)
                    {
                        result += Math.Max(ev.Length, accumulateLengths.Max());
                        accumulateLengths.Clear();
                    }
                    else
                    {
                        result += ev.Length;
                    }
                }
                else
                {
                    accumulateLengths.Add(ev.Length);
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Moves the event one place earlier, toward the first event started.
    /// </summary>
    public void MoveUp(StoryEvent evt)
    {
      List<StoryEvent> events = ExtractEvents();
      
      MoveEvent(events, evt, -1);
      
      SaveEvents(events);
    }
    
    public void MoveDown(StoryEvent evt)
    {
      List<StoryEvent> events = ExtractEvents();
      
      MoveEvent(events, evt, 1);
      
      SaveEvents(events);
    }
    
    /// <summary>
    /// Copies every event and then destroys all the components immediately. SaveEvents then adds
    /// them back, because component order is what defines the order of Events.
    /// </summary>
    private List<StoryEvent> ExtractEvents()
    {
      List<StoryEvent> result = new List<StoryEvent>();
      foreach (StoryEvent storyEvent in this.gameObject.GetComponents<StoryEvent>())
      {
          result.Add(storyEvent.ShallowCopy());
      }
      
      foreach (StoryEvent storyEvent in this.gameObject.GetComponents<StoryEvent>())
      {
         GameObject.DestroyImmediate(storyEvent);
      }
      
      return result;
    }
    
    private void SaveEvents(List<StoryEvent> events)
    {
      foreach (StoryEvent storyEvent in events)
      {       
          // Adds a fresh component of the same concrete type and copies the public fields and id
          // into it.
          StoryEvent newEvent = this.gameObject.AddComponent(storyEvent.GetType()) as StoryEvent;
          newEvent.CopyFrom(storyEvent);
      }
    } 
    
    public void MoveEvent(List<StoryEvent> list, StoryEvent item, int relativeIndex)
    {
        int index = list.IndexOf(item);
        // An item at either end cannot move past the edge, so the call does nothing.
        if (index + relativeIndex < 0 || index + relativeIndex >= list.Count) return;
        list[index] = list[index + relativeIndex];
        list[index + relativeIndex] = item;
    }

    
    public void InitFSM()
    {
        foreach (StoryEvent ev in mEvents) 
        {
          ev.InitFSM();
        }
    }

    /// <summary>
    /// Only the first event is started here. Each following event is started by its predecessor.
    /// </summary>
    public void StartFSM()
    {
        mState = States.Running;
				string debugMessage = string.Format("Starting block with {0} events\n", Events.Count);
				foreach (StoryEvent evt in Events) {
						debugMessage += string.Format ("   type = {0} \n", evt.GetType ().Name);
				} 
				UnityGate.DebugLog (debugMessage);
	
        if (Events.Count > 0)
        {
            Events.First().StartFSM();
        }
    }

    public void UpdateFSM()
    {
        // Ends the block once it is running and none of its events is running or delayed.
        if (IsRunning && Currents.Count == 0)
        {
            ExitFSM();
        }

    }

    public void ExitFSM()
    {
        mState = States.Finished;
        UnityGate.DebugLog("Exiting block ");
    }
    
    public void StopFSM()
    {
      foreach (StoryEvent ev in Currents)
      {
          ev.StopFSM();
      }
    }

    public void RefreshEventList()
    {
        mEvents = new List<StoryEvent>(this.gameObject.GetComponents<StoryEvent>());
    }

    /// <summary>
    /// Re-reads the event components, so events added or removed while the object was disabled are
    /// picked up.
    /// </summary>
    void OnEnable()
    {
        RefreshEventList();
        mState = States.Unactivated;
    }

    void Update()
    {
        UpdateFSM();
    }
    
    /**
    *
    * This is here so that we know which actors are visible during the story.
    */
    public void GetActors(List<GameObject> actors)
    {
        // Each distinct Actor is appended only once, including a null Actor.
        foreach (StoryEvent storyEv in mEvents)
        {
            if (!actors.Contains(storyEv.Actor))
            {
                actors.Add(storyEv.Actor);
            }
        }
    }
    
    public string ToJSON(Dictionary<GameObject,String> actorMap)
    {
        return String.Empty;
    }
}

/// <summary>
/// Attribute holding a Type in a private property.
/// </summary>
class EditorGameObjectType : Attribute
{
    private EditorGameObjectType(System.Type acceptable)
    {
        GameObjectType = acceptable;
    }

    private Type GameObjectType { get; set; }
}
