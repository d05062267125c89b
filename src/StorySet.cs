using System;
using Newtonsoft.Json;
using UnityEngine;

public class StorySet
{
  public StorySet(){
  }
  
  public StorySet(StageController controller)
  {
    var background = controller.Background;
    
    string imageName = String.Empty;
    if (background.UsesCapturedBackground())
    {
      CameraTexture camTexture = background.GetCameraTexture();

      // Writes the capture to disk before its path is recorded.
      camTexture.SaveToDisk("capturedbackground.png");
      imageName = UnityGate.glTexturePath;
    }
    else if (background.UsesBackground()) 
    {
      TextureSelector selector = background.GetBackgroundTextureSelector();

      String background_id = selector.GetSelectedTextureIdentifier();
      // A background from a locked pack leaves the image name empty.
      var pack = Store.PackForSubId(background_id, true);
      // A picture loaded from a file (a saved photo) has no pack and is kept as its file:// url.
      if (pack != null ? pack.isUnlocked : background_id != null && background_id.StartsWith("file://"))
      {
        imageName = background_id;
      }
    }

    this.image = imageName;
    this.checksum = background.GetSurfaceChecksum();

    TextureTransformer tt = background.CreateTextureTransformer();
    // Without a transformer, offset and scaling keep their default zero values.
    if (null != tt)
    {
      offset = tt.TextureOffset();
      scaling = tt.TextureScaling();
    }
  }
  
  public string image { get; set; }

  public string checksum { get; set; }

  [JsonConverter(typeof(Vector2JsonConverter))]
  public Vector2 offset { get; set; }

  public float scaling { get; set; }
}
