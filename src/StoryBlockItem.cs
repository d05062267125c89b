/*
 * A Json.NET data model for one item of a story block, with one subclass per event kind, each
 * tagged by the "type" value it reports. AttachToBlock turns an item into a live StoryEvent: the
 * subclass's GetBlockComponent adds the matching component to the block object and copies its own
 * data, then the base class copies the shared actor, timing and flags. ShouldSerialize methods,
 * which Json.NET calls by naming convention, keep zero timings and most lengths out of the output.
 */
using UnityEngine;
using Newtonsoft.Json;

public class ActorHackJsonConverter : GameObjectJsonConverter
{
	/// <summary>
	/// Supplies "character" as the type name the inherited converter uses for the actor field.
	/// </summary>
	protected override string GameObjectTypeName 
	{
		get { return "character"; }
	}
}

public abstract class StoryBlockItem   
{
	[JsonProperty("actor")]
	[JsonConverter(typeof(ActorHackJsonConverter))]
	public GameObject Actor;
	
	[JsonProperty("forced_length")]
	public float ForcedLength;
	
	[JsonProperty("delay")]
	public float Delay;
	
	/// <summary>
	/// Subclasses override only the getter, so each reports a fixed tag whatever value is set.
	/// </summary>
	[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
	public virtual string StoryBlockItemType {get; set; }
	
	public abstract StoryEvent GetBlockComponent(GameObject block);
	
	[JsonProperty("blocking")]
	public bool Blocking = true;
	
	[JsonProperty("enabled")]
	public bool Enabled = true;
	
	protected StoryBlockItem()
	{
	}
		
	/// <summary>
	/// A ForcedLength or Delay of zero or less is left out of the JSON.
	/// </summary>
	public bool ShouldSerializeForcedLength()
	{
		return ForcedLength > 0;
	}
	
	public bool ShouldSerializeDelay()
	{
		return Delay > 0;
	}
	
	[JsonProperty("length")]
	public float Length {get; set; }
	
	/// <summary>
	/// Length is written only by classes that return true here, which among these classes is
	/// VoiceBlockItem alone.
	/// </summary>
	public virtual bool ShouldSerializeLength()
	{
		return false;
	}
	
	/// <summary>
	/// Each call adds a new component, so attaching the same item twice gives the block two events.
	/// </summary>
	public StoryEvent AttachToBlock(GameObject block)
	{
		StoryEvent sevent = GetBlockComponent(block);
		
		sevent.Actor		= Actor;
		sevent.Blocking 	= Blocking;
		sevent.Delay 		= Delay;
		sevent.ForcedLength = ForcedLength;
		sevent.Enabled		= Enabled;
		
		return sevent;
	}
}

public class MoodBlockItem : StoryBlockItem
{
	[JsonProperty("mood")]
	public string Mood;
	
	public override string StoryBlockItemType
	{
		get
		{
			return "mood";
		}
	}
	
	public override StoryEvent GetBlockComponent(GameObject block)
	{
		MoodControl mc = block.AddComponent<MoodControl>();
		mc.Mood = Mood;
		return mc;
	}
}

public class TextBlockItem : StoryBlockItem
{	
	[JsonProperty("text")]
	public string Text;
	
	[JsonProperty("voice")]
	public string Voice = "{8207d394-c159-11dd-91f8-003048d28d1a}";
	
	public override string StoryBlockItemType {
		get
		{
			return "texttospeech";
		}
	}
	
	public override StoryEvent GetBlockComponent(GameObject block)
	{
		TextEvent voiceEvent = block.AddComponent<TextEvent>();
        voiceEvent.Text = Text;
        voiceEvent.Voice = Voice;
		return voiceEvent;
	}
}

public class VoiceBlockItem : StoryBlockItem
{
	public override bool ShouldSerializeLength()
	{
		return true;
	}
	
	public override string StoryBlockItemType {
		get {
			return "voiceover";
		}
	}
	
	/// <summary>
	/// Adds a RecordedVoiceEvent carrying no data beyond the shared fields that AttachToBlock
	/// copies.
	/// </summary>
	public override StoryEvent GetBlockComponent(GameObject block)
	{
		RecordedVoiceEvent voiceEvent = block.AddComponent<RecordedVoiceEvent>();
        return voiceEvent;
	}
}

public class AnimationBlockItem : StoryBlockItem
{
	[JsonProperty("clip")]
	public string  ClipName = string.Empty;
	
	public override string StoryBlockItemType {
		get {
			return "animation";
		}
	}
	
	public override StoryEvent GetBlockComponent(GameObject block)
	{
		AnimationEvent animationEvent = block.AddComponent<AnimationEvent>();
        animationEvent.ClipName = ClipName;
		return animationEvent;
	}
}

public class SoundBlockItem : StoryBlockItem
{
	[JsonProperty("clip")]
	[JsonConverter(typeof(AudioClipJsonConverter))]
	public AudioClip Clip;
	
	public override string StoryBlockItemType {
		get {
			return "sound";
		}
	}
	
	public override StoryEvent GetBlockComponent(GameObject block)
	{
		SoundEvent soundEvent = block.AddComponent<SoundEvent>();
        soundEvent.Clip = Clip;
        return soundEvent;
	}
}
