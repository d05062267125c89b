/*
 * Keeps track of which character is on stage and swaps between characters. It caches character
 * GameObjects by name, either found as children of the app object at construction or loaded from
 * Resources on first use. A swap deactivates the old character and carries its transform, head
 * scaling, skin tone and customizations over to the new one. After each change, the story
 * controller, camera interactor and eyes controller are pointed at the new character. It also
 * wraps a background controller, which must be set through SetBackgroundObject before Update or
 * the background analytics run, because mBackground starts as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;


public class StageController
{
		private GiraffeAppState mAppState;
		private GameObject mActiveCharacter;
		/// <summary>
		/// Index into mAppState.availableCharactersNames of the current character. It starts at 0
		/// and is only changed by SetActiveCharacterIndex.
		/// </summary>
		private int activeCharacterIndex;


		public delegate void ActiveCharacterChangeEvent(GameObject character);
		
		public ActiveCharacterChangeEvent OnActiveCharacterChanged;
		
		

		private GameObject shadowObject;

		/// <summary>
		/// Keyed by character GameObject name. An entry is written when a character is switched
		/// away from and read when that character returns without an explicit customization.
		/// </summary>
		private Dictionary<string, Dictionary<string,string>> mSavedCustomizations = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Character objects by name. Hidden characters stay here deactivated, so switching back
		/// reuses them instead of instantiating again, until UnloadUnusedCharacters prunes the
		/// cache.
		/// </summary>
		private Dictionary<string,GameObject> loadedObjects = new Dictionary<string, GameObject>();


	
		public StageController (GiraffeAppState app)
		{
				mAppState = app;
				OnActiveCharacterChanged += new ActiveCharacterChangeEvent(mAppState.OnActiveCharacterChanged);

				// load shadow object if it exists
				shadowObject = GameObject.Find("CharacterShadowPlane");

				// Each available name that matches an immediate child of the app object is cached,
				// and the first match becomes the active character. Names with no matching child
				// are left to be loaded from Resources later.
				foreach (string name in app.availableCharactersNames) {
					GameObject obj = app.gameObject.FindImmediateChildWithName(name);
					
					if (obj != null) {
						loadedObjects.Add(name, obj);
						
						if (mActiveCharacter == null)
							mActiveCharacter = obj;
						
					}
				}				
		}

		private BackgroundController mBackground = null;
		public BackgroundController Background { get { return mBackground; } }
		public void SetBackgroundObject(GameObject setObject)
		{
			// A new controller replaces the previous one on each call.
			mBackground = new BackgroundController(mAppState,setObject);
		}



		public void SwapToNextCharacter() {
				// Wraps around. With 3 names and index 2, the next index is (2 + 1) % 3 = 0.
				int nextCharacterNameIndex = (activeCharacterIndex + 1) % (mAppState.availableCharactersNames.Count);
				
				SetActiveCharacterIndex (nextCharacterNameIndex);
		}
		
		/// <summary>
		/// Captures the state of first, deactivates it, then fetches second from the cache or from
		/// Resources and applies the captured or supplied state. When the prefab cannot be loaded,
		/// first stays deactivated and null is returned.
		/// </summary>
		private GameObject SwitchCharacters (GameObject first, string secondName, Dictionary<string,string> customization = null, TransformValues tv = null)
		{
				Vector3 firstObjectPosition;
				Quaternion firstObjectRotation;
				Vector3 firstObjectScale;
				
				int skinToneIndex = 0;
				// Defaults used when there is no previous character to copy from.
				float headSize = 1.0f;

				// Copy transform & remove first character, if provided
				if (first != null) {
						firstObjectPosition = first.transform.position;
						firstObjectRotation = first.transform.rotation;
						firstObjectScale = first.transform.localScale;

						Dictionary<string,string> storedCustomization = null;
						CharacterCustomizer firstBaseCC = CharacterCustomizer.Get(first);
						if (firstBaseCC != null) {
								storedCustomization = firstBaseCC.GetCustomizations ();
								// Stored under the outgoing object's name, so switching back to it
								// with no customization restores these settings.
								mSavedCustomizations[first.name] = storedCustomization;
								skinToneIndex = firstBaseCC.GetSelectedSkinToneIndex();
								Debug.LogWarning("Saving Skin Tone " + skinToneIndex);
						}

						FaceBlender faceBlender = FaceBlender.Get(first);
						if (faceBlender != null) {
							headSize = faceBlender.BobbleHeadScaling;
						}

						first.SetActive(false);

				} else {
						firstObjectPosition = new Vector3(0.0f, 0.0f, 0.0f);
						firstObjectRotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
						// Identity rotation and a uniform scale of 4 are used when no character
						// was on stage.
						firstObjectScale = new Vector3(4.0f, 4.0f, 4.0f);
				}

				// Instantiate second character
				GameObject second = null;
				
				if (loadedObjects.ContainsKey(secondName))
				{
					second = loadedObjects[secondName];
				}
				else
				{
					UnityGate.DebugLog("Loading Character Prefab:" + mAppState.ActorResourcePath + secondName);
					// The prefab path is ActorResourcePath with the character name appended
					// directly.
					GameObject secondObject = Resources.Load(mAppState.ActorResourcePath + secondName) as GameObject;
					if (secondObject != null)
					{
						second = GameObject.Instantiate(secondObject) as GameObject;
						// Cached so that later switches reuse this instance.
						loadedObjects.Add(secondName,second);
					}
				}

				if (second != null) {
						second.name = secondName;
						second.transform.parent = mAppState.transform;

						// A supplied TransformValues takes priority over the transform copied from
						// the previous character.
						if (tv == null) {
							second.transform.position = firstObjectPosition;
							second.transform.rotation = firstObjectRotation;
							second.transform.localScale = firstObjectScale;
						} else {
							tv.Assign (second.transform);
						}
	
						// Apply head scaling
						FaceBlender faceBlender = FaceBlender.Get(second);
						if (faceBlender != null) {
							faceBlender.BobbleHeadScaling = headSize;
						}

						CharacterCustomizer secondBaseCC = CharacterCustomizer.Get(second);
						
						if (secondBaseCC != null) {
							// Without an explicit customization, the saved config (or the default
							// config) is applied and the previous character's skin tone is then
							// set on top. An explicit customization is applied as given, and the
							// skin tone is not carried over.
							if (customization == null) {
										if (mSavedCustomizations.ContainsKey(second.name))
										{
											secondBaseCC.SetCustomization(mSavedCustomizations[second.name]);
										}
										else
										{
											secondBaseCC.SelectDefaultConfig();
										}
										
										secondBaseCC.SelectSkinTone(skinToneIndex);
								} else {
										secondBaseCC.SetCustomization (customization);
								}
						}
						
						// Test for shadow
						if (shadowObject != null)
						{
							// The shadow plane is locked to the new character through a
							// FollowedObject component, which is added if it is missing.
							FollowedObject secondAsFollower = second.GetComponent<FollowedObject>();
							
							// Add the component manually if it doesn't exist.
							if (secondAsFollower == null)
							{
								secondAsFollower = second.AddComponent<FollowedObject>();
							}
							
							secondAsFollower.LockedObject = shadowObject;
						}
						
						second.SetActive(true);
				} else {
						UnityEngine.Debug.LogError ("Can't load character " + secondName);
				}
				
				return second;
		}
	

	/// <summary>
	/// Destroys every cached character except the active one, then rebuilds the cache so it holds
	/// only the active character, and lets Resources free the unreferenced assets. Saved
	/// customizations are kept, so a destroyed character reloaded later still gets its settings
	/// back.
	/// </summary>
	public void UnloadUnusedCharacters()
	{
		foreach (KeyValuePair<string,GameObject> pair in loadedObjects){
			if (pair.Value != mActiveCharacter)
			{
				GameObject.Destroy(pair.Value);
			}
		}

		loadedObjects.Clear();
		if (mActiveCharacter != null)
		{
			loadedObjects.Add(mActiveCharacter.name,mActiveCharacter);
		}
		Resources.UnloadUnusedAssets();
	}

		public GameObject GetActiveCharacter()
		{
			return mActiveCharacter;
		}


		public int GetCharacterCount ()
		{
				return mAppState.availableCharactersNames.Count;
		}

		public void SetActiveCharacter (int index, Dictionary<string,string> customization = null, TransformValues tv = null)
		{
				SetActiveCharacterIndex(index, customization, tv);
		}

		public int GetActiveCharacterIndex ()
		{
				return activeCharacterIndex;
		}

		public void SetActiveCharacterIndex (int characterIndex, Dictionary<string,string> customization = null, TransformValues tv = null)
		{
				// A full switch happens only when the index changes or no character is active.
				// Otherwise the customization and transform are applied to the current object in
				// place.
				if (activeCharacterIndex != characterIndex || mActiveCharacter == null) {
						// Are we transitiong into this character from a different character?
						mActiveCharacter = SwitchCharacters (mActiveCharacter, mAppState.availableCharactersNames [characterIndex], customization, tv);
				} else {
						if (customization != null) {
								CharacterCustomizer activeCustomizer = CharacterCustomizer.Get (mActiveCharacter);
								if (activeCustomizer != null) {
										activeCustomizer.SetCustomization (customization);
								}
						}
	
						if (tv != null) {
								tv.Assign (mActiveCharacter.transform);
						}
				}
		
				// If the switch failed, the index is still updated while mActiveCharacter is null,
				// so the next call with any index tries the switch again.
				activeCharacterIndex = characterIndex;

				GiraffeStoryController.Instance.SetActiveCharacter(mActiveCharacter);

				// Requires a CameraInteractor on the app state object.
				mAppState.GetComponent<CameraInteractor>().targetObject = mActiveCharacter;
				EyesController controller = EyesController.Get (mActiveCharacter);
				if (controller!=null)
					controller.LookAtCurrentCamera();
		}


		public TransformValues GetStoryCamera ()
		{
				return mAppState.GetStoryCameraTransform ();
		}

		/// <summary>
		/// Adds "character-name" plus one "character-&lt;key&gt;" entry per customization.
		/// Dictionary.Add throws on duplicate keys, so the dictionary passed in must not already
		/// contain these keys. An active character is required.
		/// </summary>
		public void AddCharacterAnalyticsParameters (Dictionary<string,string> storyExportParams)
		{
				GameObject activeCharacter = GetActiveCharacter ();
				storyExportParams.Add ("character-name", activeCharacter.name);
				CharacterCustomizer char_customizer = CharacterCustomizer.Get (activeCharacter);
				if (char_customizer != null) {
						Dictionary<string,string> customizations = char_customizer.GetCustomizations ();
						foreach (KeyValuePair<string,string> keyValuePair in customizations) {
								storyExportParams.Add ("character-" + keyValuePair.Key, keyValuePair.Value);
						}
				}
		}
	
	
		/// <summary>
		/// Writes booleans through string concatenation, so they appear as "True" or "False".
		/// Background must already be set.
		/// </summary>
		public void AddBackgroundAnalyticsParameters (Dictionary<string, string> storyExportParams)
		{
		
				// add background analytics
		
				storyExportParams.Add ("background-uses-capture", "" + Background.UsesCapturedBackground ());
				if (Background.UsesBackground ()) {
						TextureSelector textureSelector = Background.GetBackgroundTextureSelector ();
						String identifier = textureSelector.GetSelectedTextureIdentifier ();
						bool usesExternalImage = identifier.StartsWith ("file://");
						storyExportParams.Add ("background-uses-library", "" + usesExternalImage);
						if (!usesExternalImage) {
								storyExportParams.Add ("background-built-in", identifier);
						}
				}
		
				TextureTransformer tt = Background.CreateTextureTransformer ();
				storyExportParams.Add ("background-uses-cropping", "" + !tt.IsDefaultTransform ());
		}


		/// <summary>
		/// Returns the first matching index. An unknown name yields 0, so it selects the first
		/// character.
		/// </summary>
		private int GetCharacterIndexFromName (string name)
		{
				int searchedIndex = 0;
				for (int index = 0; index < mAppState.availableCharactersNames.Count; index++) {
						if (mAppState.availableCharactersNames [index] == name) {
								searchedIndex = index;
								break;
						}
				}
		
				return searchedIndex;
		}

		public void SetActiveCharacterByName (string name, Dictionary<string,string> customization = null, TransformValues tv = null)
		{
				SetActiveCharacter (GetCharacterIndexFromName (name), customization, tv);
		}
	

		/// <summary>
		/// Reads and writes the main camera's field of view directly, with no stored copy.
		/// </summary>
		public float StoryCameraFieldOfView {
				get {
						return mAppState.GetMainCamera ().fieldOfView;
				}
				set {
						mAppState.GetMainCamera ().fieldOfView = value;
				}
		}
		    	
		/// <summary>
		/// StageController is not a MonoBehaviour, so the owner must call this every frame to drive
		/// the background.
		/// </summary>
		public void Update()
		{
			mBackground.Update();
		}
}
