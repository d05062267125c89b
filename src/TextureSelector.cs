/*
 * Puts a background image on a surface, taken either from a store pack's asset bundle or from a
 * URL, and resets the scene's ambient light along with it. Every successful load goes through
 * Select, which records the texture so that the identifier is reported only while the surface
 * still shows it. Both load paths clear the identifier first and set it again once the texture is
 * in place.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class loads and sets the symbolic wall texture and ambient light
/// </summary>
public class TextureSelector : SurfaceTextureChanger {

	public const string DefaultPackBackgroundID = "com.ixterex.pack.free_backgrounds.bg.park";

	private Texture selectedTexture;
	private Texture2D loadedTexture;
	private string identifier = null;
	// A picture still loading when the set is switched off (the story scene waits switched off behind
	// the home screen) stops with it; OnEnable starts it again.
	private string loadingURL = null;

	void OnEnable() {
		if(this.loadingURL != null)
			StartCoroutine(LoadURL(this.loadingURL));
	}
  
	private void Select(Texture2D t)
  	{
    		if(t != null)
     		{
      			this.Surface.gameObject.renderer.material.mainTexture = t;
      			this.selectedTexture = t;
			RenderSettings.ambientLight = GetDefaultAmbient();
		}
  	}
	
	/// <summary>
	/// Calls onFail and does nothing else when the id is null, empty or already shown; a pack that
	/// cannot be found returns without calling either callback.
	/// </summary>
	public void LoadFromBackgroundID(string id, System.Action<string, AssetBundle> onLoad = null, System.Action onFail = null) {

		if(id == null || id == string.Empty || id == GetSelectedTextureIdentifier()){
			if(onFail != null) onFail();
			return;
		}

		this.identifier = null;

		var p = Store.PackForSubId(id, true);
		if(p == null) 
			return;

		BackgroundItem background = p.backgrounds.Find(i => i.id == id);
		if(background == null){
			background = p.backgrounds[0];
			Debug.LogWarning(string.Format("WARNING - unable to find background '{0}', falling back to first in list", id));
		}

		// Images are cached on the BackgroundItem, so only the first request for one loads the
		// bundle; later requests select it at once and pass a null bundle to onLoad.
		if(background.image == null){
			Dictionary<string, string> bundleDescriptor = null;
			bundleDescriptor = p.bundles.Find(b => b["platform"] == "Android");
			if(bundleDescriptor == null) 
			{ 
				UnityGate.ErrorLog( "ERROR - failed to find bundle descriptor for platform"); 
				return; 
			}

			var loader = AssetLoader.Create(p.id);
			loader.AssetsLoaded += (ldr => {
				var b = ldr.assetBundle.Bundle;
				if(background.image == null){
					var t = (b.Load(string.Format("{0}", background.id))) as Texture2D;
					background.image = t;
				}

				this.identifier = id;
				this.Select(background.image);

				if(onLoad != null) 
					onLoad(background.id, b);

				ldr.Dispose();
			});

			loader.LoadAssetsFailed += (message => 
			                              {
				loader.Dispose();
				UnityGate.ErrorLog(string.Format("ERROR - failed to create bundle from:{0} - {1}", bundleDescriptor["url"], message));
				if(onFail != null)
					onFail();
			});

			loader.Load(p.id, "wtfit?");
		}
		else{
			this.identifier = id;
			Select(background.image);
			if(onLoad != null) onLoad(background.id, null);
		}
	}

	public bool SelectedBackgroundIsOwned(){
		bool value = false;
		if(this.identifier != null) {
			var p = Store.PackForSubId(this.identifier, true);
			value = (p != null && !p.isUnlocked);
		}
		return value;
	}

	public void LoadDefault (){
		this.LoadFromBackgroundID(DefaultPackBackgroundID);
	}	

	private IEnumerator LoadURL (string url) {
	
		WWW www = new WWW(url);
		yield return www;

		// One texture is reused for all URL loads; loading the image into it replaces both the 4x4
		// placeholder size and its contents.
		if(this.loadedTexture == null){
			this.loadedTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);	
		}
		www.LoadImageIntoTexture(loadedTexture);
		
		Select(loadedTexture);
		this.identifier = url;
		this.loadingURL = null;
		www.Dispose();
	}

	public void LoadImageBackground (string url) {
		this.identifier = null;
		this.loadingURL = url;
		StartCoroutine(LoadURL(url));
	}

	public bool IsUsingSelectedTexture(){
		return this.Surface.gameObject.renderer.material.mainTexture == this.selectedTexture;
	}
	
	public override string SurfaceDescription() {
		return GetSelectedTextureIdentifier();
	}
	
	/// <summary>
	/// Returns empty while another texture, such as a webcam feed, covers the surface, and null
	/// while a load has cleared the identifier but the old texture still shows.
	/// </summary>
	public string GetSelectedTextureIdentifier(){
		if(IsUsingSelectedTexture()){
		 	return identifier;
		}
		return string.Empty;
	}

	public static Color GetDefaultAmbient(){
		// Roughly (0.847, 0.843, 0.816), a light grey with slightly less blue, applied on every
		// Select.
		return new Color( 216f/255f, 215f/255f, 208f/255f);
	}
}
