/*
 * Resolves resource paths to tagged override variants, preferring for example UI/android/Icon over
 * UI/Icon when the tag is android. FindResource creates the locator from a prefab on first use;
 * Awake, OnEnable and Start each register it as the static Instance. It then searches tag-named
 * subfolders recursively, keeps the variant nested under the most tags, and caches the winning
 * location per requested path. If no instance is available, it falls back to a plain
 * Resources.Load.
 */
using System.Collections.Generic;

using UnityEngine;

public class ResourceLocator : MonoBehaviour
{
	private static ResourceLocator	Instance		= null;
	
	public List< string >								tags = new List< string >();
	
	Dictionary< string, string >				locationCache;
	
	public static ResourceType FindResource< ResourceType >( string resourcePath ) where ResourceType : UnityEngine.Object
	{	
		if( Instance == null )
		{
			Debug.Log( "ResourceLocator is null. Loading...." );
			// find the locator in the resources folder
			GameObject locator = Resources.Load( "UI/ResourceLocator" ) as GameObject;

			Object locatorGameObject = Instantiate( locator ) as GameObject;
			// Instantiating runs the prefab's Awake, which should set Instance; if it did not, the
			// path is loaded without any tag lookup.
			if( locatorGameObject == null || Instance == null )
			{
				return Resources.Load( resourcePath ) as ResourceType;
			}
			
			Debug.Log( "Loading successful" );
		}
		
		string cachedPath = string.Empty;
		// A cached location skips the recursive search.
		if( Instance.locationCache.TryGetValue( resourcePath, out cachedPath ) )
		{
			return Resources.Load( cachedPath ) as ResourceType;
		}

		// Managed loading of the resource.
		int folderSeparator 	= resourcePath.LastIndexOf( '/' );
		// Paths with no '/' return null without trying Resources.Load.
		if( folderSeparator < 0 )
		{
			return null;
		}

		string	basePath			= resourcePath.Substring( 0, folderSeparator );
		string	resourceName	= resourcePath.Substring( folderSeparator + 1 );
		string	resourceLocation;
		int		matchedTags		= 0;

		List< string > findTags = new List< string >();
		findTags.AddRange( Instance.tags );

		Object foundObject =
			Instance.FindDeepestPath(	basePath,
			                         	findTags,
			                         	resourceName,
			                         	out resourceLocation,
			                         	out matchedTags );

		if( foundObject != null )
		{
			// Only successful lookups are cached, so a missing resource is searched again on every
			// call.
			Instance.locationCache.Add( resourcePath, resourceLocation );
			if( matchedTags > 0 )
			{
				UnityGate.DebugLog( "Found Resource Override for " + resourcePath + " at " + resourceLocation );
			}
			return foundObject as ResourceType;
		}
		
		return null;
	}
	
	void Start()
	{
		Init();
	}
	
	void Awake()
	{
		Init();
	}
	
	void OnEnable()
	{
		Init();
	}
	
	void Init()
	{
		// The guard makes the repeated lifecycle calls act once per component; a different
		// component taking over gets a fresh cache.
		if( Instance != this )
		{
			locationCache	= new Dictionary< string, string >();
			Instance		= this;
			
			AddTagIfMissing( "android" );
		}
	}
	
	private void AddTagIfMissing( string newTag )
	{
		if( tags.Contains( newTag ) == false )
		{
			tags.Add( newTag );
		}
	}

	/// <summary>
	/// Each remaining tag is tried as the next folder, with that tag removed from the set passed
	/// down, so a path never repeats a tag but every order is explored. Example with tags a and b:
	/// base/a/b/name scores 2 and beats base/a/name (1) and base/name (0); on ties the first found
	/// is kept.
	/// </summary>
	private Object FindDeepestPath(	string			basePath,
	                               	List< string >	findTags,
	                               	string			resourceName,
	                               	out string		resourceLocation,
	                               	out int 		matchedTags )
	{
		string untaggedPath = basePath + "/" + resourceName;
		int bestMatchedTags				= 0;
		Object bestObject				= null;
		string bestResourceLocation		= string.Empty;
		for( int tagIndex = 0; tagIndex < findTags.Count; tagIndex++ )
		{
			string tag = findTags[ tagIndex ];
			List< string > nextTags = new List< string >();
			nextTags.AddRange( findTags );
			nextTags.RemoveAt( tagIndex );
			
			int 	nextMatchedTags			= 0;
			string 	nextResourceLocation	= string.Empty;
			Object 	nextAssetObject		= FindDeepestPath(basePath + "/" + tag,
			                                       			nextTags,
			                                       			resourceName,
			                                       			out nextResourceLocation,
			                                       			out nextMatchedTags );
			if( nextAssetObject != null )
			{
				// Counts the tag folder entered at this level.
				nextMatchedTags++;
				if( nextMatchedTags > bestMatchedTags )
				{
					bestObject			= nextAssetObject;
					bestMatchedTags		= nextMatchedTags;
					bestResourceLocation	= nextResourceLocation;
				}
			}
		}
		
		if( bestMatchedTags > 0) 
		{
			resourceLocation	= bestResourceLocation;
			matchedTags			= bestMatchedTags;
			return	bestObject;
		}
		
		// No tagged variant was found below this level, so the untagged path here is tried, with
		// matchedTags set to 0.
		Object resultObject			= Resources.Load( untaggedPath );
		matchedTags				= 0;
		if( resultObject != null )
		{
			resourceLocation	= untaggedPath;
			return resultObject;
		}
		resourceLocation			= string.Empty;
		return null;
	}
}
