/*
 * A purchasable pack of catalog items read from JSON, grouped into characters, customizations,
 * animations, backgrounds and features. The entitlements of the contained items are gathered into
 * one dictionary keyed by item id. That dictionary is cached and rebuilt when the total item count
 * no longer matches it. Purchase passes the pack id to UnityGate. Unlock unlocks every contained
 * item, marks the pack unlocked and then raises OnPackUnlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class AssetPack : CatalogItem
{
	public int version;

	[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
	public string price;

	[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
	public DateTime? creation_time;

	[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
	public DateTime? last_modified;

	[JsonIgnore]
	public Texture2D thumbnail;

	[JsonProperty( NullValueHandling = NullValueHandling.Ignore )]
	public List<Dictionary<string, string>> bundles;

	public string thumbnailURL = string.Empty;

	public List<CharacterCustomizationItem> customizations = new List<CharacterCustomizationItem>();
	public List<BackgroundItem> backgrounds = new List<BackgroundItem>();
	public List<CharacterItem> characters = new List<CharacterItem>();
	public List<AnimationItem> animations = new List<AnimationItem>();
	public List<FeatureItem> features = new List<FeatureItem>();

	public delegate void UnlockEvent();

	[JsonIgnore]
	public UnlockEvent OnPackUnlocked;

	#region Getters
	private Dictionary<string, Entitlement> mEntitlements;

	[JsonIgnore]
	public Dictionary<string, Entitlement> EntitlementDict
	{
		get
		{
			// The cache is rebuilt whenever its size differs from the summed list sizes, e.g. five
			// cached entries against six items triggers a rebuild; a change that keeps the count
			// equal reuses the old dictionary.
			if ( mEntitlements == null || mEntitlements.Count != ( animations.Count + characters.Count + customizations.Count + backgrounds.Count + features.Count ) )
			{
				mEntitlements = GetEntitlements();
			}

			return mEntitlements;
		}
	}

	[JsonIgnore]
	public List<Entitlement> Entitlements
	{
		get { return EntitlementDict.Values.ToList(); }
	}

	[JsonIgnore]
	public string UnityVersion
	{
		get
		{
			// Returns the first tag that begins with "unity", case-sensitively, or null when no
			// tag matches.
			foreach ( string tag in tags )
				if ( tag.StartsWith( "unity" ) )
					return tag;
			return null;
		}
	}
	#endregion

	#region Helpers

	private Dictionary<string, Entitlement> GetEntitlements( CatalogItem[] items )
	{
		Dictionary<string, Entitlement> entitlements = new Dictionary<string, Entitlement>();
		foreach ( CatalogItem item in items )
		{
			// Dictionary.Add throws if the same id appears twice within one list, and also throws
			// on a null id.
			entitlements.Add( item.id, item.entitlement );
		}

		return entitlements;
	}

	private Dictionary<string, Entitlement> GetEntitlements()
	{
		Dictionary<string, Entitlement> entitlements = new Dictionary<string, Entitlement>();
		// Each list is collected on its own, so ids repeated across lists are resolved by
		// Store.MergeEntitlements rather than by Add.
		Store.MergeEntitlements( entitlements, GetEntitlements( characters.ToArray() ) );
		Store.MergeEntitlements( entitlements, GetEntitlements( customizations.ToArray() ) );
		Store.MergeEntitlements( entitlements, GetEntitlements( animations.ToArray() ) );
		Store.MergeEntitlements( entitlements, GetEntitlements( backgrounds.ToArray() ) );
		Store.MergeEntitlements( entitlements, GetEntitlements( features.ToArray() ) );

		return entitlements;
	}

	#endregion

	#region API methods
	/// <summary>
	/// Json.NET throws on malformed JSON and returns null for a JSON null literal.
	/// </summary>
	public static AssetPack CreateFromJson(string json)
	{
		return JsonConvert.DeserializeObject<AssetPack>(json);
	}
	#endregion

	#region Unlocking
	public void Purchase()
	{
		UnityGate.PurchaseProduct (id);
	}

	private void unlockItems( CatalogItem[] items )
	{
		foreach ( var item in items )
			item.Unlock();
	}

	public override void Unlock()
	{
		UnityGate.DebugLog( "Unlocking Pack " + id );

		// Unlock each item
		unlockItems( characters.ToArray() );
		// Every contained item is unlocked before isUnlocked is set and the event fires, so
		// handlers see the items already unlocked.
		unlockItems( customizations.ToArray() );
		unlockItems( animations.ToArray() );
		unlockItems( backgrounds.ToArray() );
		unlockItems( features.ToArray() );

		isUnlocked = true;

		// The null check skips the call when no handler has subscribed.
		if ( OnPackUnlocked != null ) OnPackUnlocked();
	}
	#endregion

	#region Loading
	/// <returns>True if the pack should have a bundle</returns>
	public bool MustHaveBundle()
	{
		// Features are not counted, so a pack that holds only features needs no bundle.
		if ( animations.Count > 0 ) return true;
		if ( characters.Count > 0 ) return true;
		if ( backgrounds.Count > 0 ) return true;
		if ( customizations.Count > 0 ) return true;

		return false;
	}
	#endregion
}
