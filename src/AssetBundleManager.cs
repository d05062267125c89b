using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Manages downloads and loading of asset bundles. Individual bundles
/// downloaded using the <code>DownloadAssetBundle</code> method will
/// remain cached, for the same url and version.
/// </summary>
public static class AssetBundleManager
{
	// A cache entry: a loaded asset bundle together with the url and
	// version it was loaded for.
	
	private class Payload
	{
		public AssetBundle assetBundle;
		public int version;
		public string url;

		public Payload (string url, int version, AssetBundle assetBundle)
		{
			this.url = url;
			this.version = version;
			this.assetBundle = assetBundle;
		}
	}
		
	static AssetBundleManager()
	{
	}

	/// <summary>
	/// Guards currentDownloads and the registration of deferred success handlers.
	/// </summary>
	private static UnityEngine.Object _locker = new UnityEngine.Object ();

	public static void UnloadAssetBundle (AssetBundle bundle)
	{
		var removeCache = new List<string> ();
		// Keys are collected first, because removing from a Dictionary while enumerating it
		// throws.
		foreach (var pair in cache) {
			if (bundle == pair.Value.assetBundle) {
				removeCache.Add (pair.Key);
			}
		}
		foreach (string remove in removeCache) {
			cache.Remove (remove);		
		}
		// Unload(true) also destroys every object already loaded from this bundle.
		bundle.Unload (true);
	}
	
	private static void PrintCache ()
	{
		string cacheKeys = string.Empty;
		foreach (string key in cache.Keys) {
			cacheKeys += key + ",\n";
		}
		Debug.Log ("**CACHE KEYS:\n" + cacheKeys + "========================");
	}
	
	public static AssetBundle GetAssetBundle (string url, int version)
	{	
		// The version is appended as text, so "…/pack" with version 3 becomes the key "…/pack3".
		string cacheKey = url + version.ToString ();

		Payload cached;
		if (cache.TryGetValue(cacheKey, out cached))
			return cached.assetBundle;

		return null;
	}
	
	public static string GetAssetBundleCachePath (string url, int version)
	{
		//assume the file name is the fourth to last part of the uri
		var uris = url.Split ('/');
		var bundleName = uris [uris.Length - 4];
		bundleName += "_Android";
		bundleName += ".assetbundle";
		return Path.Combine (CatalogApi.PackPathLocal (), bundleName);
	}
	
	/// <summary>
	/// The cached asset bundle
	/// </summary>
	private static AssetBundle cachedAssetBundle;
	
	/// <summary>
	/// Gets the asset bundle from disk.
	/// </summary>
	/// <returns>The asset bundle from disk.</returns>
	/// <param name="filePath">File path.</param>
	public static IEnumerator GetAssetBundleFromDisk (string filePath)
	{
		if (File.Exists (filePath)) {
			string fileUrl = string.Format ("file://{0}", filePath);
			Debug.Log (string.Format ("AssetBundleManager: Loading from disk cache: {0}", fileUrl));
			using (WWW www = new WWW(fileUrl)) {
				yield return www;
				// A coroutine cannot return a value, so the result goes through this static field.
				// The caller reads it and then clears it.
				cachedAssetBundle = www.assetBundle;
				if (cachedAssetBundle == null) {
					// This is usually a WWWErorr as KeyNotFoundException,
					// which would mean the AssetBundle cache file is corrupted.
					// Let's delete the file then to give it another chance to download.
					Debug.Log ("AssetBundleManager: Deleting local file, because assetBundle is null");
					// With the file gone, the next request downloads a fresh copy.
					File.Delete(filePath);
				}
			}
		}
	}

	/// <summary>
	/// The cache keys (url plus version) of the asset bundles that are
	/// currently being downloaded.
	/// </summary>
	private static List<string> currentDownloads = new List<string>();

	/// <summary>
	/// If multiple requests come in for the same asset bundle while
	/// it's in the process of being downloaded from the server, just
	/// attach the handlers to these events, by cache key, so they're fired upon
	/// success or failure.
	/// </summary>
	private static Dictionary<string, Action<AssetBundle>> DeferredDownloadSuccess = new Dictionary<string, Action<AssetBundle>>();
	private static Dictionary<string, Action<string>> DeferredDownloadError = new Dictionary<string, Action<string>>();

	/// <summary>
	/// Downloads an asset bundle and stores it in the cache, or uses an
	/// existing cached asset bundle if the same url and version combination
	/// has already been loaded.
	/// </summary>
	/// <returns>The enumerator for the coroutine executing the download
	/// task. The asset bundle is passed to <code>successHandler</code>.</returns>
	/// <param name="url">The url for the asset bundle.</param>
	/// <param name="version">The version of the asset bundle.</param>
	/// <param name="bundleName">The title reported in the progress info.</param>
	/// <param name="successHandler">Called with the loaded asset bundle.</param>
	/// <param name="errorHandler">Called with an error message on failure.</param>
	/// <param name="progressHandler">Called with download and loading progress.</param>
	public static IEnumerator DownloadAssetBundle (
		string url,
		int version,
		string bundleName,
		Action<AssetBundle> successHandler,
		Action<string> errorHandler,
		Action<ProgressInfo> progressHandler
	) {
		Action<AssetBundle> deferredSuccess;
		Action<string> deferredError;
		if (progressHandler == null)
			progressHandler = delegate {};
		lock (_locker) {
			// A repeat request for a key in progress only registers its success and error handlers.
			// It gets no progress callbacks.
			if (currentDownloads.Contains(url + version.ToString())) {
				// Defer this until after the bundle has been downloaded.
				DeferredDownloadSuccess.TryGetValue(url + version.ToString(), out deferredSuccess);
				DeferredDownloadError.TryGetValue(url + version.ToString(), out deferredError);
				DeferredDownloadSuccess[url + version.ToString()] = deferredSuccess + successHandler;
				DeferredDownloadError[url + version.ToString()] = deferredError + errorHandler;
				yield break;
			}

			// The key is added before the first yield, so a coroutine starting on a later frame
			// sees it.
			currentDownloads.Add(url + version.ToString());
		}

		AssetBundle bundle = null;

		// Try to load the bundle from the in-memory cache.
		Debug.Log ("AssetBundleManager: Checking if Asset Bundle is in memory cache: " + url + version.ToString());
		bundle = GetAssetBundle (url, version);		
		// On a memory hit bundle is non-null, so the disk and download steps below are skipped.
		if (bundle != null) {
			lock (_locker) {
				currentDownloads.Remove(url + version.ToString());
			}
			if (successHandler != null)
				successHandler (bundle);
		}
			
		if (bundle == null)
		{
			string cachePath = null;						
			if (!url.Contains("file://")) { // No need to cache files that are already embedded.								
				// Check in disk Cache.
				cachePath = AssetBundleManager.GetAssetBundleCachePath (url, version);
				Debug.Log (string.Format ("Checking disk cache for asset bundle at cachePath: {0}", cachePath));
				var diskLoad = GetAssetBundleFromDisk (cachePath);
				while (diskLoad.MoveNext ())
					yield return diskLoad.Current;
				bundle = cachedAssetBundle;
				// Cleared so a later disk miss cannot pick up this bundle.
				cachedAssetBundle = null;
			}

			// If bundle is not available in the disk cache,
			// download it from the server.
			ProgressInfo pi = new ProgressInfo ();
			pi.Title = bundleName;
			if (bundle == null)
			{
				bool isLocal = url.Contains ("file://");
				Debug.Log (string.Format ("AssetBundleManager: Getting Asset Bundle from {1}: {0}", url, (isLocal ? "file" : "web")));
				
				using (WWW download = new WWW(url))
				{
					// File accessed locally, download time is about nill, lets update the UI
					// early to prevent it not appearing at all to the user.
					// This gets the avatar special case where local bundles need to look like they take a bit to load.
					pi.Title = bundleName;	
					
					// A local load finishes almost at once, so Loading is reported before waiting
					// so the UI appears at all.
					if (isLocal) {
						pi.Status = ProgressInfo.LoadingStatus.Loading;		
						progressHandler (pi);
						yield return download;
					}
					else {
						progressHandler (pi);

						while (!download.isDone) {
							pi.Status = ProgressInfo.LoadingStatus.Downloading;
							pi.DownloadProgress = download.progress;
							progressHandler (pi);
							// Waits one frame, so progress is reported once per frame.
							yield return 0;
						}
						
						pi.Status = ProgressInfo.LoadingStatus.Loading;
						progressHandler (pi);					
					}
					if (download.error != null)			
					{
						Debug.Log (string.Format ("AssetBundleManager: Download error: {0}", download.error));
						EndDownload (url + version.ToString (), out deferredSuccess, out deferredError);
						
						if (errorHandler != null)
							errorHandler (download.error);		
						if (deferredError != null)
							deferredError (download.error);
						
						yield break;
					}				
					else
					{
						Debug.Log (string.Format ("AssetBundleManager: Download complete: {0}", download.url));							
						bundle = download.assetBundle;

						// Do not cache assets that are already embedded.
						if (!url.Contains("file://") && bundle != null) 
						{
							// Save download to cachePath because it isn't there yet.
							File.WriteAllBytes(cachePath, download.bytes);						

							// Save in cache table.
							cache[CatalogApi.PathToUrl(cachePath) + version.ToString()] = new Payload (cachePath, version, bundle);
						}

						pi.Status = ProgressInfo.LoadingStatus.Complete;
						progressHandler (pi);					
					}
				}
			}
				
			// After this point, the bundle is available (either from the cache
			// or the download), so all outstanding requests are triggered.
			cache [url + version.ToString ()] = new Payload(url, version, bundle);
			
			EndDownload (url + version.ToString (), out deferredSuccess, out deferredError);

			if (bundle == null)
			{
				// This can happen if the bundle downloaded correctly but a loop or something died while reading the bundle.
				// We should check in the cache if so and delete it or move it.
				if (errorHandler != null)
					errorHandler ("Bundle could not be loaded. Please try using the pack again.");
				if (deferredError != null)
					deferredError ("Bundle could not be loaded. Please try using the pack again.");
				yield break;
			}
			
			// Run progress handlers for loading assetbundle complete.
			if (progressHandler != null) {
				pi.DownloadProgress = 1.0f;
				pi.Status = ProgressInfo.LoadingStatus.Complete;
				progressHandler (pi);
			}

			if (successHandler != null)
				successHandler (bundle);
			if (deferredSuccess != null)
				deferredSuccess (bundle);
		}
	}

	/// <summary>
	/// Ends the download of a cache key and hands back the handlers deferred on it, so each fires
	/// exactly once.
	/// </summary>
	private static void EndDownload (string key, out Action<AssetBundle> deferredSuccess, out Action<string> deferredError)
	{
		lock (_locker) {
			currentDownloads.Remove(key);
			DeferredDownloadSuccess.TryGetValue(key, out deferredSuccess);
			DeferredDownloadError.TryGetValue(key, out deferredError);
			DeferredDownloadSuccess.Remove(key);
			DeferredDownloadError.Remove(key);
		}
	}

	/// <summary>
	/// Manages the cache of asset bundles. One asset bundle is cached
	/// for each unique combination of url and version.
	/// </summary>
	private static Dictionary<string, Payload> cache = new Dictionary<string, Payload> ();
}
