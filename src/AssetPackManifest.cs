/*
 * Holds a catalog response, its meta block and list of asset packs, deserialized from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class AssetPackManifest
{
	public CatalogApiMeta meta;
	public List<AssetPack> objects = new List<AssetPack>();

	public AssetPackManifest()
	{
	}

	public static AssetPackManifest CreateFromJson(string json)
	{
		return JsonConvert.DeserializeObject<AssetPackManifest>(json);
	}
}
