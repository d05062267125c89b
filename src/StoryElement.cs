/*
 * JSON-serializable snapshots of an actor and a camera, taken from live scene objects. Vector3 and
 * Quaternion values are written through custom converters.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

public class StoryActor
{
  public string type = "actor";
  
  public StoryActor(){
  }

  /// <summary>
  /// Records the display name, which is not serialized, and the object name as the asset. It also
  /// records the world position, rotation, local scale, head size and customizations.
  /// </summary>
  public StoryActor(GameObject actor, string actorName)
  {
    this.name = actorName;
    this.asset = actor.name;
    this.position = actor.transform.position;
    this.rotation = actor.transform.rotation;
    this.scale = actor.transform.localScale;

    FaceBlender blend = FaceBlender.Get(actor);
    if (blend != null)
    {
        // headSize stays 0 when the actor has no FaceBlender.
        headSize = blend.BobbleHeadScaling;
    }
    
    this.customization = GetActorCustomization(actor);
  }

  [JsonIgnore]
  public string name { get; set; }
  
  public string asset { get; set; }
  
  [JsonConverter(typeof(Vector3JsonConverter))]
  public Vector3 position { get; set; }

  [JsonConverter(typeof(QuaternionJsonConverter))]
  public Quaternion rotation { get; set; }
  
  [JsonConverter(typeof(Vector3JsonConverter))]
  public Vector3 scale { get; set; }

  [JsonProperty("head-size", NullValueHandling = NullValueHandling.Ignore)]
  public float headSize { get; set; }
  
  public Dictionary<string,string> customization { get; set; }

  /// <summary>
  /// Returns an empty dictionary when there is no CharacterCustomizer, so customization is never
  /// null after this constructor.
  /// </summary>
  private Dictionary<string,string> GetActorCustomization(GameObject actor)
  {
    var customizer = actor.GetComponent<CharacterCustomizer>();
    if (customizer)
    {
      return customizer.GetCustomizations();
    }

    return new Dictionary<string,string>();
  }
}

public class StoryCamera
{
  public string type = "camera";
  
  public StoryCamera(){
  }
  
  /// <summary>
  /// The field of view is passed separately because TransformValues carries only position and
  /// rotation here.
  /// </summary>
  public StoryCamera(TransformValues camera, float fieldOfView)
  {
    this.position = camera.position;
    this.rotation = camera.rotation;
    this.fov = fieldOfView;
  }
  
  [JsonConverter(typeof(Vector3JsonConverter))]
  public Vector3 position { get; set; }

  [JsonConverter(typeof(QuaternionJsonConverter))]
  public Quaternion rotation { get; set; }
  
  public float fov { get; set; }
}
