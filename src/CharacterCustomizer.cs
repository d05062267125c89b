/*
 * Manages a character's swappable body parts: each immediate child of the customization root is a
 * part node carrying CustomizationPartContents, and its loaded child is the chosen option,
 * instantiated from a Resources prefab and rebound to the character's own skeleton. Selection
 * paths (next part, set option, entitlements, a saved string dictionary) all go through
 * UnloadPartContents then LoadPartContents, followed by cloth and skin texture selection on every
 * CharacterPartCustomizer under the part. State shared across calls is the selected skin index,
 * the lazily built bone-name map, and a flag that limits prefab-load fallback to one retry.
 * GetCustomizations and SetCustomization round-trip the whole look as strings, and BakeMeshChanges
 * merges every skinned part into one atlased mesh.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Implementation of character customization standard
/// </summary>
[AddComponentMenu("Ixterex/Character/Customizer")]
public class CharacterCustomizer : MonoBehaviour
{
	#region Private members
	//enabled flag
	private bool _mEnabled = false;
	/// <summary>
	/// Index into skinColorPalette; passed to SelectSkinTexture on part customizers and reported as
	/// the "skin-tone" entry. Starts at 0.
	/// </summary>
	private int selectedSkinIndex;
	/// <summary>
	/// Bone name to character bone, filled once on the first RemapBones from the "master"
	/// hierarchy; bones added later are not seen.
	/// </summary>
	private Dictionary<string, Transform> mBoneMap;
	#endregion	// Private members
	
	/// <summary>
	/// Path for Transform.Find relative to this object, with '/' separating levels; the node it
	/// names holds one child per part, and its parent is the container reset while a prefab loads.
	/// </summary>
	public string customizationRootName = "Container/dst:geometry_gr";
	/// <summary>
	/// Prefix joined with part and option name to form the prefab path; any "Assets/Resources/" in
	/// the result is removed because Resources.Load wants a path inside a Resources folder.
	/// </summary>
	public string customizationPrefabPath = string.Empty;
	/// <summary>
	/// Each entry is one palette string read by CharacterPartCustomizer.ParsePalette; the list
	/// index is the skin tone index.
	/// </summary>
	public List<string> skinColorPalette = new List<string>();
	
	#region Public properties
	/// <summary>
	/// Cleared in Awake and OnDisable, so it reads false after each disable until a caller sets it.
	/// </summary>
	public bool mEnabled
	{
		get { return _mEnabled; }
		set { _mEnabled = value; }
	}
	#endregion	// Public properties
	
	/// <summary>
	/// Returns true if the gameobject has attached a CharacterCustomizer script.
	/// </summary>
	public static bool HasCustomization(GameObject go)
	{
		return (Get(go) != null);
	}
	
	/// <summary>
	/// If the gameobject has attached a CharacterCustomizer script will returns it, else will returns null.
	/// </summary>
	public static CharacterCustomizer Get(GameObject go)
	{
		// Looks the component up by its type name string; the as cast yields null when none is
		// attached.
		if(go != null) 
			return go.GetComponent("CharacterCustomizer") as CharacterCustomizer;
		return null;
	}

	public string GetPartName(GameObject part)
	{
		// Reports the part node enclosing the given object, e.g. the torso node for a mesh deep
		// inside its loaded option; empty when no ancestor has CustomizationPartContents.
		GameObject root = GetRootPart(part);
		if (root != null)
			return root.name;
		return string.Empty;
	}

	private void Awake()
	{
		mEnabled = false;
	}

	private void OnDisable()
	{
		mEnabled = false;
	}

	// Gathers all assocciated animation filters on all selected customization parts
	public List<string> GatherAnimationFilters(List<string> originalTags)
	{
		List<string> filters = new List<string>();
		// GetComponentsInChildren without includeInactive skips inactive objects, so hidden parts
		// add no filters; each part appends into the shared list.
		CharacterPartCustomizer[] parts = gameObject.GetComponentsInChildren<CharacterPartCustomizer>();
		foreach (CharacterPartCustomizer part in parts)
		{
			part.GatherAnimationFilters(originalTags, filters);
		}
		return filters;
	}

	public bool PartHasAnimationFilters(string partName)
	{
		// Only an immediate child of the customization root matches by name, and the whole subtree
		// below it is searched.
		GameObject part = GetCustomizationRootTransform().gameObject.FindImmediateChildWithName(partName);
		if (part != null)
		{
			CharacterPartCustomizer[] parts = part.GetComponentsInChildren<CharacterPartCustomizer>();
			foreach (CharacterPartCustomizer p in parts)
			{
				if (p.AnimationFilters.Count > 0)
					return true;
			}
		}
		return false;
	}

	private GameObject GetRootPart(GameObject subPart)
	{
		GameObject part = subPart;
		// Climbs from the object itself toward the scene root and stops at the first object
		// carrying CustomizationPartContents, which marks a part node; reaching the top without
		// one yields null.
		while(part != null && part.GetComponent<CustomizationPartContents>() == null)
		{
			Transform parent = part.transform.parent;
			if(parent != null)
				part = parent.gameObject;
			else
				part = null;
		}
        return part;
	}

	public void SelectNextPart(string partName)
	{
		// Resolves the name to the part node and delegates to the GameObject overload.
		Transform ccRoot = GetCustomizationRootTransform();
		GameObject part = ccRoot.gameObject.FindImmediateChildWithName(partName);
		SelectNextPart(part);
	}

	protected void SetParentActiveRecursively(GameObject rootPart, bool active)
	{
		// Starts with the object itself and continues through every ancestor, including this
		// character and anything above it, so an object made active is not left hidden by an
		// inactive parent.
		Transform parent = rootPart.transform;
		while (parent != null)
		{
			parent.gameObject.SetActive(active);
			parent = parent.parent;
		}
	}

	protected string ActivateNextCompatiblePart(GameObject rootPart)
	{
		GameObject active = null;

		// Only a part node with CustomizationPartContents can advance; otherwise nothing is loaded
		// and active stays null.
		CustomizationPartContents part = rootPart.GetComponent<CustomizationPartContents>();
		if (part != null)
		{
			string next = part.GetNextOptionName();
			// A different, non-empty option replaces the loaded one; otherwise the already loaded
			// child of that name is kept without a reload.
			if (next != part.currentSelection && next != string.Empty)
			{
				UnloadPartContents(rootPart);
				active = LoadPartContents(rootPart, next);
			}
			else
			{
				active = rootPart.FindImmediateChildWithName(next);
			}
		}
		// The chosen option starts with its hotspot hidden, cloth texture 0 and the current skin
		// tone.
		SetDefaultTexturesForOption(active);
		return rootPart.name;
	}

	private void SetDefaultTexturesForOption(GameObject part)
	{
		// No option is loaded when the next option is empty or its prefab failed to load.
		if (part == null)
			return;
		GameObject go = FindHotSpot(part);
		if (go != null)
			go.SetActive(false);
		// Every customizer under the option gets the same reset, so multi-mesh options stay
		// matched.
		CharacterPartCustomizer[] parts = part.GetComponentsInChildren<CharacterPartCustomizer>();
		foreach (CharacterPartCustomizer p in parts)
		{
			p.SelectClothTexture(0);
			p.SelectSkinTexture(selectedSkinIndex);
		}
	}
	
	protected GameObject FindHotSpot(GameObject part)
	{
		// Depth-first: each child is tested by name suffix before its own subtree is searched, and
		// the first match wins; the passed object itself is never tested.
		foreach (Transform sub in part.transform)
		{
			if (sub.name.EndsWith("hotspot"))
				return sub.gameObject;
			GameObject h = FindHotSpot(sub.gameObject);
			if (h != null)
				return h;
		}
		return null;
	}

	public string SelectNextPart(GameObject part)
	{
		// Each call advances one step in a cycle: show the hotspot, or hide it and move to the
		// next cloth texture, or past the last texture reset to texture 0 and load the next
		// option. Example with a hotspot and 3 textures: clicks give hotspot on; off plus texture
		// 1; on; off plus texture 2; on; off plus texture 0 and the next option.
		GameObject rootPart = GetRootPart(part);
		GameObject hotSpot = FindHotSpot(rootPart);
		if (hotSpot != null)
		{
			if (!hotSpot.activeSelf)
			{
				hotSpot.SetActive(true);
				return rootPart.name;
			}
			else
				hotSpot.SetActive(false);
		}
		
		CharacterPartCustomizer[] parts = rootPart.GetComponentsInChildren<CharacterPartCustomizer>();
		int selected = 0;
		if (parts.Length > 0)
		{
			// The first customizer's index stands for the whole part; all customizers are then set
			// to the same value.
			selected = parts[0].GetSelectedClothTextureIndex();
			if (selected < (parts[0].GetClothTextureCount() - 1))
			{
				foreach (CharacterPartCustomizer p in parts)
				{
					p.SelectClothTexture(selected + 1);
				}
				return rootPart.name;
			}
			else
			{
				foreach (CharacterPartCustomizer p in parts)
				{
					p.SelectClothTexture(0);
				}
			}
		}
		// Reached when the part has no customizers, or when the textures wrapped back to 0.
		return ActivateNextCompatiblePart(rootPart);
	}
	
	public int GetSelectedSkinToneIndex()
	{
		return selectedSkinIndex;
	}
	
	public int GetSkinToneCount()
	{
		return skinColorPalette.Count;
	}
	
	public List<Color> GetSkinTonePalette(int index)
	{
		// Parsed on every call; an index outside the list throws ArgumentOutOfRangeException.
		return CharacterPartCustomizer.ParsePalette(skinColorPalette[index]);
	}

	public void SelectSkinTone(int index)
	{
		// The same index is a no-op, so newly loaded parts are not re-skinned here;
		// SetCustomization calls ApplySkinTone itself for that.
		if (selectedSkinIndex != index)
		{
			selectedSkinIndex = index;
			ApplySkinTone(this.gameObject);
		}
	}
	
	private void ApplySkinTone(GameObject part)
	{
		if (part == null)
			part = gameObject;
		// Find all clothing parts and skin them
		CharacterPartCustomizer[] parts = part.GetComponentsInChildren<CharacterPartCustomizer>();
		foreach (CharacterPartCustomizer p in parts)
		{
			p.SelectSkinTexture(selectedSkinIndex);
		}
	}	
	
	private void SelectDefaultForPart(GameObject partObject)
	{
		if(partObject != null)
		{
			// Clears the loaded option first, then loads the default; if that load yields null,
			// the part stays empty and SetDefaultTexturesForOption returns at once.
			UnloadPartContents(partObject);
			CustomizationPartContents partContents = partObject.GetComponent<CustomizationPartContents>();
			if (partContents != null)
			{
				GameObject defaultActive = LoadPartContents(partObject, partContents.GetDefaultOption());
				SetDefaultTexturesForOption(defaultActive);
			}
		}
	}
	
	private void SelectDefaultForPart(string part)
	{
		Transform ccRoot = GetCustomizationRootTransform();
		if(ccRoot != null)
		{
			SelectDefaultForPart(ccRoot.gameObject.FindImmediateChildWithName(part));
		}
	}
	
	public void SelectDefaultConfig()
	{
		Transform ccRoot = GetCustomizationRootTransform();
		if (ccRoot != null)
		{
			foreach (Transform child in ccRoot)
			{
				// Each part node gets its default option with the current skin index; skin tone 0
				// is then applied to all parts if the index was different.
				SelectDefaultForPart(child.gameObject);
			}
			SelectSkinTone(0);
		}
		else
		{
			UnityGate.DebugLog("Unable to find cc root:" + customizationRootName);
		}
	}
	
	public List<string> GetCustomizableParts()
	{
		Transform ccRoot = GetCustomizationRootTransform();
		List<string> parts = new List<string>();
		if (ccRoot != null)
		{
			foreach (Transform child in ccRoot)
			{
				// Child names can repeat; each name is listed once, in hierarchy order.
				if (parts.Contains (child.gameObject.name) == false)
					parts.Add (child.gameObject.name);
			}
		}
		return parts;
	}
	
	
	public List<string> GetCustomizablePartOptions(string partName)
	{
		Transform ccRoot = GetCustomizationRootTransform();
		List<string> options = new List<string>();
		if (ccRoot != null)
		{
			GameObject partNode = ccRoot.gameObject.FindImmediateChildWithName(partName);
			CustomizationPartContents contents = partNode.GetComponent<CustomizationPartContents>();
			// Returns a copy of optionsList, so changes to the result do not touch the part.
			options.AddRange(contents.optionsList);
		}
		return options;
	}
	
	public void SetPartOption(string partName, string optionName)
	{
		GameObject partObject = FindBodyPartObject(partName);
		CustomizationPartContents part = partObject.GetComponent<CustomizationPartContents>();
		// Try and avoid a reload
		if (part.currentSelection != optionName)
		{
			// Only a different option name reloads; an unchanged one keeps the loaded instance and
			// its textures.
			UnloadPartContents(partObject);
			LoadPartContents(partObject, optionName);
		}
	}
	
	public List<string> GetCurrentOptionColors(string partName) 
	{
		List<string> colors = new List<string>();
		GameObject partObject = FindBodyPartObject(partName);
		// Assume some colors
		CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
		if (customizers.Length > 0)
		{
			// Texture names of the first customizer stand for the part; the list stays empty when
			// the part has none.
			colors.AddRange(customizers[0].GetClothTextureNames());
		}
		return colors;
	}
	
	public string GetCurrentOptionSelectedColor(string partName)
	{
		GameObject partObject = FindBodyPartObject(partName);
		// Assume some colors
		CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
		if (customizers.Length > 0)
		{
			return customizers[0].GetSelectedClothTextureName();
		}
		return string.Empty;
	}
	
	public void SetCurrentOptionSelectedColor(string partName, string colorName)
	{
		GameObject partObject = FindBodyPartObject(partName);
		// Assume some colors
		CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
		// Every customizer under the part is set by name, so multi-mesh options change together.
		foreach (CharacterPartCustomizer customizer in customizers)
		{
			customizer.SelectClothTextureByName(colorName);
		}
	}
	
	public List<Color> GetCurrentOptionColorPalette(string partName, string colorName)
	{
		List<Color> colors = new List<Color>();
		GameObject partObject = FindBodyPartObject(partName);
		CustomizationPartContents contents = partObject.GetComponent<CustomizationPartContents>();
		if (contents != null)
		{
			CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
			if (customizers.Length > 0)
			{
				// Palette comes from the first customizer; the result stays empty when the part
				// has no CustomizationPartContents or no customizer.
				colors = customizers[0].GetColorPaletteByName(colorName);
			}
		}
		return colors;
	}
	
	public List<Color> GetColorOptionPalette(CharacterPartEntitlement ent)
	{
		List<Color> colors = new List<Color>();
		GameObject partObject = FindBodyPartObject(ent.Bodypart);
		CustomizationPartContents contents = partObject.GetComponent<CustomizationPartContents>();
		// Only the currently loaded option is asked; an entitlement for another option gets an
		// empty list.
		if (contents != null && contents.currentSelection == ent.Option)
		{
			CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
			if (customizers.Length > 0)
			{
				colors = customizers[0].GetColorPaletteByName(ent.Color);
			}
		}
		return colors;
	}
	
	public void AddSkinPalette(string skinPalette)
	{
		skinColorPalette.Add(skinPalette);
	}
	
    private GameObject FindBodyPartObject(string partName)
    {
        Transform ccRoot = GetCustomizationRootTransform();
		if (ccRoot != null)
		{
			return ccRoot.gameObject.FindImmediateChildWithName(partName);
		}
		return null;
	}
    
	public Dictionary<string, string> GetCustomizations()
	{
		Dictionary<string, string> customizations = new Dictionary<string, string>();
		Transform ccRoot = GetCustomizationRootTransform();
		// Skin tone goes in first under "skin-tone" as its index, e.g. "2".
		customizations.Add("skin-tone", string.Empty + selectedSkinIndex);
		// Cull the list based on what we have active...
		if(ccRoot != null)
		{
			foreach (Transform child in ccRoot)
			{
				if (child.gameObject.activeSelf)
				{
					CustomizationPartContents contents = child.GetComponent<CustomizationPartContents>();
					string optionColor = contents.currentSelection;
					GameObject hot = FindHotSpot(child.gameObject);
					bool hotActive = false;
					if (hot != null)
						hotActive = hot.activeSelf;
					// Value is option:hotspot:texture, e.g. "shirt_a:True:red"; the bool prints as
					// True or False, which bool.Parse in SetCustomization reads back, and a part
					// with no customizers ends in ":0".
					optionColor = optionColor + ":" + hotActive;
					CharacterPartCustomizer[] parts = child.gameObject.GetComponentsInChildren<CharacterPartCustomizer>();
					if (parts.Length > 0)
					{
						optionColor = optionColor + ":" + parts[0].GetSelectedClothTextureName();
					}
					else
					{
						optionColor = optionColor + ":0";
					}
					
					// Indexer assignment lets a repeated child name overwrite the earlier entry
					// instead of throwing.
					customizations[child.gameObject.name] = optionColor;
				}
			}
		}
		return customizations;
	}
	
	// Bakes everything into a single mesh that acts as an indicator that export customization is necessary...
	public void BakeMeshChanges()
	{
		// Every SkinnedMeshRenderer under the customization root is merged into one renderer added
		// to the root itself, with one atlas texture and one material, and the source objects are
		// destroyed.
		GameObject ccroot = GetCustomizationRootTransform().gameObject;
		SkinnedMeshRenderer[] renderers = ccroot.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		// for each mesh, combine the bones into a single collection...
		List<Transform> bones = new List<Transform>();
		List<BoneWeight> weights = new List<BoneWeight>();
		List<CombineInstance> instances = new List<CombineInstance>();
		List<Texture2D> textures = new List<Texture2D>();
		
		int numberOfSubMeshes = 0;
		foreach (SkinnedMeshRenderer smr in renderers)
		{
			// Sizes subMeshIndexes; its first renderers.Length slots then hold each renderer's
			// vertex count.
			numberOfSubMeshes += smr.sharedMesh.subMeshCount;
		}
		
		int[] subMeshIndexes = new int[numberOfSubMeshes];
		int boneOffset = 0;
		for (int si = 0; si < renderers.Length; si++)
		{
			SkinnedMeshRenderer smr = renderers[si];
			
			BoneWeight[] smrWeights = smr.sharedMesh.boneWeights;
			for (int wi = 0; wi < smrWeights.Length; wi++)
			{
				BoneWeight newWeight = smrWeights[wi];
				// Each renderer's bones are appended after those of earlier renderers, so its
				// weight indices shift by the bones already added. Example: the first renderer has
				// 20 bones, so the second renderer's index 3 becomes 23.
				newWeight.boneIndex0 += boneOffset;
				newWeight.boneIndex1 += boneOffset;
				newWeight.boneIndex2 += boneOffset;
				newWeight.boneIndex3 += boneOffset;
				weights.Add(newWeight);
			}
			boneOffset += smr.bones.Length;
			foreach (Transform t in smr.bones)
			{
				bones.Add(t);
			}
			// Renderers without a main texture add a blank one, so every vertex block keeps its own
			// atlas rect.
			if (smr.material.mainTexture != null)
			{
				textures.Add(smr.renderer.material.mainTexture as Texture2D);
			}
			else
			{
				textures.Add(new Texture2D(1, 1));
			}
			CombineInstance instance = new CombineInstance();
			instance.mesh = smr.sharedMesh;
			// Vertex count of this renderer, used below to find where its block of the combined
			// vertices ends.
			subMeshIndexes[si] = instance.mesh.vertexCount;
			// Vertices go into the combined renderer's space, which its bind poses map back out of.
			instance.transform = ccroot.transform.worldToLocalMatrix * smr.transform.localToWorldMatrix;
			instances.Add(instance);
			
			// Destroy is deferred to the end of the frame, so the meshes and bones read here stay
			// usable for the rest of this method.
			GameObject.Destroy(smr.gameObject);
		}
		
		List <Matrix4x4> bindPoses = new List<Matrix4x4>();
		for (int bi = 0; bi < bones.Count; bi++)
		{
			// There is one bind pose per appended bone, in the same order as the bone array, so
			// the weight indices line up with both: the bone's world-to-local times the combined
			// renderer's local-to-world.
			bindPoses.Add(bones[bi].worldToLocalMatrix * ccroot.transform.localToWorldMatrix);
		}
		
		SkinnedMeshRenderer newMesh = ccroot.AddComponent<SkinnedMeshRenderer>();
		newMesh.sharedMesh = new Mesh();
		// Submeshes are merged and transforms applied, so vertices come out in the space of the
		// combined renderer.
		newMesh.sharedMesh.CombineMeshes(instances.ToArray(), true, true);
		
		// PackTextures grows the atlas to fit and returns one rect per input texture, in input
		// order, in 0..1 UV units; padding is 0.
		Texture2D atlas = new Texture2D(128, 128);
		Rect[] rects = atlas.PackTextures(textures.ToArray(), 0);
		
		// UVs of the combined mesh, in the same vertex order the renderers were combined in.
		Vector2[] oldUv = newMesh.sharedMesh.uv;
		Vector2[] newUv = new Vector2[oldUv.Length];
		// indexes now need to be added for sub-mesh...
		// indexes are a tuple of original mesh id, and new location in the index buffer...
		int oldMeshIndex = 0;
		int newIndex = 0;

		// Vertices are walked in combine order; each vertex takes the atlas rect of the renderer
		// whose block it falls in. Example: with blocks of 100 and 50 vertices, vertices 0..99
		// use rect 0 and the rest use rect 1.
		for (int i = 0; i < newUv.Length; i++)
		{
			newUv[i].x = Mathf.Lerp(rects[oldMeshIndex].xMin, rects[oldMeshIndex].xMax, oldUv[i].x);
			newUv[i].y = Mathf.Lerp(rects[oldMeshIndex].yMin, rects[oldMeshIndex].yMax, oldUv[i].y);
			// The block index moves on once the next vertex reaches the running vertex total, e.g.
			// after i = 99 when the first block has 100 vertices.
			if (i + 1 >= (subMeshIndexes[oldMeshIndex] + newIndex))
			{
				newIndex += subMeshIndexes[oldMeshIndex];
				oldMeshIndex++;
			}
		}
		// One material sampling the atlas serves the single merged submesh.
		Material newMat = new Material(Shader.Find("Diffuse"));
		newMat.mainTexture = atlas;
		newMesh.sharedMesh.uv = newUv;
		newMesh.sharedMaterial = newMat;
		// Bones, weights and bind poses all follow the combined order built above and must keep
		// the same order for indices to match.
		newMesh.bones = bones.ToArray();
		newMesh.sharedMesh.boneWeights = weights.ToArray();
		newMesh.sharedMesh.bindposes = bindPoses.ToArray();
		// Bounds are recomputed from the combined vertices.
		newMesh.sharedMesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Sets all customizations at once. Customizations consits of:
	/// an option with 2 parameters:
	///     int,string: IntToString function number followed by a string value of coresponding optionsList entry. 
	/// a skin-tone, followed by an int value of the currently selected skin tone index.
	/// </summary>
	public void SetCustomization(Dictionary<string, string> values)
	{
		// Used to hide every part node once, on the first part entry, so parts not named in values
		// stay hidden unless defaulted below.
		bool firstOption = true;
		// Parts still in this list after the loop had no successful entry and get their default
		// option.
		List<string> partsList = GetCustomizableParts();
		bool skinToneSelected = false;
		foreach (KeyValuePair<string, string> kvp in values)
		{
			string part = kvp.Key;
			string optionColor = kvp.Value;
			// One field is the option only; two are option and texture; three or more are option,
			// hotspot flag and last-field texture. Example "shirt_a:True:red" gives option
			// shirt_a, hotspot on, texture red. A skin-tone value must be a single integer field
			// or it is ignored; int.Parse and bool.Parse throw on text they cannot read.
			string[] split = optionColor.Split(':');
			string color = string.Empty;
			bool hotSpotActive = false;
			string option = split[0];
			if (part == "skin-tone")
			{
				if (split.Length == 1)
				{
					int index = int.Parse(split[0]);
					SelectSkinTone(index);
					skinToneSelected = true;
				}
			}
			else
			{
				if (split.Length > 1)
				{
					if (split.Length > 2)
					{
						hotSpotActive = bool.Parse(split[1]);
					}
					color = split[split.Length - 1];
				}

				if (firstOption)
				{
					// hide any objects we do not know about in the options
					Transform ccRoot = GetCustomizationRootTransform();
					if (ccRoot != null)
					{
						foreach (Transform child in ccRoot)
						{
							child.gameObject.SetActive(false);
						}
					}
					firstOption = false;
				}
				// A failed activation leaves the part in partsList to be defaulted.
				if (ActivatePartOption(part, option, color, hotSpotActive))
				{
					partsList.Remove(part);
				}
			}
		}
		// Default the parts not present...
		foreach (string withoutOption in partsList)
		{
			// Defaults become visible again because LoadPartContents activates the new object and
			// all its ancestors.
			SelectDefaultForPart(withoutOption);
		}
		if (skinToneSelected == false)
		{
			SelectSkinTone(0);
		}
		// Applied unconditionally: SelectSkinTone does nothing when the index is unchanged, and
		// parts activated before a later skin-tone entry used the older index.
		ApplySkinTone(this.gameObject);
	}
	
	private bool ActivatePartOption(string part, string optionName, string textureName, bool activateHotSpot)
	{
		Transform ccRoot = GetCustomizationRootTransform();
		GameObject partObject = ccRoot.gameObject.FindImmediateChildWithName(part);
		if (partObject == null)
			return false;
		// An already loaded child with that name is reused; otherwise the part is emptied and the
		// option loaded, whose fallback may load a different option.
		GameObject option = partObject.FindImmediateChildWithName(optionName);
		if (option == null)
		{
			UnloadPartContents(partObject);
			option = LoadPartContents(partObject, optionName);
		}
		if (option != null)
		{
			// Re-shows the part, which SetCustomization may have hidden, and every ancestor.
			partObject.SetActive(true);
			SetParentActiveRecursively(partObject, true);
			CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();
			foreach (CharacterPartCustomizer c in customizers)
			{
				c.SelectClothTextureByName(textureName);
				c.SelectSkinTexture(selectedSkinIndex);
			}
			GameObject hot = FindHotSpot(partObject);
			if (hot != null)
			{
				// Hotspot state is set exactly as requested, on or off.
				hot.SetActive(activateHotSpot);
			}
			return true;
		}
		return false;
	}

	public void ResetCustomizationContent()
    {
		Transform ccRoot = GetCustomizationRootTransform();
		// Only the option lists are cleared; loaded children and currentSelection are kept, so
		// AddCustomizationPart can refill the lists around the current look.
		foreach (Transform part in ccRoot)
		{
			CustomizationPartContents contentContainer = part.GetComponent<CustomizationPartContents>();
			if (contentContainer != null)
			{
				contentContainer.optionsList = new List<string>();
			}
		}
	}

	public void AddCustomizationPart(string partName, string optionName, bool setAsDefault = false)
	{
		Transform ccRoot = GetCustomizationRootTransform();
		GameObject contentContainer = ccRoot.gameObject.FindImmediateChildWithName(partName);
		if (contentContainer == null)
		{
			// Create the new node
			contentContainer = new GameObject();
			contentContainer.name = partName;
			// The new node becomes a part node that the lookups and loaders find by name.
			contentContainer.transform.parent = ccRoot;
			contentContainer.AddComponent<CustomizationPartContents>();
		}
		CustomizationPartContents partContents = contentContainer.GetComponent<CustomizationPartContents>();
		// Options are appended without a duplicate check.
		partContents.optionsList.Add(optionName);
		if (setAsDefault)
		{
			partContents.defaultSelection = optionName;
		}
	}
	
	private Transform GetCustomizationRootTransform()
	{
		// Resolved on every call, so moving or renaming the node takes effect at once; null when
		// the path matches nothing.
		return this.transform.Find(customizationRootName);
	}

	private void UnloadPartContents(GameObject selectedPart)
	{
		// Remove all children from this object...
		for (int i = selectedPart.transform.childCount - 1; i >= 0; i--)
		{
			// Children are taken from the last index down because detaching each one shrinks
			// childCount and shifts later indices.
			Transform child = selectedPart.transform.GetChild(i);
			child.parent = null;
			DestroyImmediate(child.gameObject);
		}
		CustomizationPartContents cpc = selectedPart.GetComponent<CustomizationPartContents>();
		// Clearing currentSelection lets SetPartOption and ActivateNextCompatiblePart treat the
		// part as empty.
		cpc.currentSelection = string.Empty;
	}
	/// <summary>
	/// Limits fallback to one extra attempt: the first failure sets it and retries, a failure while
	/// it is set gives up. It is cleared only by a successful load, so after a chain that fails
	/// entirely, the next failed load of any part does not retry.
	/// </summary>
	private bool lastPrefabWasNull = false;
	
	private GameObject LoadPartContents(GameObject selectedPart, string optionName)
	{
		// Reset the root transform so it does not affect the instance position
		GameObject root = GetCustomizationRootTransform().parent.gameObject;
		Vector3 tempPosition = new Vector3();
		Quaternion tempOrientation = new Quaternion();
		Vector3 tempScale = new Vector3(1, 1, 1);
		if (root != null)
		{
			tempPosition = root.transform.position;
			tempOrientation = root.transform.rotation;
			tempScale = root.transform.localScale;
			
			// With the container at origin, identity rotation and unit scale, parenting the
			// instance below, which keeps its world pose, leaves its local pose independent of
			// where the character stands.
			root.transform.position = new Vector3(0, 0, 0);
			root.transform.rotation = new Quaternion(0, 0, 0, 1);
			root.transform.localScale = new Vector3(1, 1, 1);
		}

		// Example: prefix "Assets/Resources/Parts/", part "torso", option "shirt_a" gives
		// "Parts/torso/shirt_a" after the replace.
		string prefabPath = customizationPrefabPath+(selectedPart.name) + "/" + optionName;
		prefabPath = prefabPath.Replace("Assets/Resources/", string.Empty);
		GameObject go = Resources.Load(prefabPath) as GameObject;
		if(go == null) 
		{
			if (root != null)
			{
				// reset because we are not instantiating below
				root.transform.position = tempPosition;
				root.transform.rotation = tempOrientation;
				root.transform.localScale = tempScale;
			}	
			
			// On the first failure, an option name containing "01_option" is retried with "option"
			// in its place, else the part's default option is retried; only parts with a non-empty
			// option list retry at all.
			if (lastPrefabWasNull == false)
			{
				lastPrefabWasNull = true;
				// If we can not load the options to prefab, try loading the default... 
				CustomizationPartContents contents = selectedPart.GetComponent<CustomizationPartContents>();
				if (contents != null)
				{
					Debug.LogWarning("CharacterCustomizer: unable to load prefab at path: "+prefabPath+" will try to load default");
					if (contents.optionsList.Count > 0)
					{
						if (optionName.Contains("01_option"))
						{
							optionName = optionName.Replace("01_option", "option");
							return LoadPartContents(selectedPart, optionName);
						}
						return LoadPartContents(selectedPart, contents.GetDefaultOption());
					}
				}
			}
			Debug.LogWarning("CharacterCustomizer: unable to load prefab at path: "+prefabPath+" default loading failed.");
			return null;
		}
		// A success re-arms the single retry for the next failure.
		lastPrefabWasNull = false;

		GameObject newObj = GameObject.Instantiate(go) as GameObject;
		// Parenting keeps the world pose; scale is then forced to 1 and the instance is named
		// after the option so FindImmediateChildWithName can find it later.
		newObj.transform.parent = selectedPart.transform;
		newObj.name = optionName;
		newObj.transform.localScale = new Vector3(1, 1, 1);
		newObj.SetActive(true);
		SetParentActiveRecursively(newObj, true);
		CustomizationPartContents partContents = selectedPart.GetComponent<CustomizationPartContents>();
		// Records the option that actually loaded, which after a fallback differs from the name
		// first asked for.
		partContents.currentSelection = optionName;
		CharacterPartCustomizer[] parts = newObj.GetComponentsInChildren<CharacterPartCustomizer>();
		foreach (CharacterPartCustomizer cpc in parts)
		{
			SkinnedMeshRenderer smr = cpc.gameObject.GetComponent<SkinnedMeshRenderer>();
			if (smr != null)
			{
				// Remapping here...
				RemapBones(smr, cpc.MeshBoneNames);
				// Keeps bounds recomputed every frame, as the mesh now follows bones outside its
				// own prefab.
				smr.updateWhenOffscreen = true;
			}
		}
		// Re-enable rendering...
		newObj.SetActive(true);
		SetParentActiveRecursively(newObj, true);

		if (root != null)
		{
			root.transform.position = tempPosition;
			root.transform.rotation = tempOrientation;
			root.transform.localScale = tempScale;
		}

		return newObj;
    }
	
	private void CreateBoneMap()
	{
		mBoneMap = new Dictionary<string, Transform>();
		// Bones come from the "master" child of this object, which must be an immediate child.
		GameObject ob = gameObject.FindImmediateChildWithName("master");

		FillBoneMap(ob.transform);
	}

	void FillBoneMap(Transform bone)
	{
		// Dictionary.Add throws ArgumentException on a repeated bone name, so names under master
		// must be unique.
		mBoneMap.Add (bone.name, bone);

		foreach (Transform child in bone)
		{
			FillBoneMap(child);
		}
	}

	void RemapBones(SkinnedMeshRenderer smr, List<string> MeshBoneNames)
	{
		Transform[] trans = new Transform[MeshBoneNames.Count];
		if (mBoneMap == null)
		{
			CreateBoneMap();
		}
		for (int i=0; i < MeshBoneNames.Count; i++)
		{
			// Bones are placed in MeshBoneNames order, which must match the mesh's weight indices;
			// a name missing from the map throws KeyNotFoundException.
			trans[i] = mBoneMap[MeshBoneNames[i]];
		}

		smr.bones = trans;
	}



	///Fielded by the store when a character part with is bought
	public void ApplyEntitlement(CharacterPartEntitlement entitlement)
	{
		// Already applied entitlements are skipped, so no reload or texture reset happens for
		// them.
		if(!IsEntitlementApplied(entitlement))
		{	
			ActivatePartOption(entitlement.Bodypart,entitlement.Option,entitlement.Color,entitlement.Hotspot);
		}
	}

	/// Check if an entitlement is currently applied
	public bool IsEntitlementApplied(CharacterPartEntitlement entitlement)
	{
		Transform ccRoot = GetCustomizationRootTransform();
		GameObject partObject = ccRoot.gameObject.FindImmediateChildWithName(entitlement.Bodypart);
		// Applied means the option child is loaded under the part and the first customizer shows
		// the entitlement's color; the hotspot is not compared.
		GameObject option = partObject.FindImmediateChildWithName(entitlement.Option);
		if(option == null)
			return false;
		
		CharacterPartCustomizer[] customizers = partObject.GetComponentsInChildren<CharacterPartCustomizer>();

		if(customizers[0].GetSelectedClothTextureName() != entitlement.Color)
			return false;

		return true;
	}
}
