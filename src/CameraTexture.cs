/*
 * Swaps a surface's material texture for a live webcam feed. StartCapturing remembers the shown
 * texture, plays the feed on the surface and raises CaptureStarted; StopCapturing stops the feed,
 * raises CaptureEnded and sets a new random description; CancelCapturing stops it, restores the
 * remembered texture and raises CaptureCancelled. Each event fires only when it has a handler, and
 * Stop and Cancel raise theirs even when no webcam texture exists.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Controls what, how and when to capture with the webcam texture.
/// Once it starts capturing it swaps the background texture with the webcam texture.
/// </summary>
[AddComponentMenu("Ixterex/Set/CameraTexture")]
public class CameraTexture : SurfaceTextureChanger {

	public delegate void CaptureEvent();

	private WebCamTexture webCamTexture = null;
	private Texture previousBackgroundTexture = null;
	private string fileDescription = string.Empty;

	public CaptureEvent CaptureStarted;
	public CaptureEvent CaptureEnded;
	public CaptureEvent CaptureCancelled;

	public override string SurfaceDescription() {
		return this.fileDescription;
	}

	private WebCamTexture CreateWebcamTexture(){
		WebCamTexture capturedTexture = null;
		
		// Returns null when no device is listed, which StartCapturing reports as false. The first
		// device is used at a 720-pixel height, with the width worked out from that height, and 30
		// frames per second requested.
		if (WebCamTexture.devices.Length > 0) {

			//get first camera device
			string deviceName = WebCamTexture.devices[0].name;
						
			//fixed capture height
			int height = 720;
			UnityGate.DebugLog("Capturing Texture: " + deviceName + "( " 
				+ ScreenHelper.GetWidthForHeight(height) + " x " + height
				+ " )");
			
			//create texture
			capturedTexture = new WebCamTexture(deviceName, 
				ScreenHelper.GetWidthForHeight(height),height,30);
		}
		
		return capturedTexture;
	}

	public bool StartCapturing(){
		this.previousBackgroundTexture = this.Surface.gameObject.renderer.material.mainTexture;
		
		// A new webcam texture is made when none exists yet or when the surface already shows the
		// current one; in that second case the remembered texture is the older feed.
		if(this.webCamTexture == null || this.previousBackgroundTexture == this.webCamTexture){
			this.webCamTexture = CreateWebcamTexture();
		}
		
		if(this.webCamTexture == null){
			UnityGate.DebugLog("No device found");
			return false;
		}
			
		this.webCamTexture.Play();
		this.AssignCamTextureToSurface();

		if (this.CaptureStarted != null) {
			this.CaptureStarted();
		}
		
		return true;
	}
	
	private void AssignCamTextureToSurface(){
		if(this.webCamTexture != null){
			this.Surface.gameObject.renderer.material.mainTexture = this.webCamTexture;	
		}
	}
	
	public bool IsUsingCameraTexture(){
		if(this.webCamTexture != null){
			return this.Surface.gameObject.renderer.material.mainTexture == this.webCamTexture;
		}
		return false;
	}

	public void SaveToDisk(string path){
		UnityGate.SaveTextureToDisk( this.webCamTexture, path, 1.0f);
	}
	
	public bool IsCapturing(){
		if(this.webCamTexture != null){
			return this.webCamTexture.isPlaying;
		}
		return false;
	}
	
	public void StopCapturing(){
		if(this.webCamTexture != null){
			this.webCamTexture.Stop();
			// The surface keeps the stopped webcam texture, so its last frame stays shown.
			this.previousBackgroundTexture = null;
		}

		if (this.CaptureEnded != null) {
			this.CaptureEnded();
		}

		// A fresh GUID on every stop gives each finished capture its own SurfaceDescription;
		// before the first stop the description is empty.
		this.fileDescription = GenerateRandomDescription();
	}
	
	public void CancelCapturing() {
		if (this.webCamTexture != null) {
			this.webCamTexture.Stop();
			this.Surface.gameObject.renderer.material.mainTexture = this.previousBackgroundTexture;	
			this.previousBackgroundTexture = null;
		}

		if (this.CaptureCancelled != null) {
			this.CaptureCancelled();
		}
	}
}
