/*
 * Groups the actor, camera and set of a story. The actor is serialized under the JSON name Actor1.
 */
using Newtonsoft.Json;
using UnityEngine;

public class StoryCast
{
		[JsonProperty("Actor1")]
		public StoryActor actor {
				get;
				set;
		}
		
		public StoryCamera camera {
				get;
				set;
		}
		
		public StorySet set {
				get;
				set;
		}
}
