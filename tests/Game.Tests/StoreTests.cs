/*
 * Drives the in-game store end to end. Each Session runs the app through text commands such as
 * taps, waits, `show` and screen dumps, against a local StoryServers. Assertions read what the
 * session printed and the files it wrote under its data folder. Onboarded and ServersData give
 * every test its own temporary folders to edit, and Bare resets the engine and the catalog object
 * for tests that call CatalogApi directly. Packs, Ids and Locked parse screen dumps and log lines
 * into pack lists, id lists and lock badges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// The pack id most tests use: the store lists it as the locked "CITY BACKGROUNDS" pack, and a
    /// purchase leaves id + ".json" and id + "_Android.assetbundle" in the packs folder.
    /// </summary>
    const string City = "com.ixterex.pack.city_backgrounds";

    /// <summary>The store's own classes alone, without the scenes: a new storage folder, the .example servers at the port.</summary>
    static string Bare(int port = 9)
    {
        // Discards the catalog object and engine state left by an earlier test before the new
        // folder is set up, so Bare must run before a test touches CatalogApi.Instance.
        UnityEngine.Object.DestroyImmediate(CatalogApi.Instance.gameObject);
        Engine.Reset();
        string data = Onboarded();
        // Creates the packs subfolder up front; pack files are looked for under data/packs.
        Directory.CreateDirectory(Path.Combine(data, "packs"));
        Application.persistentDataPath = data;
        // Points ".example" hosts at this port; tests that need answers pass servers.Port, and the
        // one that only loads local files keeps the default 9.
        WWW.HostMap["example"] = "127.0.0.1:" + port;
        // The Phone is built for what its constructor does; the reference itself is not kept.
        new Device.Phone(new Device.DeviceSettings { DataFolder = Path.Combine(data, "device") });
        return data;
    }
    /// <summary>
    /// Each Engine.Frame advances the game by one frame, which is how queued downloads and
    /// callbacks get to run in tests without a Session.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

    static Session Online(StoryServers servers, string data = null)
    {
        // Without "--online" the session runs offline, as the restart in the purchase test and the
        // offline test rely on.
        return new Session(data, "--online", "--servers", "127.0.0.1:" + servers.Port);
    }
    /// <summary>A data folder whose phone has seen the onboarding already.</summary>
    static string Onboarded()
    {
        // A new GUID folder per call keeps device, pack and story state from leaking between
        // tests; the "onboarded" marker file is what lets the phone skip onboarding.
        string data = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(data, "device"));
        File.WriteAllText(Path.Combine(data, "device", "onboarded"), "1");
        return data;
    }
    /// <summary>A copy of the servers' shipped data, to edit.</summary>
    internal static string ServersData()
    {
        // Every file under the shipped servers-data tree is copied with its relative path kept, so
        // a test can move, delete or rewrite bundles, catalogs or capabilities without touching
        // the shared original.
        string copy = Path.Combine(Path.GetTempPath(), "story-tests", Guid.NewGuid().ToString("N"));
        foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "servers-data"), "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(copy, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "servers-data"), f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        return copy;
    }
    /// <summary>From the home screen: CREATE and the story screen; returns all it printed.</summary>
    static string Create(Session s)
    {
        // The waits let the home screen and then the story screen settle; the outputs are joined
        // with newlines so Ids can search them line by line.
        return s.Do("wait 1") + "\n" + s.TapOn("[create-up]") + "\n" + s.Do("wait 1");
    }
    static string Open(Session s, string label)
    {
        return s.TapOn(label) + "\n" + s.Do("wait 1");
    }
    /// <summary>The labels of the background packs listed, in order.</summary>
    static List<string> Packs(Session s)
    {
        // Only Button or Style lines at x 896 are read as the pack column. A quoted label is kept
        // and an unquoted line becomes "". Everything up to and including "DOODLE" is dropped. For
        // example, DOODLE, FREE BACKGROUNDS, CITY BACKGROUNDS gives [FREE BACKGROUNDS, CITY
        // BACKGROUNDS], and with no DOODLE the list is empty.
        return s.Screen().Split('\n').Where(l => l.StartsWith("Button (896,") || l.StartsWith("Style (896,"))
            .Select(l => l.Contains('"') ? l.Split('"')[1] : "").SkipWhile(l => l != "DOODLE").Skip(1).ToList();
    }
    /// <summary>The pack ids a device line lists after the words, e.g. "products requested ".</summary>
    static string[] Ids(string said, string words)
    {
        // First throws if no line has the words; the rest of that line is split on commas without
        // trimming, so "products requested a,b" yields ["a", "b"].
        string line = said.Split('\n').First(l => l.Contains(words));
        return line.Substring(line.IndexOf(words) + words.Length).Split(',');
    }
    /// <summary>Whether what shows the label wears the lock badge.</summary>
    static bool Locked(Session s, string label)
    {
        // The label's rect is printed the way the screen dump prints it, with invariant culture so
        // decimals use a dot. For example {896, 120, 200, 40} becomes "(896,120 200x40)". Any line
        // with that exact rect ending in "[locked]" counts as locked.
        float[] r = s.RectOf(label);
        string rect = string.Format(CultureInfo.InvariantCulture, "({0},{1} {2}x{3})", r[0], r[1], r[2], r[3]);
        return s.Screen().Split('\n').Any(l => l.Contains(rect) && l.EndsWith("[locked]"));
    }

    [Fact]
    public void OnlineTheStoreKnowsTheRemotePacksAndListsTheBackgroundPackLockedAfterTheFreeOne()
    {
        using (var servers = new StoryServers())
        using (var s = Online(servers, StorySceneTests.Onboarded()))
        {
            // Create's output holds the device's "products requested" and "not on sale:" log lines
            // parsed below.
            string said = Create(s);
            Assert.DoesNotContain("Exception", said);
            // The ids the servers' catalog offers for sale.
            string[] served = { "com.ixterex.pack.basic", City, "com.ixterex.pack.extended_gami", "com.ixterex.pack.tts" };
            // Every requested id must be one the servers offer or the free pack; a stray id fails
            // the subset check.
            Assert.Subset(new HashSet<string>(Ids(said, "products requested ")), new HashSet<string>(served.Append("com.ixterex.pack.free_backgrounds")));
            Assert.Contains("com.ixterex.pack.free_backgrounds", Ids(said, "not on sale: "));
            Assert.Empty(Ids(said, "not on sale: ").Intersect(served));
            // Opening the background screen shows the free pack first and the paid one after it,
            // with the lock badge only on the paid one.
            Open(s, "\"BACKGROUND\"");
            Assert.Equal(new[] { "FREE BACKGROUNDS", "CITY BACKGROUNDS" }, Packs(s));
            Assert.Contains("\"CITY BACKGROUNDS\" [" + City + "]", s.Screen());
            Assert.True(Locked(s, "\"CITY BACKGROUNDS\""));
            Assert.False(Locked(s, "\"FREE BACKGROUNDS\""));
        }
    }

    [Fact]
    public void APurchaseUnlocksThePackAndItsFeaturesAndTheNextStartOfflineFindsThemOwned()
    {
        string data = Onboarded(), packs = Path.Combine(data, "packs");
        using (var servers = new StoryServers())
        using (var s = Online(servers, data))
        {
            // The purchase prompt is logged when the locked pack is tapped; the tts and basic buys
            // also unlock the TYPE button checked in the offline session.
            Create(s);
            Open(s, "\"BACKGROUND\"");
            Assert.Contains("store: prompts the purchase of " + City, Open(s, "\"CITY BACKGROUNDS\""));
            s.Buy(City);
            s.Buy("com.ixterex.pack.tts");
            s.Buy("com.ixterex.pack.basic");
            Assert.False(Locked(s, "\"CITY BACKGROUNDS\""));
            Assert.True(File.Exists(Path.Combine(packs, City + ".json")));
            Assert.True(File.Exists(Path.Combine(packs, City + "_Android.assetbundle")));
            Assert.True(File.Exists(Path.Combine(packs, "com.ixterex.pack.tts.json")));
            Assert.True(File.Exists(Path.Combine(packs, "com.ixterex.pack.basic.json")));
            // Picking the street background makes it the saved one, which the offline start then
            // shows on Surface.
            Open(s, "[" + City + ".bg.street_thumbnail]");
            Open(s, "\"BACKGROUND\"");
        }
        // Without "--online" this start can only know the city pack from the files the first
        // session saved.
        using (var s = new Session(data))
        {
            Create(s);
            Assert.Contains(City + ".bg.street ", s.Do("show Surface"));
            Open(s, "\"BACKGROUND\"");
            Assert.Equal(new[] { "FREE BACKGROUNDS", "CITY BACKGROUNDS" }, Packs(s));
            Assert.False(Locked(s, "\"CITY BACKGROUNDS\""));
            Open(s, "\"FREE BACKGROUNDS\"");
            // Switching to the free kitchen background saves it, so the last session below has a
            // background that needs no downloaded bundle.
            Open(s, "[com.ixterex.pack.free_backgrounds.bg.kitchen_thumbnail]");
            Open(s, "\"BACKGROUND\"");
            Open(s, "\"MESSAGE\"");
            Open(s, "\"TEXT\"");
            Assert.False(Locked(s, "\"TYPE\""));
        }
        // With the city bundle gone, the next start still shows the kitchen background saved
        // above.
        File.Delete(Path.Combine(packs, City + "_Android.assetbundle"));
        using (var s = new Session(data))
        {
            Create(s);
            Assert.Contains("com.ixterex.pack.free_backgrounds.bg.kitchen ", s.Do("show Surface"));
        }
    }

    [Fact]
    public void ABundleThatFailedToDownloadIsAskedForAgainOnTheNextTap()
    {
        string serversData = ServersData(), bundle = Path.Combine(serversData, "bundles", City);
        // Moving the city bundle folder away makes its download fail; moving it back before the
        // second tap checks that the failure was not remembered.
        Directory.Move(bundle, bundle + ".away");
        using (var servers = new StoryServers(serversData))
        using (var s = Online(servers, Onboarded()))
        {
            Create(s);
            Open(s, "\"BACKGROUND\"");
            Assert.Contains("alert: The pack failed to load.", Open(s, "\"CITY BACKGROUNDS\""));
            Directory.Move(bundle + ".away", bundle);
            Open(s, "\"CITY BACKGROUNDS\"");
            Assert.Contains("[" + City + ".bg.street_thumbnail]", s.Screen());
        }
    }

    [Fact]
    public void EachBundleRequestGetsItsOwnBundleOrErrorAndNeedsNoProgressHandler()
    {
        // Files a and b are copies of the embedded free pack's bundle, and c does not exist, so
        // its requests must fail.
        string data = Bare(), a = Path.Combine(data, "a.assetbundle"), b = Path.Combine(data, "b.assetbundle");
        File.Copy(CatalogApi.ProductAssetPathEmbedded("com.ixterex.pack.free_backgrounds"), a);
        File.Copy(a, b);
        var got = new List<string>();
        // Every request is for version 1 of the file's URL and reports the bundle's name or
        // "failed"; one request passes a null progress handler.
        Action<string, string, Action<ProgressInfo>> ask = (who, path, progress) => CatalogApi.Instance.RequestAssetBundle(
            CatalogApi.PathToUrl(path), 1, who, bundle => got.Add(who + ": " + bundle.name), error => got.Add(who + ": failed"), progress);
        ask("a", a, null);
        ask("b", b, p => { });
        ask("b again", b, p => { });
        ask("c", Path.Combine(data, "c.assetbundle"), p => { });
        ask("c again", Path.Combine(data, "c.assetbundle"), p => { });
        Frames(3);
        // Each of the five requests, duplicates included, gets exactly one answer. The list is
        // sorted because the order in which they finish is not fixed.
        Assert.Equal(new[] { "a: a", "b again: b", "b: b", "c again: failed", "c: failed" }, got.OrderBy(g => g));
    }

    [Fact]
    public void APackLoadsWithoutASuccessListenerKeepsItsDownloadThroughAPauseAndTheNewestCopyIsTheServedOne()
    {
        using (var servers = new StoryServers())
        {
            // Bare with the servers' port, so the catalog calls reach this StoryServers with no
            // scenes loaded.
            Bare(servers.Port);
            var said = new List<string>();
            CatalogApi.Instance.AssetPackMetadataNewestLoaded += (id, pack) => said.Add(id + " " + pack.version);
            string tts = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "servers-data", "catalog", "com.ixterex.pack.tts.json"));
            // A tts bundle request with no success or failure callbacks, so the test only sees it
            // through the metadata event.
            CatalogApi.Instance.RequestNewestAssetBundle(AssetPack.CreateFromJson(tts), null, null);
            CatalogApi.Instance.RequestAssetPackMetadataNewest(City);
            AssetLoader loader = AssetLoader.Create(City);
            // Any load failure message lands in said and breaks the equality below.
            loader.LoadAssetsFailed += said.Add;
            loader.Load(City);
            Frames(10);
            Assert.True(loader.Loaded);
            // The pause and resume come after loading; the downloaded bundle must still be on disk
            // afterwards.
            loader.OnApplicationPause(true);
            Frames(2);
            loader.OnApplicationPause(false);
            Assert.True(File.Exists(CatalogApi.ProductAssetPathLocal(City)));
            // The metadata event fired twice for the city pack and once for tts, each reporting
            // version 1.
            Assert.Equal(new[] { City + " 1", City + " 1", "com.ixterex.pack.tts 1" }, said.OrderBy(l => l));
        }
    }

    [Fact]
    public void RestoreOnlineAsksTheDeviceWhichFindsNothingAndNoPackChanges()
    {
        string data = Onboarded();
        using (var servers = new StoryServers())
        using (var s = Online(servers, data))
        {
            Create(s);
            Open(s, "[info-up]");
            // Restore on a device with no purchases logs none found and leaves the pack locked and
            // the packs folder without any JSON.
            Assert.Contains("store: restoring purchases: none found", s.TapOn("\"RESTORE\""));
            Create(s);
            Open(s, "\"BACKGROUND\"");
            Assert.True(Locked(s, "\"CITY BACKGROUNDS\""));
            Assert.Empty(Directory.GetFiles(Path.Combine(data, "packs"), "*.json"));
        }
    }

    [Fact]
    public void ServerMessagesShowOneAfterAnotherAndOnlyStickyOnesComeBack()
    {
        string data = Onboarded();
        using (var servers = new StoryServers())
        {
            var asked = new List<string>();
            // Every request line the servers answer is recorded, to check what the client
            // reported.
            servers.Served += asked.Add;
            using (var s = Online(servers, data))
            {
                string said = Create(s);
                Assert.Contains("server message: Welcome! New city backgrounds are in the store.", said);
                Assert.DoesNotContain("Tell us what you think", said);
                // Answering yes to the first message brings the next one; no after the last shows
                // nothing more.
                Assert.Contains("server message: Tell us what you think", s.Do("yes"));
                Assert.DoesNotContain("server message", s.Do("no"));
            }
            using (var s = Online(servers, data))
            {
                // On the next start the seen welcome stays away and only the sticky message
                // returns.
                string said = Create(s);
                Assert.DoesNotContain("Welcome!", said);
                Assert.Contains("server message: Tell us what you think", said);
            }
            // The phone-home request sends the ids the client saved as seen.
            Assert.Contains(asked, l => l.StartsWith("GET /api/phonehome/?build=GGP&seen=,1 "));
        }
    }

    [Fact]
    public void CapabilitiesTurnedOffRefuseTextAndLinkSharingWithTheServersMessageAndAServerDownLeavesThemOn()
    {
        string serversData = ServersData(), caps = Path.Combine(serversData, "capabilities.json");
        using (var servers = new StoryServers(serversData))
        {
            // The capabilities file is rewritten while the servers run, and each new session reads
            // the current text at its start.
            File.WriteAllText(caps, "{\"TTS\": {\"status\": \"disabled\", \"message\": \"Speech is off today.\"}}");
            using (var s = Online(servers, Onboarded()))
            {
                Create(s);
                Open(s, "\"MESSAGE\"");
                Assert.Contains("alert: Speech is off today.", Open(s, "\"TEXT\""));
                Assert.DoesNotContain("\"TYPE A MESSAGE\"", s.Screen());
            }
            // A second session checks the link capability with tts bought, so TEXT and TYPE open
            // and only SHARE LINK is refused.
            File.WriteAllText(caps, "{\"LNK\": {\"status\": \"off\", \"message\": \"Links are off today.\"}}");
            using (var s = Online(servers, Onboarded()))
            {
                Create(s);
                s.Buy("com.ixterex.pack.tts");
                Open(s, "\"MESSAGE\"");
                Open(s, "\"TEXT\"");
                Open(s, "\"TYPE\"");
                s.Do("type Hello there");
                s.Do("wait 2");
                Open(s, "\"SHARE\"");
                Assert.Contains("alert: Links are off today.", s.TapOn("\"SHARE LINK\""));
            }
        }
        // "--online" without "--servers" and after the servers are gone: the capabilities stay on,
        // so TEXT opens with no alert.
        using (var s = new Session(Onboarded(), "--online"))
        {
            Create(s);
            Open(s, "\"MESSAGE\"");
            Assert.DoesNotContain("alert:", Open(s, "\"TEXT\""));
            Assert.Contains("\"TYPE A MESSAGE\"", s.Screen());
        }
    }

    [Fact]
    public void OfflineOnlyTheEmbeddedPacksAreKnownAndNothingIsAsked()
    {
        var asked = new List<string>();
        using (var servers = new StoryServers())
        {
            servers.Served += asked.Add;
            // "--servers" without "--online": the session stays offline and must send none of the
            // catalog, capability or phone-home requests.
            using (var s = new Session(Onboarded(), "--servers", "127.0.0.1:" + servers.Port))
            {
                string said = Create(s);
                Assert.Contains("\"RESET\"", s.Screen());
                Assert.DoesNotContain("products requested", said);
                Assert.DoesNotContain("server message", said);
                Open(s, "\"BACKGROUND\"");
                Assert.Equal(new[] { "FREE BACKGROUNDS" }, Packs(s));
            }
        }
        // Checked after the servers are disposed, so every request they logged is included.
        Assert.DoesNotContain(asked, l => l.Contains("tags=") || l.Contains("/api/caps/") || l.Contains("/api/phonehome/"));
    }

    [Fact]
    public void BackgroundPacksListFreeThenOwnedByNameThenLockedNewestFirstAndPacksNotOnSaleAreDropped()
    {
        string serversData = ServersData(), city = File.ReadAllText(Path.Combine(serversData, "catalog", City + ".json"));
        // Writes a renamed copy of the city catalog under the given name and copies the city
        // thumbnail for it.
        Action<string, string> serve = (name, json) =>
        {
            File.WriteAllText(Path.Combine(serversData, "catalog", name + ".json"), json.Replace("city", name).Replace("City", name));
            File.Copy(Path.Combine(serversData, "thumbnails", City + ".png"), Path.Combine(serversData, "thumbnails", City.Replace("city", name) + ".png"));
        };
        // "beach" gets a later date than city, so it is the newer locked pack and is listed before
        // city.
        serve("beach", city.Replace("2014-03-01", "2014-05-01"));
        // "old" has no price line and must be reported not on sale and left out of the list.
        serve("old", city.Replace("\"price\": \"0.99\",", ""));
        JObject bare = JObject.Parse(city);
        // Removes the entitlement property from the city catalog's second background entry before
        // the servers read it.
        bare["backgrounds"][1]["entitlement"].Parent.Remove();
        File.WriteAllText(Path.Combine(serversData, "catalog", City + ".json"), bare.ToString());
        using (var servers = new StoryServers(serversData))
        using (var s = Online(servers, Onboarded()))
        {
            Assert.Contains(City.Replace("city", "old"), Ids(Create(s), "not on sale: "));
            Open(s, "\"BACKGROUND\"");
            Assert.Equal(new[] { "FREE BACKGROUNDS", "BEACH BACKGROUNDS", "CITY BACKGROUNDS" }, Packs(s));
            s.Buy(City);
            // After buying city, the owned pack moves ahead of the still-locked beach pack.
            Assert.Equal(new[] { "FREE BACKGROUNDS", "CITY BACKGROUNDS", "BEACH BACKGROUNDS" }, Packs(s));
        }
    }
}
