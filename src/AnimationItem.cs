/*
 * Catalog entry that carries an animation clip alongside the shared catalog fields.
 */
using UnityEngine;
using JsonSubTypes;
using Newtonsoft.Json;

public class AnimationItem : CatalogItem
{
	public AnimationClip clip;
}
