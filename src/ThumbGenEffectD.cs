/*
 * Turns what its camera renders into a small transparent thumbnail. Start points the camera at a
 * square 512x512 render texture with a fully transparent background. After each render,
 * OnPostRender can shrink the frame to 128x128, cut it with maskTexture and premultiply alpha,
 * then optionally write it out as a PNG. doProcessRenderOnce and doTakeSnapshot clear themselves
 * after one use, and a snapshot is taken only on a frame that is also processed.
 */
using System.IO;
using UnityEngine;

public class ThumbGenEffectD : MonoBehaviour {

	public Texture2D maskTexture;
	public bool doProcessRender = false;
	public bool doProcessRenderOnce = false;
	public bool doTakeSnapshot = false;
	public RenderTexture fullRenderTexture = null;
	public RenderTexture smallRenderTexture = null;
	public string snapshotFilePath = string.Empty;
	
	public void takeSnapshot() {
		if (this.snapshotFilePath == string.Empty) {
			Debug.LogWarning("Invalid snapshot file path: " + snapshotFilePath);
			return;
		}
		
		// ReadPixels copies from the active render texture, so the small one must be active first;
		// the 128x128 thumbnail matches its size.
		RenderTexture.active = this.smallRenderTexture;
		
		Texture2D thumbnail = new Texture2D(128,128);
		thumbnail.ReadPixels( new Rect(0, 0, smallRenderTexture.width, smallRenderTexture.height), 0, 0);
		thumbnail.Apply();
		
		RenderTexture.active = null; //can help avoid errors 
		byte[] png = thumbnail.EncodeToPNG();
		// Destroyed once encoded to PNG; the file at snapshotFilePath is created or overwritten.
		Destroy(thumbnail);

		FileStream file = new FileStream(snapshotFilePath, FileMode.Create);
		BinaryWriter binaryWriter = new BinaryWriter(file);
		binaryWriter.Write(png);
		binaryWriter.Close();      
		file.Close();

		UnityEngine.Debug.Log( "Snapshot at file path: " + snapshotFilePath );
	}
	
	public void processRender() {
		
		//copy full-resolution RenderTexture to low-resolution RenderTexture
		RenderTexture.active = this.smallRenderTexture;
		Graphics.Blit(this.fullRenderTexture, this.smallRenderTexture);
		RenderTexture.active = null;
		
		//apply alpha mask (into a temporary texture: a blit cannot read and write the same texture)
		Material maskMaterial = new Material(Shader.Find("Texture Alpha Mask"));
		// Both materials are made anew on each call and destroyed at the end, and the temporary
		// texture is released, so repeated calls do not pile up materials or temporary textures.
		maskMaterial.SetTexture ("_Mask", this.maskTexture);
		RenderTexture masked = RenderTexture.GetTemporary(this.smallRenderTexture.width, this.smallRenderTexture.height);
		RenderTexture.active = masked;
		Graphics.Blit(this.smallRenderTexture, masked, maskMaterial);
		RenderTexture.active = null;
		
		//premultiply alpha
		Shader premultiplyAlphaShader = Shader.Find("Texture Pre-Multiply");
		Material premultiplyAlphaMaterial = new Material(premultiplyAlphaShader);
		RenderTexture.active = this.smallRenderTexture;
		Graphics.Blit(masked, this.smallRenderTexture, premultiplyAlphaMaterial);
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(masked);
		Destroy(maskMaterial);
		Destroy(premultiplyAlphaMaterial);
		
	}
	
	void Start() {
		
		//create Full RenderTexture
		this.fullRenderTexture = new RenderTexture(512, 512, 24);
		
		//create small RenderTexture
		this.smallRenderTexture = new RenderTexture(128, 128, 24);
		
		//render to aspectTexture
		this.fullRenderTexture.name = "fullRenderTexture";
		this.smallRenderTexture.name = "smallRenderTexture";
		// An aspect of 1 matches the square target, and a zero-alpha clear colour leaves uncovered
		// pixels transparent.
		this.transform.camera.aspect = 1.0f;
		this.transform.camera.targetTexture = this.fullRenderTexture;
		this.transform.camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	}
	
	void OnEnable() {
		
	}
	
	void Update() {
		
	}
    
	void OnPostRender() {
		if(this.doProcessRender || this.doProcessRenderOnce) {
			this.doProcessRenderOnce = false;
			processRender();
			
			if (this.doTakeSnapshot) {
				this.doTakeSnapshot = false;
				takeSnapshot();
			}
			
		}
	}
	
}
