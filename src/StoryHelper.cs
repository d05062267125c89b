/*
 * Converts a stage's current story into a portable PreparedStory and rebuilds a stage and story
 * from one. PrepareStory captures the active character, story camera, set and every block's items.
 * LoadPreparedStory restores the camera and background settings, recreates one GameObject per
 * block and hands the new Story to the story controller. Character setup and background loading
 * wait, through DelayedStoryLoader, until the store's local packs are loaded; that method reads
 * the actor and background ID left in static fields, so only the most recent load is applied. The
 * optional completion handler runs at most once, after the background finishes loading or at once
 * when there is no background ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoryHelper
{
	/// <summary>
	/// Actor of the most recent LoadPreparedStory, read later by DelayedStoryLoader.
	/// </summary>
	private static StoryActor sActor;
	
	public static string defaultActorName = "Actor1";
	
	public static PreparedStory PrepareStory(Story story, StageController controller)
	{
		PreparedStory ps = new PreparedStory();
		
		StoryCast cast = new StoryCast();
		cast.actor = new StoryActor(controller.GetActiveCharacter(), defaultActorName);
		cast.camera = new StoryCamera(controller.GetStoryCamera(), controller.StoryCameraFieldOfView);
		cast.set = new StorySet(controller);
		ps.cast = cast;
		
		ps.direction = GetStoryDirection(story);
		
		return ps;
	}
	
	private static string sBackgroundID = string.Empty;

	/// <summary>
	/// Completion handler for the current load. TriggerStoryPreparedEvent calls it and then clears
	/// it, so it fires at most once.
	/// </summary>
	private static event System.Action StoryPrepared;

	public static void LoadPreparedStory(PreparedStory ps, StageController controller, GiraffeStoryController storyController, System.Action completionHandler = null)
	{
        GameObject storyObject = new GameObject("GiraffeStory");
        storyObject.AddComponent<Story>();
		
		
		// Setup new camera and actor
		sActor = ps.cast.actor;
		
		StoryCamera cam 				= ps.cast.camera;
		TransformValues camValues 	= controller.GetStoryCamera();
		camValues.position 			= cam.position;
		camValues.rotation 			= cam.rotation;
		controller.StoryCameraFieldOfView = cam.fov;
		
		// Create texture transformer and change scaling and offset
		StorySet set = ps.cast.set;
		TextureTransformer transformer = controller.Background.CreateTextureTransformer();
		if (transformer != null)
		{
			transformer.SetTextureScaling(set.scaling);				
			transformer.SetTextureOffset(set.offset);
		}
		TextureSelector backgroundSelector = controller.Background.GetBackgroundTextureSelector();
		if (backgroundSelector != null)
		{
			if (set.image.StartsWith("file://"))
			{
				backgroundSelector.LoadImageBackground(set.image);
				sBackgroundID = string.Empty;
			}
			else
			{
				// Maps legacy location names to background IDs; values not in the map are used as
				// IDs unchanged.
				Dictionary<string, string> pre2_0locationToBackgroundIDMap =
				new Dictionary<string, string>()
				{
				    {"a_park", "com.ixterex.pack.free_backgrounds.bg.park"},
				    {"couch(249-249-249)", "com.ixterex.pack.free_backgrounds.bg.yellow_living_room"},
				    {"kitchen(255-255-255)", "com.ixterex.pack.free_backgrounds.bg.kitchen"},
				    {"private-office(249-249-249)", "com.ixterex.pack.free_backgrounds.bg.room"},
				    {"red-curtain(255-221-221)", "com.ixterex.pack.free_backgrounds.bg.stage"},
				    {"restaurant01(215-193-186)", "com.ixterex.pack.free_backgrounds.bg.restaurant"},
				    {"z_livingroom", "com.ixterex.pack.free_backgrounds.bg.red_living_room"},
				    {"z_office", "com.ixterex.pack.free_backgrounds.bg.office_desk"}
				};

				// load background if one was specified
				sBackgroundID = !pre2_0locationToBackgroundIDMap.ContainsKey(set.image) ? 
						set.image : pre2_0locationToBackgroundIDMap[set.image];
			}

			// The handler is stored only when a background selector exists, and it replaces any
			// handler left by an earlier load.
			if (completionHandler != null)
			{
				StoryPrepared = completionHandler;
			}
		}
        // Blocks
		int id = 1;		
		
		// Each inner list becomes a child object named Block1, Block2 and so on, in order.
		// RefreshEventList runs after all of that block's items are attached.
		foreach (List<StoryBlockItem> direction in ps.direction)
		{
			GameObject blockObject = new GameObject("Block" + id++);
			StoryBlock storyBlock = blockObject.AddComponent<StoryBlock>();
			blockObject.transform.parent = storyObject.transform;
			foreach (StoryBlockItem sbi in direction)
			{
				sbi.AttachToBlock(blockObject);
			}
			storyBlock.RefreshEventList();
		}
		
        storyController.SetStory(storyObject.GetComponent<Story>());
		if (Store.AreLocalPacksLoaded)
		{
			DelayedStoryLoader();
		}
		else
		{
			// One handler waits, whatever the number of loads; it removes itself when it runs.
			Store.OwnedPacksInitialized -= DelayedStoryLoader;
			Store.OwnedPacksInitialized += DelayedStoryLoader;
		}
	}
	
	private static List<List<StoryBlockItem>> GetStoryDirection(Story story)
	{
		List<List<StoryBlockItem>> blocks = new List<List<StoryBlockItem>>();
		// One list per StoryBlock found under the story, each holding its events turned back into
		// items.
		StoryBlock[] storyBlocks = story.gameObject.GetComponentsInChildren<StoryBlock>();
		foreach (StoryBlock sb in storyBlocks)
		{
			
			List<StoryBlockItem> sbiList = new List<StoryBlockItem>();
			List<StoryEvent> events = sb.GetEvents();
			foreach (StoryEvent se in events)
			{
				sbiList.Add(se.GetBlockItem());
			}
			blocks.Add(sbiList);
		}
		return blocks;
	}
	
	private static void DelayedStoryLoader()
	{
		// Unsubscribes first so a later pack initialization does not run this load again.
		Store.OwnedPacksInitialized -= DelayedStoryLoader;
		StageController stage = UnityGate.GetAppState().GetStage();
		
		// setup character
		TransformValues actorValues = new TransformValues(sActor.position, sActor.rotation, sActor.scale);
		// Customizations are filtered down to unlocked parts before the character is set up.
		stage.SetActiveCharacterByName(sActor.asset, SanitizeCustomizations(sActor.customization), actorValues);
		
		GameObject currentCharacter = stage.GetActiveCharacter();
		FaceBlender actorFaceBlender = FaceBlender.Get(currentCharacter);
		actorFaceBlender.BobbleHeadScaling = sActor.headSize;
		
		if (!string.IsNullOrEmpty(sBackgroundID))
		{
			TextureSelector backgroundTextureSelector = stage.Background.GetBackgroundTextureSelector();
			if (backgroundTextureSelector == null)
			{
				// This path returns without calling the completion handler.
				UnityGate.ErrorLog("ERROR - failed to get background texture selector");
				return;
			}
			// Get the set out!!!
			backgroundTextureSelector.LoadFromBackgroundID(sBackgroundID, (s, bundle) => TriggerStoryPreparedEvent(), TriggerStoryPreparedEvent);
		}
		else
		{
			TriggerStoryPreparedEvent();
		}
	}
	
	private static Dictionary<string, string> SanitizeCustomizations(Dictionary<string, string> customizations)
	{	
		// strip out any old character customizations that are no longer present in the package
		Dictionary<string, bool> entitlements = GetPartEntitlements();
		// The loop reads the original while removing from a copy, which keeps the enumeration
		// valid.
		Dictionary<string, string> sanitizedCustomizations = new Dictionary<string, string>(customizations);
        foreach (KeyValuePair<string, string> kvp in customizations)
		{
            string partKey = kvp.Key;
            string partValue = kvp.Value;
            // A value's text before the first ':' is its alias. "skin-tone" is always kept; every
            // other part is dropped unless its alias is known and unlocked. Example: "hat" =
            // "cap:blue" is kept only if entitlements["cap"] is true.
            string[] result = partValue.Split(new char[] { ':' });
            string skuIdentifier = result[0];
            if (partKey != "skin-tone" &&
				(!entitlements.ContainsKey(skuIdentifier) || !entitlements[skuIdentifier]))
			{
                sanitizedCustomizations.Remove(partKey);
            }
		}
		return sanitizedCustomizations;
	}
	
	private static Dictionary<string, bool> GetPartEntitlements()
	{
		Dictionary<string, bool> entitlements = new Dictionary<string, bool>();	
		foreach (KeyValuePair<string, Entitlement> kvp in Store.AllEntitlements)
		{
			string key 		= kvp.Key;
			Entitlement ent = kvp.Value;
			// Only keys containing ".cz." count, and the alias is the second-to-last dot segment.
			// For example, "pack.cz.cap.item" gives "cap"; the first entitlement seen for an alias
			// wins.
			if (ent.Key.Contains(".cz."))
			{
				string[] pkgElem = ent.Key.Split(new char[] { '.' });
				string aliasName 		= pkgElem[pkgElem.Length - 2];
                if (!entitlements.ContainsKey(aliasName))
                {
                    entitlements.Add(aliasName, ent.IsUnlocked);
                }
			}
		}
		return entitlements;
	}			
	
	private static void TriggerStoryPreparedEvent()
	{
		if (StoryPrepared != null)
			StoryPrepared();
		StoryPrepared = null;
	}
}
