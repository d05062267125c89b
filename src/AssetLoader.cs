/*
 * Loads one asset pack by asking a shared CatalogApi for the pack's metadata from three sources
 * (embedded, local and remote) and then for its asset bundle, and reports the result through its
 * own events. Replies arrive as CatalogApi events for every pack, and each handler keeps only
 * those whose id equals this loader's GameObject name. Once all three metadata attempts have
 * reported, successful or not, TryLoadPackBundle asks CatalogApi for the newest bundle. CatalogApi
 * then sends the chosen pack and the bundle, and TestAllAssetBundlesLoaded decides between
 * AssetsLoaded and LoadAssetsFailed. Pausing the application during a download deletes the local
 * bundle file, and resuming reports a failure.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;



public class AssetLoader : MonoBehaviour, System.IDisposable {
	
	/// <summary>
	/// The newest pack chosen by CatalogApi, set by HandleAssetPackMetadataNewestLoaded; null until
	/// then.
	/// </summary>
	public AssetPack pack = null;
	
	public TGAssetBundle assetBundle = null;
		
	/// <summary>
	/// Set only by Create, so Dispose and every id check need a loader built through Create.
	/// </summary>
	protected GameObject go = null;
	
	

	protected UnityGate.ServerEnvironment environment;

	/// <summary>
	/// One result per metadata source; each stays null when its request failed.
	/// </summary>
	private AssetPack packEmbedded = null;
	private AssetPack packLocal = null;
	private AssetPack packRemote = null;
	
	/// <summary>
	/// Set on success and on failure alike, so TryLoadPackBundle can wait until every source has
	/// answered.
	/// </summary>
	private bool embeddedPackLoadAttempted;
	private bool localPackLoadAttempted;
	private bool remotePackLoadAttempted;
	
	private bool metadataOnly = false;
	private bool assetBundleLoadAttempted = false;

	private bool loading = false;

	public event Action<AssetLoader> AssetsLoaded;
	public event Action<string> LoadAssetsFailed;
	public event Action<ProgressInfo> LoadAssetProgressChanged;
	public event System.Action PausedWhileDownloading;

	public bool Loaded { get; private set; }
	public bool AreDependenciesLoaded { get { return assetBundle != null; } }	
		
	/// <summary>
	/// The GameObject name doubles as the pack id that every CatalogApi handler matches against, so
	/// callers pass the pack id here and again to Load.
	/// </summary>
	public static AssetLoader Create( string name = "AssetLoader" ) {
		
		var go = new GameObject( name );
		go.hideFlags = HideFlags.HideAndDontSave;
		
		var loader = go.AddComponent<AssetLoader>();
		loader.go = go;
		
		loader.environment = UnityGate.Environment;
		
		return loader;
		
	}

	/// <summary>
	/// Destroying the GameObject also ends its event subscriptions through OnDisable.
	/// </summary>
	public void Dispose() {

		pack = null;
		if( assetBundle != null ) {
			assetBundle.Dispose();
		}

		GameObject.Destroy( go );

	}
	
	void OnEnable() {
		MonoBehaviourSingleton<CatalogApi>.Instance.AssetPackMetadataEmbeddedLoaded += HandleAssetPackMetadataEmbeddedLoaded;
		MonoBehaviourSingleton<CatalogApi>.Instance.AssetPackMetadataLocalLoaded += HandleAssetPackMetadataLocalLoaded;
		MonoBehaviourSingleton<CatalogApi>.Instance.AssetPackMetadataRemoteLoaded += HandleAssetPackMetadataRemoteLoaded;
		MonoBehaviourSingleton<CatalogApi>.Instance.AssetPackMetadataNewestLoaded += HandleAssetPackMetadataNewestLoaded;
		
		MonoBehaviourSingleton<CatalogApi>.Instance.AssetBundleLoaded += HandleAssetBundleLoaded;
		
		MonoBehaviourSingleton<CatalogApi>.Instance.LoadAssetPackMetadataEmbeddedFailed += HandleLoadAssetPackMetadataEmbeddedFailed;
		MonoBehaviourSingleton<CatalogApi>.Instance.LoadAssetPackMetadataLocalFailed += HandleLoadAssetPackMetadataLocalFailed;
		MonoBehaviourSingleton<CatalogApi>.Instance.LoadAssetPackMetadataRemoteFailed += HandleLoadAssetPackMetadataRemoteFailed;

		MonoBehaviourSingleton<CatalogApi>.Instance.LoadPackListFailed += HandleLoadPackListFailed;

		MonoBehaviourSingleton<CatalogApi>.Instance.LoadAssetBundleFailed += HandleLoadAssetsFailed;
		MonoBehaviourSingleton<CatalogApi>.Instance.LoadAssetBundleProgressChanged += HandleLoadAssetsProgressChanged;
		
		PausedWhileDownloading += HandleDownloadInterrupted;
	}

	/// <summary>
	/// Mirrors every subscription made in OnEnable, so a disabled loader gets no CatalogApi events.
	/// </summary>
	void OnDisable() {
		MonoBehaviourSingleton<CatalogApi>.IfExists( m => {
			m.AssetPackMetadataEmbeddedLoaded -= HandleAssetPackMetadataEmbeddedLoaded;
			m.AssetPackMetadataLocalLoaded -= HandleAssetPackMetadataLocalLoaded;
			m.AssetPackMetadataRemoteLoaded -= HandleAssetPackMetadataRemoteLoaded;
			m.AssetPackMetadataNewestLoaded -= HandleAssetPackMetadataNewestLoaded;
			
			m.AssetBundleLoaded -= HandleAssetBundleLoaded;
			
			m.LoadAssetPackMetadataEmbeddedFailed -= HandleLoadAssetPackMetadataEmbeddedFailed;
			m.LoadAssetPackMetadataLocalFailed -= HandleLoadAssetPackMetadataLocalFailed;
			m.LoadAssetPackMetadataRemoteFailed -= HandleLoadAssetPackMetadataRemoteFailed;

			m.LoadPackListFailed -= HandleLoadPackListFailed;

			m.LoadAssetBundleFailed -= HandleLoadAssetsFailed;
			m.LoadAssetBundleProgressChanged -= HandleLoadAssetsProgressChanged;
		});
		
		PausedWhileDownloading -= HandleDownloadInterrupted;
	}

	/// <summary>
	/// The three Loaded handlers and the three Failed handlers below each record one source and set
	/// its attempted flag, then retry TryLoadPackBundle, which only goes on once all three flags
	/// are set.
	/// </summary>
	void HandleAssetPackMetadataEmbeddedLoaded( string id, AssetPack obj ) {

		if( id == go.name ) {
			packEmbedded = obj;
			embeddedPackLoadAttempted = true;
			
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);
		}
	}

	void HandleAssetPackMetadataLocalLoaded( string id, AssetPack obj ) {

		if( id == go.name ) {
			packLocal = obj;
			localPackLoadAttempted = true;
			
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);
		}
	}

	void HandleAssetPackMetadataRemoteLoaded( string id, AssetPack obj ) {

		if( id == go.name ) {
			packRemote = obj;
			remotePackLoadAttempted = true;
			
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);
		}
	}
	
	/// <summary>
	/// The newest pack chosen by CatalogApi becomes the public pack; TestAllAssetBundlesLoaded
	/// dereferences it, so a bundle event that comes before it (another loader's of the same
	/// pack) is not taken.
	/// </summary>
	void HandleAssetPackMetadataNewestLoaded( string id, AssetPack obj ) {
		if( id == go.name ) {
			pack = obj;
		}
	}
	
	/// <summary>
	/// Clearing loading here means a later pause no longer counts as an interrupted download.
	/// </summary>
	void HandleAssetBundleLoaded( string id, TGAssetBundle obj ) {

		if( id == go.name && pack != null ) {
			
			assetBundle = obj;
			assetBundleLoadAttempted = true;
			loading = false;
			
			TestAllAssetBundlesLoaded();
		}
	}
	
		
	void HandleLoadAssetPackMetadataEmbeddedFailed( string id, string error ) {
		if( id == go.name ) {
			Debug.Log("HandleLoadPackMetadataEmbeddedFailed: " + error);
			packEmbedded = null;
			embeddedPackLoadAttempted = true;
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);
		}
	}

	void HandleLoadAssetPackMetadataLocalFailed( string id, string error ) {
		if( id == go.name ) {
			Debug.Log("HandleLoadPackMetadataLocalFailed: " + error);
			packLocal = null;
			localPackLoadAttempted = true;
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);

		}
	}
	
	void HandleLoadAssetPackMetadataRemoteFailed( string id, string error ) {
		if( id == go.name ) {
			Debug.Log("HandleLoadPackMetadataRemoteFailed: " + error);
			packRemote = null;
			remotePackLoadAttempted = true;
			TryLoadPackBundle(packEmbedded, packLocal, packRemote);
		}
	}

	void HandleLoadAssetsProgressChanged( ProgressInfo obj ) {
		if( LoadAssetProgressChanged != null ) {
			LoadAssetProgressChanged(obj);
		}
		// Any progress report marks a download in flight; the flag is cleared when the bundle
		// arrives, so later pauses do not count as interrupted downloads.
		loading = true;
	}
	
	/// <summary>
	/// Loaded is set only after a successful load, so a failed loader can be asked again. The three
	/// requests go out together, and their replies may arrive in any order.
	/// </summary>
	public void Load( string packId, string blocker = null) {
		if( Loaded ) {
			Debug.LogError("AssetLoader may only load once before being disposed");
			return;
		}
		
		CatalogApi.Instance.RequestAssetPackMetadataEmbedded( packId );
		CatalogApi.Instance.RequestAssetPackMetadataLocal( packId );
		CatalogApi.Instance.RequestAssetPackMetadataRemote( packId, UnityGate.Environment );

	}
				
	/// <summary>
	/// Fails only when every source failed; a single surviving pack is enough for CatalogApi to
	/// pick from.
	/// </summary>
	void TryLoadPackBundle( AssetPack embedded, AssetPack local, AssetPack remote) {

		if( !embeddedPackLoadAttempted || !localPackLoadAttempted || !remotePackLoadAttempted ) {
			return;
		}

		if( embedded == null && local == null && remote == null ) {
			UnityEngine.Debug.Log("AssetPack metadata could not be loaded from any known source");
			if( LoadAssetsFailed != null ) {
				LoadAssetsFailed( "Asset Pack metadata could not be loaded from any known source" );
			}
			return;
		}

		CatalogApi.Instance.RequestNewestAssetBundle( embedded, local, remote, UnityGate.Environment );

	}

	void TestAllAssetBundlesLoaded() {
	
		bool bundleLoaded = assetBundleLoadAttempted;
		bool isBundleMissingButRequired = pack.MustHaveBundle() && assetBundle == null;

		// A required bundle that did not arrive is reported through LoadAssetsFailed.
		if( bundleLoaded && !isBundleMissingButRequired) {
			if( AssetsLoaded != null ) {
				AssetsLoaded( this );
			}
			Loaded = true;
		} else if( bundleLoaded ) {
			HandleLoadPackListFailed("Required Asset Bundles could not be loaded");
		}
		
	}

	/// <summary>
	/// Bundle failures carry an id and are filtered to this pack; pack-list failures carry none and
	/// are passed on by every loader.
	/// </summary>
	void HandleLoadAssetsFailed( string id, string error ) {
		if( id == go.name && LoadAssetsFailed != null ) {
			LoadAssetsFailed(error);
		}
	}
	
	void HandleLoadPackListFailed( string error ) {
		if( LoadAssetsFailed != null ) {
			LoadAssetsFailed(error);
		}
	}

	/// <summary>
	/// The local bundle path comes from the pack id; a missing file is only logged, and the
	/// coroutine still runs.
	/// </summary>
	void HandleDownloadInterrupted() {

		if (pack != null){
			string localPath = CatalogApi.ProductAssetPathLocal(pack.id);
			
			if (!System.IO.File.Exists(localPath)){
				UnityEngine.Debug.Log("AssetLoader - file does not exist at path");
			}
			
			StartCoroutine(CheckAndDelete( localPath )) ;
		}
	}

	/// <summary>
	/// Opens the file as an asset bundle through WWW and logs whether one could be read; the file
	/// is then deleted in either case.
	/// </summary>
	IEnumerator CheckAndDelete( string path ) {
		using( var www = new WWW( path ) ) {
			yield return www;
			
			AssetBundle cachedAssetBundle = www.assetBundle;
			if( cachedAssetBundle != null ) {
				UnityEngine.Debug.Log("CACHED ASSET BUNDLE" + cachedAssetBundle.name.ToString());
			}
			if (cachedAssetBundle == null){
				UnityEngine.Debug.Log("CACHED ASSET BUNDLE NOT FOUND.");
				
			}
			
			UnityEngine.Debug.Log("AssetBundleManager: Deleting local file, because assetBundle is null");
			System.IO.File.Delete(path);
		}
	}

	/// <summary>
	/// Both branches depend on loading, which stays set from the first progress report until the
	/// bundle arrives. A download that is still running over a pause therefore deletes the local
	/// file on pause and raises LoadAssetsFailed on resume.
	/// </summary>
	public void OnApplicationPause( bool appPaused ) {
		if( appPaused && loading && PausedWhileDownloading != null ) {
			PausedWhileDownloading();
		}
		if( !appPaused && loading && LoadAssetsFailed != null ) {
			LoadAssetsFailed( "Application went into background during pause" );
		}
	}
}
