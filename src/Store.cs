/*
 * Keeps static catalogs of asset packs and entitlements, gathered from three sources: pack JSON
 * files saved on the device, pack TextAssets embedded under Resources, and a remote catalog
 * fetched through CatalogApi, followed by a product query to the platform store through UnityGate.
 * Initialize resets the dictionaries and starts all three. Each source sets its own flag when
 * done, and CheckInitStatus raises StoreInitialized once the local, remote and store-info flags
 * are all true. Local packs finish through a shared counter that is compared against the number of
 * local files found. Store result handlers update prices, drop rejected packs and unlock owned
 * ones, while Unlock and purchase recovery write unlocked pack metadata to disk and raise events.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

public class Store {
    // Whether the store is available, initializing it will fail without Unity Gate plugin or internet connectivity etc
    public static bool Enabled = true;

    /// <summary>
    /// Keyed by entitlement key and merged from every pack; when keys clash, the first entry added
    /// is kept.
    /// </summary>
    private static Dictionary<string, Entitlement> mAllEntitlements;
    /// <summary>
    /// Keyed by pack id; later packs with an id already present are skipped.
    /// </summary>
    private static Dictionary<string, AssetPack> mAllPacks;

    // Number of local packs to be retrieved
    private static int numLocalPacks;

    public static Dictionary<string, Entitlement> AllEntitlements { get { return mAllEntitlements; } }
    public static Dictionary<string, AssetPack> AllPacks { get { return mAllPacks; } }

    /// <summary>
    /// Raised from CheckInitStatus once all three load flags are true.
    /// </summary>
    public static event System.Action StoreInitialized;
    public static event System.Action EmbeddedPacksInitialized;
    public static event System.Action OwnedPacksInitialized;
    public static event System.Action RemotePacksInitialized;
    public static event Action<string> RecoveredPurchase;
    public static event Action<string> PackUnlocked;

    /// <summary>
    /// Product and feature ids; BASIC_MALE_PACK and BASIC_FEMALE_PACK are exempt from removal in
    /// PackIsProtected.
    /// </summary>
    public static string TTS_PACK = "com.ixterex.pack.tts";
    public static string BASIC_PACK = "com.ixterex.pack.basic";
    public static string EXTENDED_GAMI_PACK = "com.ixterex.pack.extended_gami";
    public static string BASIC_MALE_PACK = "com.ixterex.pack.male_basic";
    public static string BASIC_FEMALE_PACK = "com.ixterex.pack.female_basic";
    public static string FEATURE_TTS = "ft.tts";
    public static string FEATURE_LINK_SHARE = "ft.link_share";
    public static string FEATURE_LONGER_GAMI = "ft.longer_gami";
    public static string FEATURE_NO_POST_ROLL = "ft.no_post_roll";
    public static string FEATURE_SAVE_TO_DEVICE = "ft.save_to_device";

    /// <summary>
    /// Guards the counter increment and the completion check in IncrementLocalPackCounter.
    /// </summary>
    private static object _locker = new object();
    /// <summary>
    /// Counts local packs that have finished initializing; completion is reached when it equals
    /// numLocalPacks.
    /// </summary>
    private static int localPackCounter = 0;
    public static string FreeBackgroundsPackId = "com.ixterex.pack.free_backgrounds";
    // Whether the store has initialized locally downloaded packs
    private static bool localPacksLoaded = false;
    // Whether the store has gotten the info from the Catalog Service
    private static bool remotePacksLoaded = false;
    // Whether the store has queried the store for pack info
    private static bool storeInfoLoaded = false;
    /// <summary>
    /// Captured in Initialize and passed to the remote pack request.
    /// </summary>
    private static UnityGate.ServerEnvironment environment;

    // Convenience property to set at just after store init for iOS
    public static Dictionary<string, bool> boughtProducts = new Dictionary<string, bool>();

    private static string OwnedPackDir { 
        get {
            return Application.persistentDataPath + "/packs";
        }
    }

    // Full initialization of the Store, should be rare
    public static bool IsInitialized
    {
        get
        {
            // All three sources must report done.
            return localPacksLoaded && remotePacksLoaded && storeInfoLoaded;
        }
    }

    public static bool AreLocalPacksLoaded
    {
        get
        {
            return localPacksLoaded;
        }
    }

    /// <summary>
    /// The handler is attached to StoreInitialized, and handlers stay attached across later calls.
    /// </summary>
    public static void Initialize(System.Action initHandler = null) {
        if (StoreInitialized != null)
        {
            if(initHandler != null)
            {
                StoreInitialized += initHandler;
            }
        }
        else
        {
            if(initHandler != null)
            {
                StoreInitialized = initHandler;
            }
        }

        environment = UnityGate.Environment;

        // Fresh dictionaries discard any packs and entitlements from a previous call.
        mAllEntitlements = new Dictionary<string, Entitlement>();
        mAllPacks = new Dictionary<string, AssetPack>();
        // Owned and embedded parsing each add their file counts to this total.
        numLocalPacks = 0;

        // Owned packs are counted first, so the embedded packs that initialize at once cannot
        // complete the count alone.
        ParseOwnedPacks();
        ParseEmbeddedPacks();
        // This either requests the remote catalog or, without a connection, marks the remote and
        // store-info steps done.
        ParseRemotePacks();
    }

    /// <summary>
    /// Go through all loaded packs and request store info for all of them at once
    /// </summary>
    public static void RequestProductInfoFromStore() {
        // Joins every pack id with commas, for example "a,b,c"; with no packs loaded, Aggregate
        // has no seed and throws InvalidOperationException.
        var productIds = mAllPacks.Keys.Aggregate((i,j) => i + "," + j);
        UnityGate.RequestProducts(productIds);
    }

    /// <summary>
    /// Gets a known asset pack by its product id
    /// </summary>
    public static AssetPack GetPack(string productId) {
        AssetPack assetPack = null;
        // Unknown ids give null rather than an exception.
        if(mAllPacks.ContainsKey(productId))
        {
            assetPack = mAllPacks[productId];
        }
        return assetPack;
    }

    public static AssetPack PackForSubId(string id, bool requireBundles = true)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // The first four dot-separated word segments form the pack id and the rest names the item;
        // for example, "com.ixterex.pack.basic.hair_01" gives "com.ixterex.pack.basic". Ids
        // without a fifth part do not match.
        Match m = Regex.Match(id, @"(\w+\.\w+\.\w+\.\w+)\.(.*)", RegexOptions.IgnoreCase);
        if (!m.Success)
        {
            UnityGate.ErrorLog(string.Format("ERROR - failed to divine pack ID from customization item '{0}'", id));
            return null;
        }
        string packId = m.Groups[1].Value;
        AssetPack p = Store.GetPack(packId);
        if (p == null)
        {
            UnityGate.ErrorLog(string.Format("ERROR - failed to find pack '{0}'", packId));
            return null;
        }
        // Passing requireBundles as false lets packs without bundles through.
        if (requireBundles && p.bundles == null)
        {
            UnityGate.ErrorLog(string.Format("ERROR - pack '{0}' does not have any bundles, BAD PACK!", p.id));
            return null;
        }

        return p;
    }

    public static bool PackIsDownloaded(AssetPack pack) 
    {
        if (pack == null)
        {
            return false;
        }

        // A pack counts as downloaded when its metadata JSON exists locally and, if MustHaveBundle
        // is true, its asset file does too.
        string path = CatalogApi.PackMetadataPathLocal(pack.id);
        if (!File.Exists(path))
        {
            return false;
        }

        if (pack.MustHaveBundle())
        {
            path = CatalogApi.ProductAssetPathLocal(pack.id);
            return File.Exists(path);
        }

        return true;
    }

    public static List<AssetPack> GetPacksWithTags(List<string> tags)
    {
        // A pack must carry every requested tag; an empty tag list matches every pack.
        return AllPacks.Values.Where(pack => tags.All(tag => pack.tags.Contains(tag))).ToList();
    }

    public static List<AssetPack> GetBackgroundPacks()
    {
        // Unlocked packs come first, sorted by name, then locked packs, newest creation_time
        // first.
        List<AssetPack> backgroundPacks = GetPacksWithTags(new List<string> { "backgrounds" });
        List<AssetPack> unlocked = backgroundPacks.FindAll(p => p.isUnlocked).OrderBy(p => p.name).ToList();
        AssetPack freeBgPack = GetPack(FreeBackgroundsPackId);
        // The free pack is put first whenever it exists, even if it was not unlocked or tagged,
        // and Except then keeps it out of the locked part.
        if (freeBgPack != null)
        {
            unlocked.Remove(freeBgPack);
            unlocked.Insert(0, freeBgPack);
        }
        List<AssetPack> locked = backgroundPacks.Except(unlocked).ToList().OrderByDescending(p => p.creation_time).ToList();
        List<AssetPack> queryResult = new List<AssetPack>();
        queryResult.AddRange(unlocked);
        queryResult.AddRange(locked);
        return queryResult;
    }

    public static void RefreshPacksList()
    {
    }

    public static Entitlement GetEntitlement(string key) 
    {
        // Unknown keys give null.
        if(mAllEntitlements.ContainsKey(key))
        {
            Entitlement outVal = mAllEntitlements[key];
            return outVal;
        }
        
        return null;
    }

    /// <summary>
    /// Adds the second dictionary's entries into the first in place and returns that same instance;
    /// on a key clash the existing value is kept and the clash is logged.
    /// </summary>
    public static Dictionary<string, Entitlement> MergeEntitlements(Dictionary<string, Entitlement> firstEntitlements, 
                                                                Dictionary<string, Entitlement> secondEntitlements)
    {
        foreach (KeyValuePair<string, Entitlement> secondKeyValuePair in secondEntitlements)
        {
            bool keyExist = false;
            foreach(KeyValuePair<string, Entitlement> firstKeyValuePair in firstEntitlements)
            {
                if(secondKeyValuePair.Key == firstKeyValuePair.Key)
                {
                    keyExist = true;
                    break;
                }
            }
            if (keyExist == true)
            {
                UnityGate.DebugLog("Entitlement already exists with key: \""+ secondKeyValuePair.Key + "\"");
            }
            else 
            {
                firstEntitlements.Add(secondKeyValuePair.Key, secondKeyValuePair.Value);
            }
        }
        return firstEntitlements;
    }

    /// <summary>
    /// An empty source or part acts as a wildcard; for example, source "" with part "hair" keeps
    /// every hair entitlement regardless of model.
    /// </summary>
    public static List<Entitlement> FilterEntitlementsBySource(List<Entitlement> entitlements, string source, string part)
    {
        List<Entitlement> outList = new List<Entitlement>();

        foreach (Entitlement ent in entitlements)
        {
            CharacterPartEntitlement charPartEnt = ent as CharacterPartEntitlement;

            // Add to list if we find a character that uses our specific source and part
            if (charPartEnt.SourceModel == source || source == string.Empty)
            {
                if(charPartEnt.Bodypart == part || part == string.Empty)
                {
                    outList.Add(charPartEnt);
                }
            }
        }

        return outList;
    }

    public static string ResolveLocalUrl(string filename) {
        string url = filename;
        if (!url.Contains ("://")) {
            url = CatalogApi.StreamingAssetsPath + "/" + url;
            if (!url.Contains ("://")) {
                url = "file://" + url;
            }
        }
        return url;
    }

    // Checks whether each subsystem has loaded, beginning a cascade of events
    // that will load the entire store if true
    private static void CheckInitStatus()
    {
        // Nothing happens while a flag is still false or nobody is listening.
        if(IsInitialized && StoreInitialized != null) {
            StoreInitialized();
        }
    }

    private static void IncrementLocalPackCounter() {
        lock (_locker) {
            localPackCounter++;

            // The equality test fires once, exactly when the count reaches the total of local
            // files.
            if (localPackCounter == numLocalPacks) {
                localPacksLoaded = true;
                if (OwnedPacksInitialized != null) {
                    OwnedPacksInitialized();
                }
                CheckInitStatus();
            }
        }
    }

    private static void LocalAssetPackInitialized(AssetPack pack) {
        IncrementLocalPackCounter();
    }

    /// <summary>
    /// Rewrites bundle URLs in place, then fetches a thumbnail if one is missing. Every path (no
    /// fetch, fetch success or fetch failure) calls LocalAssetPackInitialized exactly once, which
    /// keeps the counter in step with the file count.
    /// </summary>
    private static void InitializeLocalAssetPack(AssetPack pack) {
        if (pack.bundles != null) {
            foreach (Dictionary<string, string> bundle in pack.bundles) {
                bundle ["url"] = ResolveLocalUrl(bundle ["url"]);
            }
        } 

        if(pack.thumbnail == null && !string.IsNullOrEmpty(pack.thumbnailURL))
        {
            pack.thumbnailURL = ResolveLocalUrl(pack.thumbnailURL);
            CatalogApi.Instance.RequestProductTexture(pack, (AssetPack p, Texture tex) => {
                p.thumbnail = tex as Texture2D;
                LocalAssetPackInitialized(p);
            },
                (error) => {
                    Debug.LogWarning("Could not retrieve thumbnail for pack: " + pack.id + " - " + error);
                    LocalAssetPackInitialized(pack);
                }
            );     
        }
        else
        {
            LocalAssetPackInitialized(pack);
        }
    }

    private static void ParseEmbeddedPacks()
    {
        // The count is added before parsing, so it covers every file, including duplicates skipped
        // later.
        UnityEngine.Object[] packFiles = Resources.LoadAll("Store/catalog", typeof(TextAsset));
        numLocalPacks += packFiles.Count();
        // Files whose names contain "_embedded" are parsed first, so they claim their ids before
        // the other catalog files are seen.
        DoEmbeddedPacksParsePass(packFiles, true);
        DoEmbeddedPacksParsePass(packFiles, false);

        if (EmbeddedPacksInitialized != null) {
            EmbeddedPacksInitialized();
        }
    }

    private static void DoEmbeddedPacksParsePass(UnityEngine.Object[] packFiles, bool onlyEmbedded)
    {
        foreach (UnityEngine.Object packFile in packFiles) {
            if (onlyEmbedded ? packFile.name.Contains("_embedded") : !packFile.name.Contains("_embedded")) {
                TextAsset textAsset = (TextAsset)packFile; 
                AssetPack p = JsonHelper.DeserializeJson<AssetPack>(textAsset.text, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
                // Initialization and entitlement merging run before the duplicate check, so a
                // skipped duplicate still advances the local counter.
                InitializeLocalAssetPack(p);
                mAllEntitlements = MergeEntitlements(mAllEntitlements, p.EntitlementDict);
                // Only the exact price string "0.00" marks a pack as free and unlocks it.
                if (p.price == "0.00")
                {
                    p.Unlock();
                }
                if (!mAllPacks.ContainsKey(p.id))
                {
                    mAllPacks.Add(p.id, p);
                } else {
                    Debug.LogWarning(string.Format("WARNING - attempting to add pack with id '{0}' when already present - skipping", p.id));
                }
            }
        }
    }

    private static void ParseOwnedPacks() {
        try
        {
            // Each JSON file in the local pack directory counts toward numLocalPacks before
            // loading starts.
            string[] files = Directory.GetFiles(CatalogApi.PackPathLocal(), "*.json");
            numLocalPacks += files.Count();
            foreach (string packFile in files)
            {
                AssetPack p = JsonHelper.DeserializeJsonFromPath<AssetPack>(packFile, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
                LoadLatestPack(p);
            }
        }
        catch (DirectoryNotFoundException)
        {
            // When the directory is missing it is created, and no owned packs are counted.
            Directory.CreateDirectory(CatalogApi.PackPathLocal());
        }
    }

    /// <summary>
    /// Loads the pack's bundle and compares the pack read from the bundle with the saved JSON. The
    /// saved JSON wins unless the bundle's version is higher or its UnityVersion differs, in which
    /// case the bundle's pack replaces the JSON on disk; for example, saved version 2 with bundle
    /// version 3 writes and uses version 3.
    /// </summary>
    private static void LoadLatestPack(AssetPack pack) {
        AssetLoader loader = AssetLoader.Create(pack.id);
        loader.AssetsLoaded += (AssetLoader ldr) => {
            AssetPack p = loader.pack;
            // NOTE: assuming Pack.version can tell us to use new json or not, not the UnityVersion
            // UnityVersion must be the same, otherwise it can't load this bundle anyway
            if (p.version <= pack.version && p.UnityVersion == pack.UnityVersion) {
                p = pack;
            } else {
                string packJson = CatalogApi.PackMetadataPathLocal(pack.id);
                JsonHelper.SerializeToJsonAtPath<AssetPack>(p, packJson, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
            }

            InitializeLocalAssetPack(p);
            mAllEntitlements = MergeEntitlements(mAllEntitlements, p.EntitlementDict);

            if (!mAllPacks.ContainsKey(p.id)) {
                mAllPacks.Add(p.id, p);
            } else {
                Debug.LogWarning(string.Format ("Warning - attempting to add pack with id '{0}' when already present - just unlocking instead", p.id));
            }

            // Owned packs are always unlocked; Unlock writes the metadata and raises PackUnlocked
            // only if the pack was still locked.
            Unlock(p.id);

            if (ldr.assetBundle != null)
            {
                // The bundle is unloaded once its pack metadata has been read.
                AssetBundleManager.UnloadAssetBundle(ldr.assetBundle.Bundle);
            }

            ldr.Dispose();
        };
        loader.LoadAssetsFailed += (string message) =>  {
            loader.Dispose();
            UnityGate.ErrorLog("ERROR - failed to load latest bundle for:" + pack.id + " - " + message);
            // A failed load still advances the counter, so local loading can complete; the success
            // path advances it through InitializeLocalAssetPack.
            IncrementLocalPackCounter();
        };
        loader.Load(pack.id);
    }

    private static void ParseRemotePacks(string packURL = null) {
        Action<AssetPackManifest> packListLoaded = (AssetPackManifest obj) => {
            PackListLoaded(obj);
        };
        Action<string> loadPackListFailed = (string error) => {
            LoadPackListFailed(error);
        };
        if (UnityGate.InternetConnectionAvailable())
        {
            CatalogApi.Instance.RequestPacks(packListLoaded, loadPackListFailed, environment);
        } else 
        {
            // Somehow, our store is only initialized when it gets remote data
            Debug.Log("Short circuiting store initialization because no network");
            ShortCircuitInitialization();
        }
    }

    // Possible forced initialization without remote data
    private static void ShortCircuitInitialization()
    {
        // Both remote flags are forced true, so StoreInitialized then depends only on local packs.
        remotePacksLoaded = true;
        storeInfoLoaded = true;
        CheckInitStatus();
    }

    private static void PackListLoaded(AssetPackManifest manifest) {

        // Thumbnails are fetched before the remote packs are registered.
        CatalogApi.Instance.RequestProductTextures(manifest, new System.Action<AssetPackManifest>(PackTexturesLoaded), new System.Action<string>(LoadPackTexturesFailed));
    }

    private static void LoadPackListFailed(string error) {
        UnityGate.ErrorLog("Load Pack List Failed: " + error);
        ShortCircuitInitialization();
    }

    private static void PackTexturesLoaded(AssetPackManifest manifest) {
        // A pack already registered under the same id keeps its entry, and the remote copy's
        // entitlements are not merged.
        foreach (AssetPack pack in manifest.objects) { 
            if (!mAllPacks.ContainsKey(pack.id)) {
                mAllPacks.Add(pack.id, pack);
                mAllEntitlements = MergeEntitlements(mAllEntitlements, pack.EntitlementDict);
            } else {
                Debug.LogWarning(string.Format("WARNING - attempting to add pack with id '{0}' when already present - skipping", pack.id));
            }
        }

        remotePacksLoaded = true;

        if (RemotePacksInitialized != null) {
            RemotePacksInitialized();
        }

        // storeInfoLoaded stays false until ProductsRequestCompleted or ProductsRequestFailed
        // runs.
        RequestProductInfoFromStore();
    }

    private static void LoadPackTexturesFailed(string error) {
        UnityGate.ErrorLog("Load Pack Textures Failed: " + error);
        ShortCircuitInitialization();
    }

    /// <summary>
    /// entitled is compared as the string "true". A downloaded pack is unlocked in memory only,
    /// without the PackUnlocked event or a metadata write; an entitled pack that is not downloaded
    /// goes through purchase recovery.
    /// </summary>
    public static void ProductInfoSuccess(string id, string price, string description, string entitled = "false") {
        AssetPack p = GetPack(id);
        if (p != null)
        {
            p.price = price;
            p.description = description;
            if (entitled == "true")
            {
                if (PackIsDownloaded(p))
                {
                    p.Unlock();
                }
                else
                {
                    PurchaseRecovered(id, price, description);
                }
            }
        }
    }

    public static void ProductInfoError(string error) {
        UnityGate.ErrorLog("Error retrieving info from store - " + error);
    }

    public static void ProductsRequestCompleted(string invalidProductIds) {
        // An empty string yields one empty id, which matches no pack.
        String[] invalidIds = invalidProductIds.Split(',');
        foreach (string invalidId in invalidIds)
        {
            AssetPack pack = GetPack(invalidId);
            // Protected packs stay even when the store reports their ids as invalid.
            if(pack != null && !PackIsProtected(pack))
            {
                mAllPacks.Remove(pack.id);
            }
        }

        // Set however many ids were removed.
        storeInfoLoaded = true;
        CheckInitStatus();
    }

    public static void ProductsRequestFailed(string error)
    {
        // The error is shown, and the store then completes without product info.
        UnityGate.AlertMessage(error);
        // Ideally, this method will somehow let the user know that something went wrong
        // - For now, we just initialize the store without product info 
        ShortCircuitInitialization();
    }

    private static bool PackIsProtected(AssetPack pack)
    {
        return pack.id == BASIC_MALE_PACK || 
               pack.id == BASIC_FEMALE_PACK || 
               pack.isUnlocked;
    }

    /// <summary>
    /// An already-unlocked pack returns early, so PackUnlocked fires and the metadata is written
    /// only on the first unlock.
    /// </summary>
    public static void Unlock(string productId) {
        AssetPack pack = GetPack(productId);
        if (pack == null)
        {
            UnityGate.ErrorLog(string.Format("ERROR - failed to get pack '{0}' in Unlock()!", productId));
            return;
        }
        if (pack.isUnlocked)
        {
            return;
        }
        pack.Unlock();
        if (PackUnlocked != null)
        {
            PackUnlocked(productId);
        }

        string packJson = CatalogApi.PackMetadataPathLocal(productId);
        JsonHelper.SerializeToJsonAtPath<AssetPack>(pack, packJson, JsonHelper.PolymorphicSettings(TypeNameHandling.Auto));
    }

    /// <summary>
    /// A pack that is unknown or not downloaded is fetched through AssetLoader, given the store's
    /// price and description, and finished with or without a thumbnail. A downloaded pack is just
    /// unlocked.
    /// </summary>
    public static void PurchaseRecovered(string id, string price, string description) {
        AssetPack localPack = GetPack(id);
        if (!PackIsDownloaded(localPack))
        {
            AssetLoader loader = AssetLoader.Create(id);
            loader.AssetsLoaded += (AssetLoader ldr) => {
                AssetPack p = ldr.pack;

                p.price = price;
                p.description = description;
                if (!string.IsNullOrEmpty(p.thumbnailURL))
                {
                    CatalogApi.Instance.RequestProductTexture(p,
                        (AssetPack pack, Texture tex) => {
                            FinishPurchaseRecovery(pack, tex);
                        },
                    (error) => {
                        // A failed thumbnail fetch still finishes the recovery, without a texture.
                        FinishPurchaseRecovery(p);
                    });
                }
                else 
                {
                    FinishPurchaseRecovery(p);
                }

                if (ldr.assetBundle != null)
                {
                    AssetBundleManager.UnloadAssetBundle(ldr.assetBundle.Bundle);
                }

                ldr.Dispose();
            };
            loader.LoadAssetsFailed += (string message) => {
                loader.Dispose();
                UnityGate.ErrorLog("ERROR - failed to load recovered purchase:" + id + " - " + message);
            };
            loader.Load(id);
        }
        else 
        { // No need to make a local asset, because we already have one! Just unlock it.
            // This branch is reached only when PackIsDownloaded is true, which requires a non-null
            // pack.
            AssetPack recoveredPack = GetPack(id);
            if(!recoveredPack.isUnlocked)
            {
                Unlock(recoveredPack.id);
            }
        }
    }

    private static void FinishPurchaseRecovery(AssetPack p, Texture tex = null)
    {
        // If the id was already registered, the existing entry is re-read below and receives the
        // thumbnail and unlock, and the newly loaded copy is dropped.
        if (!mAllPacks.ContainsKey(p.id))
        {
            mAllPacks.Add(p.id, p);
        }
        p = GetPack(p.id);
        if(tex != null)
        {
            p.thumbnail = tex as Texture2D;
        }

        // Unlock writes the metadata JSON at the path PackIsDownloaded checks, if the pack was
        // still locked.
        Unlock(p.id);

        if (RecoveredPurchase != null)
        {
            RecoveredPurchase(p.id);
        }
    }
}
