/*
 * These tests drive the game through a Session, which takes taps, drags, pinches, tilts and waits
 * as text commands and prints the screen, the surface texture and the draw calls back as text.
 * Each session starts from a freshly onboarded data folder from StorySceneTests, and most tests
 * reach the background screen through Open. Online tests start a local StoryServers and pass its
 * port, so remote packs, purchase prompts and bundle loads appear. The helpers parse that printed
 * text into numbers and saved JSON, and the assertions run on those. Two tests skip the Session
 * and call UI classes directly, after UnityEngine.Engine.Reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

public class BackgroundTests
{
    /// <summary>
    /// Pack ids from which the names under test are built: a background is
    /// "&lt;pack&gt;.bg.&lt;name&gt;" and its list thumbnail adds "_thumbnail".
    /// </summary>
    const string Free = "com.ixterex.pack.free_backgrounds", City = "com.ixterex.pack.city_backgrounds";
    static readonly string Art = Path.Combine(AppContext.BaseDirectory, "Resources");

    /// <summary>
    /// The extra arguments go after the server arguments, and every call gets a new onboarded data
    /// folder.
    /// </summary>
    static Session Online(Servers.StoryServers servers, params string[] more)
    {
        return new Session(StorySceneTests.Onboarded(), new[] { "--online", "--servers", "127.0.0.1:" + servers.Port }.Concat(more).ToArray());
    }
    /// <summary>From the start to the background screen.</summary>
    static void Open(Session s)
    {
        StorySceneTests.Create(s);
        Toggle(s);
    }
    /// <summary>BACKGROUND opens the screen, or closes it back to the story screen.</summary>
    static void Toggle(Session s)
    {
        // A quoted text taps the label that shows it. The one-second wait lets the screen change
        // finish before the next look.
        s.TapOn("\"BACKGROUND\"");
        s.Do("wait 1");
    }
    static void Tap(Session s, string what)
    {
        s.TapOn(what);
        s.Do("wait 1");
    }
    /// <summary>The surface's main texture: its name, size, scale and offset.</summary>
    static string Surface(Session s) { return s.Do("show Surface").Split('\n').Last(); }
    /// <summary>
    /// Returns scale x, scale y, offset x and offset y in that order. For example, "scale (0.50,
    /// 0.50) offset (0.25, 0.00)" gives {0.5, 0.5, 0.25, 0}. The pattern only takes unsigned
    /// decimals, so a line without one leaves the groups empty, and float.Parse then throws
    /// FormatException.
    /// </summary>
    static float[] Transform(Session s)
    {
        Match m = Regex.Match(Surface(s), @"scale \(([\d.]+), ([\d.]+)\) offset \(([\d.]+), ([\d.]+)\)");
        return Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }
    /// <summary>
    /// The saved story's background entry. The tests read its image, checksum, scaling and offset.
    /// </summary>
    static JToken SavedSet(string data) { return JObject.Parse(File.ReadAllText(Path.Combine(data, "current.json")))["cast"]["set"]; }
    /// <summary>The stamps drawn over the canvas with a material since the last look: their rects on the canvas.</summary>
    static List<float[]> Stamps(Session s, string material)
    {
        // The material is matched with Contains, so a bare material name also matches lines that
        // add a shader in brackets. Each rect comes back as x, y, width, height, and the tests
        // take x + width / 2 as a stamp's centre.
        return s.Do("drawn").Split('\n').Where(l => l.Contains("with " + material) && l.EndsWith("main texture brushCanvasRT"))
            .Select(l => Regex.Match(l, @"texture 1 at \(([\d.]+),([\d.]+) ([\d.]+)x([\d.]+)\)"))
            .Select(m => Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToList();
    }

    [Fact]
    public void PacksListTheFreePackAndALockedRemotePackAndOpeningOneListsItsBackgrounds()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers))
        {
            Open(s);
            // The [locked] marker shares the city pack's label rect, and only one screen line
            // carries it, so only the remote pack is locked.
            Assert.Equal(s.RectOf("\"CITY BACKGROUNDS\""), s.RectOf("[locked]"));
            Assert.Single(s.Screen().Split('\n'), l => l.Contains("[locked]"));

            Tap(s, "\"FREE BACKGROUNDS\"");
            // Counts the free pack's thumbnails in the opened list.
            Assert.Equal(8, s.Screen().Split('\n').Count(l => l.Contains("[" + Free + ".bg.") && l.Contains("_thumbnail]")));
            Tap(s, "\"CITY BACKGROUNDS\"");
            string screen = s.Screen();
            Assert.Contains("[" + City + ".bg.street_thumbnail]", screen);
            Assert.Contains("[" + City + ".bg.rooftop_thumbnail]", screen);
            Assert.DoesNotContain("[" + Free + ".bg.park_thumbnail]", screen);

            // Once a background of the new pack is shown, the bundle of the pack left is unloaded: it loads afresh.
            Tap(s, "[" + City + ".bg.street_thumbnail]");
            // The tap output and the wait output are joined, so the log line about loading the
            // free bundle from its StreamingAssets file URI counts even if it is printed during
            // the wait.
            Assert.Contains("Getting Asset Bundle from file: " + new Uri(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", Free + "_Android.assetbundle")).AbsoluteUri,
                s.TapOn("\"FREE BACKGROUNDS\"") + s.Do("wait 1"));
        }
    }

    [Fact]
    public void APickedBackgroundIsShownUnzoomedAndSavedWithTheStory()
    {
        string data = StorySceneTests.Onboarded();
        using (var s = new Session(data))
        {
            Open(s);
            // Zooms in first, so the pick must reset the transform. The two-second wait lets the
            // panels that a pinch hides come back before the drawer is tapped.
            s.Do("pinch 400 400 100 400");
            Assert.True(Transform(s)[0] < 1);
            s.Do("wait 2");
            Tap(s, "\"FREE BACKGROUNDS\"");
            Tap(s, "[" + Free + ".bg.kitchen_thumbnail]");
            Assert.Contains(Free + ".bg.kitchen 1024x768 scale (1.00, 1.00) offset (0.00, 0.00)", Surface(s));
            // Closing the screen before the session ends is what the saved image read afterwards
            // depends on.
            Toggle(s);
        }
        Assert.Equal(Free + ".bg.kitchen", (string)SavedSet(data)["image"]);
        using (var next = new Session(data))
        {
            StorySceneTests.Create(next);
            // The trailing space keeps a longer name that starts the same from matching.
            Assert.Contains(Free + ".bg.kitchen ", Surface(next));
        }
    }

    [Fact]
    public void ALockedPacksBackgroundPreviewsAndPromptsAndLeavingRevertsUntilThePackIsBought()
    {
        using (var servers = new Servers.StoryServers())
        using (var s = Online(servers))
        {
            Open(s);
            // Tapping a locked pack still lists its backgrounds and also logs a purchase prompt.
            Assert.Contains("prompts the purchase of " + City, s.TapOn("\"CITY BACKGROUNDS\"") + s.Do("wait 1"));
            Tap(s, "[" + City + ".bg.street_thumbnail]");
            Assert.Contains(City + ".bg.street ", Surface(s));
            // Leaving the screen with an unbought preview puts the pack's default park background
            // back.
            Toggle(s);
            Assert.Contains(Free + ".bg.park ", Surface(s));

            s.Buy(City);
            // After the purchase, this reopens the background screen.
            Toggle(s);
            Assert.DoesNotContain("[locked]", s.Screen());
            Tap(s, "\"CITY BACKGROUNDS\"");
            Tap(s, "[" + City + ".bg.street_thumbnail]");
            Toggle(s);
            Assert.Contains(City + ".bg.street ", Surface(s));
            Assert.Equal(City + ".bg.street", (string)SavedSet(s.DataFolder)["image"]);
        }
    }

    [Fact]
    public void CameraTakesAPhotoThatIsSavedWithTheStoryAndLoadsBack()
    {
        string data = StorySceneTests.Onboarded();
        string photo = Path.Combine(data, "device", "capturedbackground.png");
        // --camera gives a picture file as the camera feed, and the surface sizes show it as
        // 48x112.
        using (var s = new Session(data, "--camera", Path.Combine(Art, "UI", "tab-hidden.png")))
        {
            Open(s);
            Tap(s, "\"CAMERA\"");
            // The first CAMERA press shows the live feed and swaps BACKGROUND for CANCEL. The
            // second press takes the photo, and CANCEL goes away.
            Assert.Contains("WebCamTexture 48x112", Surface(s));
            Assert.DoesNotContain("\"BACKGROUND\"", s.Screen());
            Assert.Contains("\"CANCEL\"", s.Screen());
            Tap(s, "\"CAMERA\"");
            Assert.DoesNotContain("\"CANCEL\"", s.Screen());
            Tap(s, "[tab-hidden]");
            Assert.Contains("saved texture", s.TapOn("\"BACKGROUND\""));
        }
        JToken set = SavedSet(data);
        Assert.Equal(new Uri(photo).AbsoluteUri, (string)set["image"]);
        // The checksum must parse as a Guid, and the image is the file URI of
        // device/capturedbackground.png.
        Assert.True(Guid.TryParse((string)set["checksum"], out _), "the checksum does not name the photo: " + set);
        byte[] png = File.ReadAllBytes(photo);
        // In a PNG, bytes 16 to 23 are the IHDR width and height as big-endian 32-bit integers, so
        // this reads 48 by 112: the same size as the camera picture.
        Assert.Equal(new byte[] { 0, 0, 0, 48, 0, 0, 0, 112 }, png.Skip(16).Take(8).ToArray());
        using (var next = new Session(data))
        {
            StorySceneTests.Create(next);
            Assert.Contains("Texture2D 48x112", Surface(next));
            // Changing the mood saves the story again, and the photo must stay its image.
            StorySceneTests.Mood(next, "HAPPY");
        }
        Assert.Equal(new Uri(photo).AbsoluteUri, (string)SavedSet(data)["image"]);
        Assert.Contains("\"mood\":\"joy\"", File.ReadAllText(Path.Combine(data, "current.json")));
    }

    [Fact]
    public void LibraryPutsTheNewestCameraRollPictureOnTheSurface()
    {
        string data = StorySceneTests.Onboarded();
        using (var s = new Session(data))
        {
            Open(s);
            // With no camera-roll folder, LIBRARY only logs that there are no pictures.
            Assert.Contains("camera roll: no pictures", s.TapOn("\"LIBRARY\""));
            string roll = Path.Combine(data, "device", "camera-roll");
            Directory.CreateDirectory(roll);
            File.Copy(Path.Combine(Art, "gradient.128x128.png"), Path.Combine(roll, "older.png"));
            // The older file is backdated a day, so the newest by write time is the 48x112
            // picture, not the 128x128 gradient.
            File.SetLastWriteTimeUtc(Path.Combine(roll, "older.png"), DateTime.UtcNow.AddDays(-1));
            File.Copy(Path.Combine(Art, "UI", "tab-hidden.png"), Path.Combine(roll, "newer.png"));
            s.Do("wait 2");
            Tap(s, "\"LIBRARY\"");
            Assert.Contains("Texture2D 48x112", Surface(s));
        }
    }

    [Fact]
    public void PinchAndDragZoomAndPanTheBackgroundWhileThePanelsHideForASecond()
    {
        string data = StorySceneTests.Onboarded();
        using (var s = new Session(data))
        {
            Open(s);
            // The LIBRARY label's x is the panel's shown position. A pinch slides the panel right,
            // and after two seconds it is back at the same x.
            float x = s.RectOf("\"LIBRARY\"")[0];
            s.Do("pinch 400 400 100 400");
            float[] zoomed = Transform(s);
            Assert.True(zoomed[0] < 1);
            Assert.True(s.RectOf("\"LIBRARY\"")[0] > x, "the panel did not hide");
            s.Do("drag 300 300 500 500");
            // Dragging down the screen raises offset y.
            Assert.True(Transform(s)[3] > zoomed[3], "the drag did not pan");
            s.Do("wait 2");
            Assert.Equal(x, s.RectOf("\"LIBRARY\"")[0]);
            float[] shown = Transform(s);
            Toggle(s);
            JToken set = SavedSet(data);
            // The saved scaling and offset y match what was last shown, to two decimals.
            Assert.Equal(shown[0], (float)set["scaling"], 2);
            Assert.Equal(shown[3], (float)set["offset"]["y"], 2);
        }
    }

    [Fact]
    public void DoodleStampsAlongTheDragErasesFillsAndClears()
    {
        using (var s = new Session(StorySceneTests.Onboarded()))
        {
            Open(s);
            Tap(s, "\"DOODLE\"");
            foreach (string tool in new[] { "\"BRUSH\"", "\"ERASE\"", "\"FILL COLOR\"", "\"CLEAR\"" })
                Assert.Contains(tool, s.Screen());
            s.Do("drawn");
            s.Do("drag 400 600 600 600");
            // A 200-pixel drag must give more than twenty stamps, each at the default size of 36
            // by 32 canvas pixels.
            List<float[]> stamps = Stamps(s, "tmpBrushDrawMaterial (BrushDrawH)");
            Assert.True(stamps.Count > 20, stamps.Count + " stamps");
            // GUI (400..600, 600) on a 1024x768 screen is canvas x 428..578, y 112 on the 1024x512 canvas.
            foreach (float[] r in stamps)
            {
                Assert.InRange(r[0] + r[2] / 2, 428, 578.01f);
                Assert.Equal(112, r[1] + r[3] / 2, 2);
                Assert.Equal(new[] { 36f, 32f }, new[] { r[2], r[3] });
            }
            s.Do("wait 2");
            // Opening a drawer (or CLEAR, below) ends erasing, as the ERASE button then shows.
            Tap(s, "\"ERASE\"");
            Tap(s, "\"BRUSH\"");
            s.Do("drag 400 600 420 600");
            Assert.NotEmpty(Stamps(s, "tmpBrushDrawMaterial"));
            s.Do("wait 2");
            Tap(s, "\"ERASE\"");
            s.Do("drag 400 600 420 600");
            // After ERASE, the stamps use the erase material.
            Assert.NotEmpty(Stamps(s, "tmpBrushEraseMaterial (BrushEraseB)"));

            s.Do("wait 2");
            Tap(s, "\"FILL COLOR\"");
            // Filling turns the surface into the small fill texture.
            s.Do("tap 500 420");
            Assert.Contains("tmpFillRT 4x4", Surface(s));
            Assert.DoesNotContain("brushCanvasRT -> brushCanvasRT", s.Do("drawn")); // merges read no canvas they write
            s.Do("wait 2");
            s.Do("drag 200 700 300 700");
            Assert.NotEmpty(Stamps(s, "tmpBrushDrawMaterial"));
            s.Do("wait 2");
            Tap(s, "\"ERASE\"");
            // ERASE first, so the later drag shows that CLEAR also ends erasing. CLEAR keeps the
            // park background and clears the canvas with ClearFrameB.
            Tap(s, "\"CLEAR\"");
            Assert.Contains(Free + ".bg.park ", Surface(s));
            Assert.Contains("-> brushCanvasRT with ClearFrameB", s.Do("drawn"));
            s.Do("drag 200 700 300 700");
            Assert.NotEmpty(Stamps(s, "tmpBrushDrawMaterial"));
        }
        // Started in the character tester, the canvas has been enabled once only.
        using (var s = new Session(StorySceneTests.Onboarded(), "--scene", "CharacterTester"))
        {
            // In this scene no story is created. Toggle opens the background screen straight away.
            s.Do("wait 1");
            Toggle(s);
            Tap(s, "\"DOODLE\"");
            s.Do("drawn");
            s.Do("drag 400 600 420 600");
            Assert.NotEmpty(Stamps(s, "tmpBrushDrawMaterial"));
        }
    }

    // The rules the jobs rest on.

    [Fact]
    public void ZoomStaysBetweenATenthAndTheWholeTextureAndPanWithinIt()
    {
        using (var s = new Session(StorySceneTests.Onboarded()))
        {
            Open(s);
            // A pinch far past the limit clamps the scale at 0.1, and the reverse clamps it at 1
            // with the offset back at 0.
            s.Do("pinch 400 400 20 1000");
            Assert.Equal(0.1f, Transform(s)[0], 2);
            s.Do("pinch 400 400 1000 20");
            Assert.Equal(new[] { 1f, 1f, 0f, 0f }, Transform(s));
            s.Do("pinch 512 384 100 612");
            Assert.Equal(0.5f, Transform(s)[0], 2);
            // Two 800-pixel drags push offset x to its limit. At scale 0.5 half the texture shows,
            // so offset x stops at 1 - 0.5 = 0.5.
            s.Do("drag 900 400 100 400");
            s.Do("drag 900 400 100 400");
            Assert.Equal(0.5f, Transform(s)[2], 2);
        }
    }

    [Fact]
    public void PackListPutsTheFreePackFirstThenOwnedPacksByNameThenLockedPacksNewestFirst()
    {
        // Adds a third pack to the servers' catalog. It is the city pack's entry with a new id,
        // name and creation time, and no backgrounds.
        string data = StoreTests.ServersData();
        JObject zoo = JObject.Parse(File.ReadAllText(Path.Combine(data, "catalog", City + ".json")));
        zoo["id"] = "com.ixterex.pack.zoo_backgrounds";
        zoo["name"] = "Zoo Backgrounds";
        zoo["creation_time"] = "2015-03-01T00:00:00";
        zoo["backgrounds"] = new JArray();
        File.WriteAllText(Path.Combine(data, "catalog", "com.ixterex.pack.zoo_backgrounds.json"), zoo.ToString());

        using (var servers = new Servers.StoryServers(data))
        using (var s = Online(servers))
        {
            // Sorts the three labels by their rect y, top first.
            Func<string[]> order = () => new[] { "\"FREE BACKGROUNDS\"", "\"CITY BACKGROUNDS\"", "\"ZOO BACKGROUNDS\"" }
                .OrderBy(label => s.RectOf(label)[1]).ToArray();
            Open(s);
            // Both remote packs are locked here, and zoo sorts above city.
            Assert.Equal(new[] { "\"FREE BACKGROUNDS\"", "\"ZOO BACKGROUNDS\"", "\"CITY BACKGROUNDS\"" }, order());
            s.Buy("com.ixterex.pack.zoo_backgrounds");
            // An owned zoo pack comes before the locked city pack, so the order stays the same,
            // and the lock stays on city.
            Assert.Equal(new[] { "\"FREE BACKGROUNDS\"", "\"ZOO BACKGROUNDS\"", "\"CITY BACKGROUNDS\"" }, order());
            Assert.Equal(s.RectOf("\"CITY BACKGROUNDS\""), s.RectOf("[locked]"));
            s.Buy(City);
            // With both owned, they sort by name, so CITY comes before ZOO.
            Assert.Equal(new[] { "\"FREE BACKGROUNDS\"", "\"CITY BACKGROUNDS\"", "\"ZOO BACKGROUNDS\"" }, order());
        }
    }

    [Fact]
    public void CaptureNeedsACameraCancelPutsBackTheBackgroundAndPoseAndAPackBackgroundReplacesAKeptPhoto()
    {
        using (var s = new Session(StorySceneTests.Onboarded()))
        {
            Open(s);
            // Without --camera, CAMERA opens no capture: no CANCEL, and the park background stays.
            Tap(s, "\"CAMERA\"");
            Assert.DoesNotContain("\"CANCEL\"", s.Screen());
            Assert.Contains(Free + ".bg.park ", Surface(s));
        }
        using (var s = new Session(StorySceneTests.Onboarded(), "--camera", Path.Combine(Art, "UI", "tab-hidden.png")))
        {
            Open(s);
            // The first line of the camera's description is its pose. Tilting the device moves it
            // during capture, and CANCEL must restore the same pose and the park background.
            string pose = s.Do("show Main Camera").Split('\n')[0];
            Tap(s, "\"CAMERA\"");
            s.Do("tilt 0 -0.5 -0.8");
            s.Do("wait 1");
            Assert.NotEqual(pose, s.Do("show Main Camera").Split('\n')[0]);
            Tap(s, "\"CANCEL\"");
            Assert.Equal(pose, s.Do("show Main Camera").Split('\n')[0]);
            Assert.Contains(Free + ".bg.park ", Surface(s));

            // A photo is taken and kept, then a pack thumbnail puts the pack background back in
            // its place.
            Tap(s, "\"CAMERA\"");
            Tap(s, "\"CAMERA\"");
            Assert.Contains("WebCamTexture ", Surface(s));
            Tap(s, "\"FREE BACKGROUNDS\"");
            Tap(s, "[" + Free + ".bg.park_thumbnail]");
            Assert.Contains(Free + ".bg.park ", Surface(s));
        }
    }

    /// <summary>The capture screen's button mover, called directly: sent to the lower-right corner, a wide button
    /// keeps its own height above the bottom margin.</summary>
    [Fact]
    public void AButtonSentToTheLowerRightCornerEndsItsHeightAboveTheBottomMargin()
    {
        UnityEngine.Engine.Reset();
        UWindow window = new UWindow { rect = new UnityEngine.Rect(0, 0, 1024, 768) };
        UButton button = new UButton(window, "WIDE") { rect = new UnityEngine.Rect(0, 0, 200, 50) };
        // The mover type is found by name through reflection and built with the button and
        // 16-pixel margins.
        object anim = Activator.CreateInstance(typeof(UButton).Assembly.GetType("ButtonCornerAnim"), button, new LayoutMargins { HorizontalMargin = 16, VerticalMargin = 16 });
        anim.GetType().GetMethod("SendButtonToLowerRight").Invoke(anim, new object[] { window });
        // Expected target: x = 1024 - 200 - 16 = 808 and y = 768 - 50 - 16 = 702, so the full
        // 50-pixel height sits above the bottom margin.
        Assert.Equal(new UnityEngine.Rect(808, 702, 200, 50), anim.GetType().GetField("targetRect").GetValue(anim));
    }

    [Fact]
    public void StampsAreAFifthOfTheBrushApartAndTheSliderSetsTheirSize()
    {
        using (var s = new Session(StorySceneTests.Onboarded()))
        {
            Open(s);
            Tap(s, "\"DOODLE\"");
            // Each stroke clears the draw log, drags 200 screen pixels, waits, and drops the first
            // stamp, so only spacings between later stamps are compared.
            Func<List<float[]>> stroke = () =>
            {
                s.Do("drawn");
                s.Do("drag 400 600 600 600");
                s.Do("wait 2");
                return Stamps(s, "tmpBrushDrawMaterial").Skip(1).ToList();
            };
            // Brush 32 (screen px) spaces stamps 6.4 screen px apart: 4.8 canvas px at 1024 / (768 * 16 / 9).
            List<float[]> stamps = stroke();
            for (int i = 1; i < stamps.Count; i++) Assert.Equal(4.8f, stamps[i][0] - stamps[i - 1][0], 2);

            Tap(s, "\"BRUSH\"");
            float[] slider = s.RectOf("[color.size.01.under]");
            // Drags the size slider's knob from its centre to x 1000 on the same row.
            s.Do(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} 1000 {1}", slider[0] + slider[2] / 2, slider[1] + slider[3] / 2));
            s.Do("wait 2");
            stamps = stroke();
            // At the largest size the stamp is 108x96, three times the default 36x32. The spacing
            // grows by the same factor: 3 × 4.8 = 14.4.
            Assert.Equal(new[] { 108f, 96f }, new[] { stamps[0][2], stamps[0][3] });
            for (int i = 1; i < stamps.Count; i++) Assert.Equal(14.4f, stamps[i][0] - stamps[i - 1][0], 2);
        }
    }
}
