/*
 * Background entry; with opt-in serialization its two textures stay out of JSON.
 */
using Newtonsoft.Json;
using UnityEngine;
using JsonSubTypes;

[JsonObject(MemberSerialization.OptIn)]
public class BackgroundItem : CatalogItem
{
	public Texture2D image;
	public Texture2D thumbnail;
}
