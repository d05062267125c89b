/*
 * A Unity component that customizes a character part by swapping the main texture on its
 * renderer's materials and reading back which listed texture is active. When any skin textures are
 * listed, material slot 0 holds skin and slot 1 holds cloth; otherwise cloth uses slot 0. Cloth
 * textures are identified by a color segment taken from their names, and that segment drives
 * lookup by name, the uniqueness check and palette lookup in OptionColorsAsString at the same
 * index. In play mode the renderer's per-instance materials are edited, in the editor its shared
 * materials. GatherAnimationFilters separately derives extra tags from dash-joined filter strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Ixterex/Character/CharacterPartCustomizer")]
public class CharacterPartCustomizer : MonoBehaviour
{
    //-------------------------------------
    // Serialized
    //-------------------------------------
    // Contains inputs that won't necessarily be used: For example, a skin can be green, 
    // And a shirt can be green, but you only need one copy of the green texture.
    public List<Texture2D> ClothTextures;
    public List<Texture2D> SkinTextures;
    public List<string> MeshBoneNames;
    public List<string> AnimationFilters;
    public List<string> OptionColorsAsString; // in the form “r,g,b|r,g,b|r,g,b”

    public CharacterPartCustomizer()
    {
        ClothTextures = new List<Texture2D>();
        OptionColorsAsString = new List<string>();
        SkinTextures = new List<Texture2D>();
        AnimationFilters = new List<string>();
    }

    public int GetClothTextureCount()
    {
        return ClothTextures.Count;
    }

    public void SelectClothTexture(int index)
    {
        if (GetClothTextureCount() > 0 && index >= 0 && index < ClothTextures.Count)
        {
            // Skin takes material slot 0 whenever skin textures are listed, which pushes the cloth
            // material to slot 1.
            int clothMaterialIndex = GetSkinTextureCount() > 0 ? 1 : 0;
            // Outside play mode the shared material is edited; in play mode renderer.materials
            // gives this renderer its own material instances, so the change stays on this object.
            if (!Application.isPlaying)
            {
                gameObject.renderer.sharedMaterials[clothMaterialIndex].mainTexture = ClothTextures[index];
            }
            else
            {
                gameObject.renderer.materials[clothMaterialIndex].mainTexture = ClothTextures[index];
            }
        }
    }

    public string GetSelectedClothTextureName()
    {
        int index = GetSelectedClothTextureIndex();
        // If no texture is recognised as selected, fall back to the first one
        if (index == -1) 
        {
            index = 0;
        }

        string selectedTextureName = string.Empty;
        if (ClothTextures[index] != null)
        {
            selectedTextureName = ClothTextures[index].name;
        }
        else
        {
            Debug.LogError("Textures are null. Did we unload that object?:" + gameObject.name);
        }

        // The caller gets only the color segment of the texture name, not the full name, or the
        // whole name when it has no such segment.
        string color = GetColorFromTextureName(selectedTextureName);

        return color;
    }

    /// <summary>
    /// Entries are separated by '|' and each needs exactly three comma-separated integers on a
    /// 0-255 scale; "255,0,0|0,0,0" gives red and black. Entries with any other number of parts are
    /// skipped, and a non-numeric part makes int.Parse throw.
    /// </summary>
    public static List<Color> ParsePalette(string paletteStr)
    {
        List<Color> parsedColors = new List<Color>();
        string[] colors = paletteStr.Split('|');
        foreach (string c in colors)
        {
            string[] rgb = c.Split(',');
            if (rgb.Length == 3)
            {
                parsedColors.Add(new Color(int.Parse(rgb[0]) / 255.0f, int.Parse(rgb[1]) / 255.0f, int.Parse(rgb[2]) / 255.0f));
            }
        }
        return parsedColors;
    }

    public List<Color> GetColorPalette(int index)
    {
        return ParsePalette(OptionColorsAsString[index]);
    }
   
    public List<Color> GetColorPaletteByName(string name)
    {
        // The cloth texture index is reused as the palette index, so OptionColorsAsString entries
        // are expected in the same order as ClothTextures; an unmatched name falls back to palette
        // 0.
        int index = GetClothTextureIndexByName(name);
        return GetColorPalette(index);
    }

    /// <summary>
    /// Compares the color segment of each texture name, not the full name, and returns 0 both on a
    /// miss and when a null entry comes before a match, so a miss looks the same as the first
    /// texture.
    /// </summary>
    public int GetClothTextureIndexByName(string name)
    {
        for (int i = 0; i < ClothTextures.Count; i++)
        {
            if (ClothTextures[i] == null)
            {
                Debug.LogError("Textures are null. Did we unload that object?:" + gameObject.name);
                return 0;
            }
            string textureColorStr = GetColorFromTextureName(ClothTextures[i].name);
            if (textureColorStr == name)
            {
                return i;
            }
        }
        // If we didn't find it, return default
        return 0;
    }

    public void SelectClothTextureByName(string name)
    {
        int index = GetClothTextureIndexByName(name);
        SelectClothTexture(index);
    }

    public List<string> GetClothTextureNames()
    {
        List<string> names = new List<string>();
        foreach (Texture2D t in ClothTextures)
        {
            names.Add(GetColorFromTextureName(t.name));
        }
        return names;
    }

    public void AddClothTexture(Texture2D t)
    {
        // Duplicates are detected by reference, so the same texture asset is never listed twice.
        if (!ClothTextures.Contains(t))
        {
            ClothTextures.Add(t);
        }
    }

    /// <summary>
    /// Fails on the first cloth texture whose color segment repeats an earlier one, because lookup
    /// by name would only ever reach the earlier texture.
    /// </summary>
    public bool ValidateTextureNames()
    {
        List<string> colors = new List<string>();

        for (int i = 0; i < ClothTextures.Count; i++)
        {
            string name = GetColorFromTextureName(ClothTextures[i].name);
            if (colors.Contains(name))
            {
                Debug.LogError(string.Format("Texture named {0} uses color {1} which is not unique", ClothTextures[i].name, name));
                return false;
            }
            colors.Add(name);
        }
        return true;
    }

    /// <summary>
    /// Matches by reference against the cloth material's current main texture; mainTexture is only
    /// compared when the material has a _MainTex property.
    /// </summary>
    public int GetSelectedClothTextureIndex()
    {
        if (GetClothTextureCount() == 0)
        {
            return -1;
        }

        Material material = null;
        int clothMaterialIndex = GetSkinTextureCount() > 0 ? 1 : 0;
        if (Application.isPlaying)
        {
            material = gameObject.renderer.materials[clothMaterialIndex];
        }
        else
        {
            material = gameObject.renderer.sharedMaterials[clothMaterialIndex];
        }

        for (int i = 0; i < ClothTextures.Count; i++)
        {
            if (material.HasProperty("_MainTex") && ClothTextures[i] == material.mainTexture)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetSkinTextureCount()
    {
        return SkinTextures.Count;
    }

    /// <summary>
    /// Skin always lives in material slot 0; an out-of-range index leaves the texture unchanged.
    /// </summary>
    public void SelectSkinTexture(int index)
    {
        if (GetSkinTextureCount() > 0)
        {
            Material material = null;
            if (Application.isPlaying)
            {
                material = gameObject.renderer.materials[0];
            }
            else
            {
                material = gameObject.renderer.sharedMaterials[0];
            }

            if (index >= 0 && index < SkinTextures.Count)
            {
                material.mainTexture = SkinTextures[index];
            }
        }
    }

    public void AddSkinTexture(Texture2D t)
    {
        if (!SkinTextures.Contains(t))
        {
            SkinTextures.Add(t);
        }
    }
    /// <summary>
    /// Mirrors the cloth lookup on slot 0, comparing each skin texture by reference with the
    /// material's main texture.
    /// </summary>
    public int GetSelectedSkinTextureIndex()
    {
        if (GetSkinTextureCount() == 0)
        {
            return -1;
        }

        Material material = null;
        if (Application.isPlaying)
        {
            material = gameObject.renderer.materials[0];
        }
        else
        {
            material = gameObject.renderer.sharedMaterials[0];
        }

        for (int i = 0; i < SkinTextures.Count; i++)
        {
            if (SkinTextures[i] == material.mainTexture)
            {
                return i;
            }
        }
        return -1;
    }

    private string GetColorFromTextureName(string name)
    {
        // uv_turn_tshirt_ the_first_Lulu__ffff00__c.png   
        string [] splitName = name.Split(new string [] {"__"}, StringSplitOptions.None);
        // Splitting on double underscores must give exactly three parts, with the color in the
        // middle; any other shape logs a warning and the whole name is used as the color.
        if (splitName.Length == 3)
        {
            return splitName[splitName.Length - 2];
        }
        Debug.LogWarning("Unable to find color in texture name: \"" + name + "\"");
        return name;
    }

    /// <summary>
    /// Each filter is a dash-joined tag group; if any of its tags is in originalTags, its other
    /// tags are added to result without duplicates. With originalTags [run] and filter
    /// "run-fast-left", result gains fast and left, while "walk-slow" adds nothing. Result is not
    /// cleared, so repeated calls accumulate.
    /// </summary>
    public void GatherAnimationFilters(List<string> originalTags, List<string> result)
    {
        foreach (string a in AnimationFilters)
        {
            string[] tags = a.Split('-');

            bool foundMatch = false;
            List<string> nonMatchingtags = new List<string>();

            foreach (string t in tags)
            {
                if (originalTags.Contains(t))
                {
                    foundMatch = true;
                }
                else
                {
                    nonMatchingtags.Add(t);
                }
            }

            if (foundMatch)
            {
                foreach (string t in nonMatchingtags)
                {
                    if (!result.Contains(t))
                    {
                        result.Add(t);
                    }
                }
            }
        }
    }
}
