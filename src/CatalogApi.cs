/*
 * Builds catalog service URLs and on-device paths for pack metadata and asset bundles, and runs
 * the downloads as coroutines on a singleton MonoBehaviour. Public Request methods start
 * coroutines that fetch JSON through RequestObjectFromJson, parse it with a supplied handler, and
 * report the outcome through per-call callbacks, shared events or both. Metadata can come from
 * embedded resources, the copy under persistent data, or the remote service. The Newest methods
 * compare pack versions across these sources and pick one before any bundle is loaded. Bundles
 * download through AssetBundleManager, and thumbnails are fetched per pack and stored back on the
 * pack objects.
 */
using UnityEngine;
using System;
using System.Collections;

using Newtonsoft.Json;

public class CatalogApi : MonoBehaviourSingleton<CatalogApi>
{
    public const string TAG_CHARACTERS = "characters";
    public const string TAG_CUSTOMIZATIONS = "customizations";
    public const string TAG_ANIMATIONS = "animations";
    public const string TAG_BACKGROUNDS = "backgrounds";
    public const string TAG_FEATURES = "features";

    /// <summary>
    /// Default for every env parameter below; ApiBaseUrl turns it into an index into urls by
    /// casting the enum to int.
    /// </summary>
    private const UnityGate.ServerEnvironment defaultEnvironment = UnityGate.ServerEnvironment.Development;
    /// <summary>
    /// Indexed by the integer value of UnityGate.ServerEnvironment, so the entry order must match
    /// the enum's values.
    /// </summary>
    static string[] urls = new string[]
    {
        "https://dev.catalog-service.example/api",
        "https://stage.catalog-service.example/api",
        "https://catalog-service.example/api"
    };
    /// <summary>
    /// Inserted as a path segment after the base URL in every service URL, e.g. UploadUrl gives
    /// base + "/1/catalog/upload/".
    /// </summary>
    public static string buildVersion = "1";
    /// <summary>
    /// Sent as an extra tag alongside the backgrounds tag, so only backgrounds carrying this shape
    /// tag are asked for.
    /// </summary>
    public static string backgroundShape = "rect";

    public static string ApiBaseUrl( UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        return urls[(int)env];
    }
    public static string UploadUrl( UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        return ApiBaseUrl(env) + "/" + buildVersion + "/catalog/upload/";
    }

    public static string BundleExtension
    {
        get
        {
            return ".assetbundle";
        }
    }
    /// <summary>
    /// Tags are appended without escaping; a null tags string concatenates as empty and yields a
    /// trailing "tags=".
    /// </summary>
    public static string PackRequestUrl( string tags, UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        return ApiBaseUrl(env) + "/" + buildVersion + "/metadata/?tags=" + tags;
    }
    /// <summary>
    /// Asks for one id and includes disabled packs, so metadata still resolves for packs the
    /// service has switched off.
    /// </summary>
    public static string PackMetadataUrl( string productId, UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        return ApiBaseUrl(env) + "/" + buildVersion + "/metadata/?include_disabled=true&ids=" + productId;
    }
    /// <summary>
    /// For id "abc" this returns base + "/1/catalog/abc/asset/D/".
    /// </summary>
    public static string ProductAssetUrl( string productId, UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        string url = ApiBaseUrl(env) + "/" + buildVersion + "/catalog/" + productId + "/asset/";
        url += "D/";
        return url;
    }

    public static string PackPathLocal()
    {
        return DownloadedPackPath + "/packs";
    }
    /// <summary>
    /// Local metadata is stored as "&lt;id&gt;.json" inside the packs folder under persistent data.
    /// </summary>
    public static string PackMetadataPathLocal( string productId )
    {
        return PackPathLocal() + "/" + productId + ".json";
    }
    public static string PackPathEmbedded()
    {
        return "Store/catalog";
    }
    /// <summary>
    /// No file extension and a relative path, because RequestAssetPackMetadataEmbedded passes it to
    /// Resources.Load.
    /// </summary>
    public static string PackMetadataPathEmbedded( string productId )
    {
        return PackPathEmbedded() + "/" + productId;
    }
    /// <summary>
    /// Local and embedded bundles share the name "&lt;id&gt;_Android.assetbundle"; the platform
    /// suffix is fixed and does not depend on the runtime platform.
    /// </summary>
    public static string ProductAssetPathLocal( string productId )
    {
        string assetPath = PackPathLocal() + "/" + productId;
        assetPath += "_Android";
        assetPath += BundleExtension;
        return assetPath;
    }
    public static string ProductAssetPathEmbedded( string productId )
    {
        string assetPath = StreamingAssetsPath + "/" + productId;
        assetPath += "_Android";
        assetPath += BundleExtension;
        return assetPath;
    }
    public static string StreamingAssetsPath
    {
        get
        {
            return Application.streamingAssetsPath; 
        }
    }
	    public static string DownloadedPackPath
	    {
	        get
	        {
	            return Application.persistentDataPath; 
	        }
    }

    #region REQUESTS
    /// <summary>
    /// Each outcome is reported twice: the shared event fires first, then the caller's optional
    /// handler.
    /// </summary>
    public void RequestPackList(
        string tags = null,
        Action<AssetPackManifest> successHandler = null,
        Action<string> errorHandler = null,
        UnityGate.ServerEnvironment env = defaultEnvironment)
    {
        string url = PackRequestUrl(tags, env);
        Action<string> errorFunc = delegate(string error) {
            if(this.LoadPackListFailed != null)
            {
                this.LoadPackListFailed(error);
            }
            if(errorHandler != null)
            {
                errorHandler(error);
            }
        };
            
        RequestObjectFromJson<AssetPackManifest>(url, AssetPackManifest.CreateFromJson,
        (AssetPackManifest manifest) => {
            if(this.PackListLoaded != null)
            {
                this.PackListLoaded(manifest);
            }
            if(successHandler != null)
            {
                successHandler(manifest);
            }
        },
        errorFunc);
    }

    /// <summary>
    /// With the defaults this requests the tags "backgrounds,rect".
    /// </summary>
    public void RequestBackgroundPacks(
        Action<AssetPackManifest> successHandler = null,
        Action<string> errorHandler = null,
        UnityGate.ServerEnvironment env = defaultEnvironment)
    {
        RequestPackList( TAG_BACKGROUNDS + "," + backgroundShape, successHandler, errorHandler, env);
    }

    public void RequestPacks(
        Action<AssetPackManifest> successHandler = null,
        Action<string> errorHandler = null,
        UnityGate.ServerEnvironment env = defaultEnvironment)
    {
        string[] types = 
        {
            TAG_BACKGROUNDS,
            backgroundShape,
            TAG_FEATURES,
            TAG_CUSTOMIZATIONS,
            TAG_ANIMATIONS,
            TAG_CHARACTERS,
        };

        // Gives "backgrounds,rect,features,customizations,animations,characters" with the default
        // shape.
        string allLabels = string.Join(",", types);

        RequestPackList(allLabels, successHandler, errorHandler, env);
    }

    /// <summary>
    /// Shared events; in each pair the string is the product id. AssetPackMetadataNewestLoaded is
    /// raised by both DoRequestAssetPackMetadataNewest and RequestNewestAssetBundle.
    /// </summary>
    public event Action<AssetPackManifest> PackListLoaded;
    public event Action<string> LoadPackListFailed;

    public event Action<string, AssetPack> AssetPackMetadataNewestLoaded;
    public event Action<string, string> LoadAssetPackMetadataNewestFailed;

    public event Action<string, AssetPack> AssetPackMetadataRemoteLoaded;
    public event Action<string, string> LoadAssetPackMetadataRemoteFailed;

    public event Action<string, AssetPack> AssetPackMetadataLocalLoaded;
    public event Action<string, string> LoadAssetPackMetadataLocalFailed;

    public event Action<string, AssetPack> AssetPackMetadataEmbeddedLoaded;
    public event Action<string, string> LoadAssetPackMetadataEmbeddedFailed;

    public event Action<string, TGAssetBundle> AssetBundleLoaded;
    public event Action<string, string> LoadAssetBundleFailed;
    public event Action<ProgressInfo> LoadAssetBundleProgressChanged;

    /// <summary>
    /// Runs synchronously. TypeNameHandling.Auto lets type names in the JSON pick AssetPack
    /// subtypes. A missing resource or a null deserialization result falls through to the failure
    /// event.
    /// </summary>
    public void RequestAssetPackMetadataEmbedded( string productId )
    {
        string metadataPath = PackMetadataPathEmbedded( productId);
        var asset = Resources.Load(metadataPath, typeof(TextAsset))as TextAsset;
        if( asset != null )
        {
            var pack = JsonHelper.DeserializeJson<AssetPack>( asset.text, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
            if( pack != null)
            {
                if( this.AssetPackMetadataEmbeddedLoaded != null)
                {
                    // Keyed by the id read from the JSON, not by the productId argument.
                    this.AssetPackMetadataEmbeddedLoaded(pack.id, pack);
                }
                return;
            }
        }
        if( this.LoadAssetPackMetadataEmbeddedFailed != null)
        {
            this.LoadAssetPackMetadataEmbeddedFailed(productId, "Could not retrieve metadata for pack with id " + productId);
        }
    }

    public void RequestAssetPackMetadataLocal( string productId )
    {
        string filePath = PackMetadataPathLocal( productId);
        string url = PathToUrl(filePath);
        RequestObjectFromJson<AssetPack>(url, AssetPack.CreateFromJson,
        (AssetPack pack) => {
            if(this.AssetPackMetadataLocalLoaded != null)
            {
                this.AssetPackMetadataLocalLoaded(pack.id, pack);
            }
        },
        (string error) => {
            if(this.LoadAssetPackMetadataLocalFailed != null)
            {
                this.LoadAssetPackMetadataLocalFailed(productId, error);
            }
        });
    }

    /// <summary>
    /// The metadata endpoint returns a manifest. An empty object list counts as a failure,
    /// otherwise only the first object is reported, keyed by the requested productId.
    /// </summary>
    public void RequestAssetPackMetadataRemote( string productId, UnityGate.ServerEnvironment env = defaultEnvironment )
    {
        string url = PackMetadataUrl(productId, env);
        RequestObjectFromJson<AssetPackManifest>(url, AssetPackManifest.CreateFromJson,
        delegate(AssetPackManifest manifest) 
        {
            if( manifest.objects.Count == 0)
            {
                if( this.LoadAssetPackMetadataRemoteFailed != null)
                {
                    this.LoadAssetPackMetadataRemoteFailed(productId, "No packs found at: " + url);
                }
            }
            else
            {
                if( this.AssetPackMetadataRemoteLoaded != null)
                {
                    this.AssetPackMetadataRemoteLoaded(productId, manifest.objects[0]);
                }
            }
        }, 
        (string error) => {
            if(this.LoadAssetPackMetadataRemoteFailed != null)
            {
                this.LoadAssetPackMetadataRemoteFailed(productId, error);
            }
        });
    }

    public void RequestAssetPackMetadataNewest( string productId )
    {
        // Always passes Development explicitly, so the coroutine's own env default does not apply
        // here.
        StartCoroutine(DoRequestAssetPackMetadataNewest( productId, UnityGate.ServerEnvironment.Development));
    }
    /// <summary>
    /// Starts the local and remote requests together. Both the success and the error callbacks set
    /// the loaded flags, so the wait loop ends once each request has finished either way.
    /// </summary>
    IEnumerator DoRequestAssetPackMetadataNewest( string productId, UnityGate.ServerEnvironment env = defaultEnvironment)
    {
        AssetPack local = null;
        AssetPack remote = null;
        bool localLoaded = false;
        bool remoteLoaded = false;

        string localUrl = PathToUrl(PackMetadataPathLocal( productId));
        Debug.Log("Loading local metadata: " + localUrl);
        RequestObjectFromJson<AssetPack>(localUrl, AssetPack.CreateFromJson,
        (AssetPack pack) => {
            localLoaded = true;
            local = pack;
        },
        (string e) => {
            Debug.Log("Error loading local metadata: " + e);
            localLoaded = true;
        });

        string remoteUrl = PackMetadataUrl( productId, env);
        Debug.Log("Loading remote metadata: " + remoteUrl);

        // The remote metadata URL returns a manifest; its first object is the remote copy.
        RequestObjectFromJson<AssetPackManifest>(remoteUrl, AssetPackManifest.CreateFromJson,
        (AssetPackManifest manifest) => {
            remoteLoaded = true;
            remote = manifest.objects.Count > 0 ? manifest.objects[0] : null;
        }, 
        (string e) => {
            Debug.Log("Error fetching remote metadata: " + e);
            remoteLoaded = true;
        });

        // Polls once per frame until both callbacks have run.
        while( !localLoaded || !remoteLoaded)
        {
            yield return null;
        }

        if( local == null && remote == null)
        {
            if( this.LoadAssetPackMetadataNewestFailed != null)
            {
                this.LoadAssetPackMetadataNewestFailed(productId, "Failed to load Pack metadata");
            }
            Debug.Log("Failed!");
        }
        else
        {
            // If only one source loaded, that one wins. With both, local version 3 against remote
            // 3 picks local, and local 2 against remote 3 picks remote.
            AssetPack newestPack;

            if( remote == null)
            {
                newestPack = local;
            }
            else if( local == null)
            {
                newestPack = remote;
            }
            else
            {
                // prefer local if the versions are the same ( ie. fall through to use remote if local is older )
                if( local.version >= remote.version)
                {
                    newestPack = local;
                }
                else
                {
                    newestPack = remote;
                }
            }

            if( this.AssetPackMetadataNewestLoaded != null)
            {
                this.AssetPackMetadataNewestLoaded(newestPack.id, newestPack);
            }
            Debug.Log("Load success!");
        }
    }

    /// <summary>
    /// Picks the bundle source. Without a remote pack: local if present, else embedded, so
    /// embeddedPack must be non-null when both others are null. Local wins over remote only if its
    /// version is not older and UnityVersion matches; embedded needs only the version check.
    /// Example: embedded 2, local 3 with another UnityVersion, remote 3 gives Remote.
    /// </summary>
    public void RequestNewestAssetBundle( AssetPack embeddedPack, AssetPack localPack, AssetPack remotePack, UnityGate.ServerEnvironment env = defaultEnvironment)
    {
        PackLocation location;
        // Passed to AssetBundleManager as the bundle version of the chosen source.
        int version = 0;

        if( remotePack == null)
        {
            if( localPack != null)
            {
                location = PackLocation.Local;
                version = localPack.version; 
            }
            else
            {
                location = PackLocation.Embedded;
                version = embeddedPack.version; 
            }
        }
        else if( localPack == null && embeddedPack == null)
        {
            location = PackLocation.Remote;
            version = remotePack.version; 
        }
        else
        {
            if( localPack != null && localPack.version >= remotePack.version && localPack.UnityVersion == remotePack.UnityVersion)
            {
                location = PackLocation.Local;
                version = localPack.version; 
            }
            else if( embeddedPack != null && embeddedPack.version >= remotePack.version)
            {
                location = PackLocation.Embedded;
                version = embeddedPack.version; 
            }
            else
            {
                location = PackLocation.Remote;
                version = remotePack.version; 
            }
        }

        AssetPack usedPack = location == PackLocation.Local ? 
            localPack : location == PackLocation.Embedded ? embeddedPack : remotePack;

        // Listeners get the chosen metadata before the bundle download starts.
        if( this.AssetPackMetadataNewestLoaded != null)
        {
            this.AssetPackMetadataNewestLoaded(usedPack.id, usedPack);
        }

        if(usedPack.MustHaveBundle())
        {
            string url;
            if( location == PackLocation.Embedded)
            {
                string filePath = ProductAssetPathEmbedded( embeddedPack.id );
                url = PathToUrl(filePath);
            }
            else if( location == PackLocation.Local)
            {
                string filePath = ProductAssetPathLocal( localPack.id );
                url = PathToUrl(filePath);
            }else
            {
                url = ProductAssetUrl( remotePack.id, env);
            }

            // Results are re-raised as events keyed by usedPack.id, and the raw AssetBundle is
            // wrapped in TGAssetBundle.
            RequestAssetBundle(url, version, usedPack.name, 
            delegate(AssetBundle bundle) {
                if(this.AssetBundleLoaded != null)
                {
                    this.AssetBundleLoaded(usedPack.id, new TGAssetBundle(bundle));
                }
            },
            (string error)=> {
                if( this.LoadAssetBundleFailed != null)
                {
                    this.LoadAssetBundleFailed( usedPack.id, error);
                }},
            (ProgressInfo progress)=> {
                if( this.LoadAssetBundleProgressChanged != null)
                {
                    this.LoadAssetBundleProgressChanged(progress);
                }}
            );
        }
        else
        {
            // No bundle is needed; listeners get a null bundle.
            if( this.AssetBundleLoaded != null)
            {
                this.AssetBundleLoaded(usedPack.id, null);
            }
        }
    }

    void RequestObjectFromJson<T>( string url, Func<string, T> parseHandler, Action<T> successHandler, Action<string> errorHandler ) where T : class, new()
    {
        StartCoroutine(DoRequestObjectFromJson( url, parseHandler, successHandler, errorHandler));
    }

    IEnumerator DoRequestObjectFromJson<T>( string url, Func<string, T> parseHandler, Action<T> successHandler, Action<string> errorHandler ) where T : class, new()

    {
        if( url == null )
        {
            throw new ArgumentNullException("url");
        }

        if( parseHandler == null )
        {
            throw new ArgumentNullException("parseHandler");
        }

        if( successHandler == null )
        {
            throw new ArgumentNullException("successHandler");
        }

        if( errorHandler == null )
        {
            throw new ArgumentNullException("errorHandler");
        }

        T result = null;

        using(var download = new WWW(url))
        {
            yield return download;

            if (download.error != null)
            {
                if( errorHandler != null)
                {
                    errorHandler(download.error);
                }
                yield break;
            }
            else
            {
                // Parser exceptions are swallowed, so result stays null and the null check below
                // reports the failure.
                try {
                    result = parseHandler( download.text );
                }
                catch
                {
                }

                if(result == null) 
                {
                    if( errorHandler != null)
                    {
                        Debug.Log("JSON content from " + url);
                        Debug.Log(download.text);
                        errorHandler("Object could not be deserialized from remote JSON file");
                    }
                    yield break;
                }
            }
        }

        // Runs after the using block, so the WWW is already disposed and only the parsed object
        // reaches the handler.
        if( successHandler != null)
        {
            successHandler(result);
        }
    }

    /// <summary>
    /// The url, version, bundleName and handlers are passed unchanged to
    /// AssetBundleManager.DownloadAssetBundle; progress reporting is optional.
    /// </summary>
    public void RequestAssetBundle( string url, int version, string bundleName, Action<AssetBundle> successHandler, Action<string> errorHandler, Action<ProgressInfo> progressHandler = null)
    {
        StartCoroutine( AssetBundleManager.DownloadAssetBundle(url, version, bundleName, successHandler, errorHandler, progressHandler));
    }

    public void RequestProductTexture( AssetPack pack, Action<AssetPack,Texture> successHandler, Action<string> errorHandler)
    {
        StartCoroutine( DoRequestProductTexture(pack, successHandler, errorHandler));
    }
    /// <summary>
    /// Downloads pack.thumbnailURL as a non-readable texture. When no texture is produced,
    /// errorHandler runs and successHandler still runs with a null texture.
    /// </summary>
    IEnumerator DoRequestProductTexture( AssetPack pack, Action<AssetPack,Texture> successHandler, Action<string> errorHandler)
    {
        using (var download = new WWW(pack.thumbnailURL))
        {
            yield return download;

            if (download.error != null)
            {
                if( errorHandler != null)
                {
                    errorHandler(download.error);
                }
                yield break;
            }
            else
            {
                Texture texture = download.textureNonReadable;
                if( texture == null && errorHandler != null)
                {
                    errorHandler( string.Format("Texture could not be loaded: {0}\n", download.url));
                }

                if( successHandler != null)
                {
                    successHandler(pack, texture);
                }
            }
        }
    }
    public void RequestProductTextures( AssetPackManifest manifest, Action<AssetPackManifest> successHandler, Action<string> errorHandler)
    {
        StartCoroutine( DoRequestProductTextures(manifest, successHandler, errorHandler));
    }
    /// <summary>
    /// Starts one texture coroutine per pack that has no thumbnail but has a URL, so the downloads
    /// run concurrently. It then waits for all of them and reports success only if no error text
    /// was collected.
    /// </summary>
    IEnumerator DoRequestProductTextures( AssetPackManifest manifest, Action<AssetPackManifest> successHandler, Action<string> errorHandler)
    {
        string failure = string.Empty;
        var coroutines = new System.Collections.Generic.Stack<Coroutine>();

        foreach( var pack in manifest.objects)
        {
            if( pack.thumbnail == null && !string.IsNullOrEmpty(pack.thumbnailURL))
            {
                coroutines.Push(
                    StartCoroutine( DoRequestProductTexture(pack, 
                        (p, tex)=>
                        {
                            // The texture is stored on the pack itself; anything that is not a
                            // Texture2D is stored as null.
                            p.thumbnail = tex as Texture2D;
                        },
                        (string error)=>
                        {
                            // Errors are concatenated with no separator; only the texture-missing
                            // message ends with a newline.
                            failure += error;
                        } )));
            }
        }

        // Yielding a Coroutine waits for it to finish; the pop order does not matter because all
        // downloads are already running.
        while(coroutines.Count>0)
        {
            yield return coroutines.Pop();
        }

        if( successHandler != null && string.IsNullOrEmpty(failure))
        {
            successHandler(manifest);
        }
        else if( errorHandler != null)
        {
            errorHandler(failure);
        }
    }

    public static string PathToUrl(string path)
    {
        string url = path;
        if( !url.Contains("file://" )) url = "file://" + url;
        return UrlEscape(url);
    }

    private static string UrlEscape(string name)
    {
        return name.Replace(" " , "%20");
    }
    private static string UrlUnescape(string name)
    {
        return name.Replace("%20" , " ");
    }
    #endregion
}

/// <summary>
/// Paging data with snake_case JSON names mapped onto the fields: limit, offset, total_count and
/// the next and previous page URLs.
/// </summary>
public class CatalogApiMeta
{
    public int limit;

    [JsonProperty("next")]
    public string nextURL;
    public int offset;

    [JsonProperty("previous")]
    public string previousURL;

    [JsonProperty("total_count")]
    public int totalCount;
}
