/*
 * Drives the game through a scripted Session to check the story screen: reaching it from the home
 * screen with CREATE, the onboarding pages, the toolbar screens, choosing and resetting a mood,
 * and saving and loading the story in current.json. The helpers at the top combine taps and waits
 * that several tests share. Onboarded runs one session through CREATE, so that later sessions
 * opened on the returned folder skip onboarding. Tests that open a second Session on the first
 * one's DataFolder depend on state kept in that folder between runs. The last two tests build
 * button layers and story blocks directly after Engine.Reset instead of going through a session.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class StorySceneTests
{
    /// <summary>From the home screen: CREATE, then the story screen, onboarding first if it is set.</summary>
    internal static void Create(Session s)
    {
        // The first wait gives the home screen time to come up before the tap, and the second lets
        // the next screen appear before callers read Screen().
        s.Do("wait 1");
        s.TapOn("[create-up]");
        s.Do("wait 1");
    }
    /// <summary>A data folder whose user has been onboarded (a first run went through CREATE).</summary>
    internal static string Onboarded()
    {
        using (var first = new Session())
        {
            Create(first);
            // DataFolder is read inside the using block and returned for later sessions, which
            // find the onboarded state in that folder.
            return first.DataFolder;
        }
    }
    /// <summary>
    /// Tests look for an idle clip name such as idle-joy in this output to tell which mood the
    /// actor is playing.
    /// </summary>
    static string Playing(Session s) { return s.Do("show sop-f"); }
    /// <summary>Picks a mood on the emotion screen and returns to the story screen.</summary>
    internal static void Mood(Session s, string label)
    {
        // EMOTION works as a toggle: the first tap opens the emotion screen and the second tap
        // closes it again.
        s.TapOn("\"EMOTION\"");
        s.Do("wait 1");
        // The label is wrapped in double quotes because that is how visible text appears in
        // Screen() and is matched by TapOn.
        s.TapOn("\"" + label + "\"");
        s.TapOn("\"EMOTION\"");
        s.Do("wait 1");
    }

    [Fact]
    public void CreateShowsOnboardingOnANewInstallAndTheStoryAfterwards()
    {
        string data;
        // On a fresh data folder, CREATE shows onboarding rather than the story.
        using (var first = new Session())
        {
            Create(first);
            Assert.Contains("\"Create and share a quick, animated\"", first.Screen());
            Assert.Contains("\"NEXT>\"", first.Screen());
            data = first.DataFolder;
        }
        // A second run on the same folder goes straight to the story, because the first run
        // reached CREATE.
        using (var later = new Session(data))
        {
            Create(later);
            string screen = later.Screen();
            Assert.DoesNotContain("\"NEXT>\"", screen);
            Assert.Contains("\"PREVIEW\"", screen);
            Assert.Contains("\"MESSAGE\"", screen);
        }
    }

    [Fact]
    public void HowToShowsOnboardingWhateverWasSeenAndExitLeavesToTheStory()
    {
        using (var s = new Session(Onboarded()))
        {
            s.Do("wait 1");
            // How To shows onboarding even to a user who has already been onboarded.
            s.TapOn("[howto-up]");
            s.Do("wait 1");
            Assert.Contains("\"Create and share a quick, animated\"", s.Screen());
            // The exit label holds an escaped newline, matching its two-line text on screen.
            s.TapOn("\"EXIT\\nHOW TO\"");
            s.Do("wait 1");
            Assert.DoesNotContain("\"EXIT\\nHOW TO\"", s.Screen());
            Assert.Contains("\"PREVIEW\"", s.Screen());
        }
    }

    [Fact]
    public void OnboardingHasSixPagesAndPageTwoPlaysTheExample()
    {
        using (var s = new Session())
        {
            Create(s);
            // The first page has no <PREV button.
            Assert.DoesNotContain("\"<PREV\"", s.Screen());
            // These five titles plus the opening page make six pages, and each NEXT> tap reaches
            // the next title in this order.
            string[] titles = { "\"Here's a Gami\"", "\"Get Started\"", "\"Adjust your character\"", "\"Record your voice\"", "\"Show off\"" };
            foreach (string title in titles)
            {
                s.TapOn("\"NEXT>\"");
                s.Do("wait 1");
                Assert.Contains(title, s.Screen());
                // Only the second page, "Here's a Gami", has the example button, and TapOn returns
                // output reporting the full-screen video.
                if (title == titles[0])
                    Assert.Contains("plays video full screen: Tutorial.mp4", s.TapOn("[play-example]"));
            }
            // On the sixth page NEXT> is gone and DONE> takes its place.
            Assert.DoesNotContain("\"NEXT>\"", s.Screen());
            // Stepping back from the last page lands on page five, then NEXT> returns to the last
            // page so that DONE> can close onboarding.
            s.TapOn("\"<PREV\"");
            s.Do("wait 1");
            Assert.Contains("\"Record your voice\"", s.Screen());
            s.TapOn("\"NEXT>\"");
            s.Do("wait 1");
            s.TapOn("\"DONE>\"");
            s.Do("wait 1");
            Assert.DoesNotContain("\"Show off\"", s.Screen());
            Assert.Contains("\"PREVIEW\"", s.Screen());
        }
    }

    [Fact]
    public void ToolbarOpensEachScreenAndGoesBack()
    {
        using (var s = new Session(Onboarded()))
        {
            Create(s);
            Assert.Contains("\"RESET\"", s.Screen());
            // Element 0 of RectOf is the x coordinate, which is kept to compare after the toolbar
            // hides and returns.
            float x = s.RectOf("\"EMOTION\"")[0];
            s.TapOn("[tab-unhidden]");
            s.Do("wait 1");
            Assert.True(s.RectOf("\"EMOTION\"")[0] < x, "the tab did not hide the toolbar");
            s.TapOn("[tab-hidden]");
            s.Do("wait 1");
            // Showing the toolbar again must restore exactly the same x.
            Assert.Equal(x, s.RectOf("\"EMOTION\"")[0]);

            // Each pair is a toolbar button and the heading of the screen it opens.
            var screens = new[] { new[] { "\"EMOTION\"", "\"ADD SOME EMOTION\"" }, new[] { "\"CHARACTER\"", "\"CUSTOMIZE YOUR CHARACTER\"" },
                new[] { "\"BACKGROUND\"", "\"CHANGE THE BACKGROUND\"" }, new[] { "\"SHARE\"", "\"SHARE YOUR GAMI\"" } };
            foreach (string[] screen in screens)
            {
                s.TapOn(screen[0]);
                s.Do("wait 1");
                Assert.Contains(screen[1], s.Screen());
                Assert.Contains("\"BACK\"", s.Screen());
                // Tapping the same button again closes its screen and brings back the story screen
                // with RESET.
                s.TapOn(screen[0]);
                s.Do("wait 1");
                Assert.DoesNotContain(screen[1], s.Screen());
                Assert.Contains("\"RESET\"", s.Screen());
            }
            s.TapOn("\"EMOTION\"");
            s.Do("wait 1");
            // BACK is the second way out of a toolbar screen.
            s.TapOn("\"BACK\"");
            s.Do("wait 1");
            Assert.DoesNotContain("\"ADD SOME EMOTION\"", s.Screen());
            Assert.Contains("\"RESET\"", s.Screen());
        }
    }

    [Fact]
    public void InfoGoesHomeAndCreateComesBackToTheSameStory()
    {
        using (var s = new Session(Onboarded()))
        {
            Create(s);
            Mood(s, "HAPPY");
            Assert.Contains("idle-joy", Playing(s));
            // Info goes to the home screen, and the missing RESET shows that the story screen has
            // closed.
            s.TapOn("[info-up]");
            s.Do("wait 1");
            Assert.Contains("[create-up]", s.Screen());
            Assert.DoesNotContain("\"RESET\"", s.Screen());
            Create(s);
            Assert.Contains("\"RESET\"", s.Screen());
            // The mood set before leaving is still playing, so the story was kept across the trip
            // home.
            Assert.Contains("idle-joy", Playing(s));
        }
    }

    [Fact]
    public void LeavingTheStoryScreenSavesTheStoryAndTheNextRunLoadsIt()
    {
        string data = Onboarded();
        using (var s = new Session(data))
        {
            Create(s);
            Mood(s, "SAD");
            // By the time Mood returns, current.json holds the mood as the stored word (sadness),
            // not as the SAD label.
            Assert.Contains("\"mood\":\"sadness\"", File.ReadAllText(Path.Combine(data, "current.json")));
        }
        using (var next = new Session(data))
        {
            Create(next);
            // A new session on the same folder loads the saved mood.
            Assert.Contains("idle-sadness", Playing(next));
        }
    }

    [Fact]
    public void ResetAsksAndYesPutsBackTheInitialStory()
    {
        string data = Onboarded();
        string saved = Path.Combine(data, "current.json");
        using (var s = new Session(data))
        {
            Create(s);
            Mood(s, "ANGRY");
            // TapOn returns output that includes the confirmation dialog, and "no" leaves both the
            // playing mood and the saved file unchanged.
            Assert.Contains("dialog: Reset the story?", s.TapOn("\"RESET\""));
            s.Do("no");
            Assert.Contains("idle-anger", Playing(s));
            Assert.Contains("\"mood\":\"anger\"", File.ReadAllText(saved));
            s.TapOn("\"RESET\"");
            // "yes" puts the mood back to neutral, both on screen and in current.json.
            s.Do("yes");
            s.Do("wait 1");
            Assert.Contains("idle-neutral", Playing(s));
            Assert.Contains("\"mood\":\"neutral\"", File.ReadAllText(saved));
        }
    }

    [Fact]
    public void SavedStoryLoadsBackIntoTheSameStory()
    {
        string data = Onboarded();
        string path = Path.Combine(data, "current.json");
        // The saved story is edited by hand before launch: the first item's text and the third
        // item's mood in the first direction block, the camera position and fov, and Actor1's skin
        // tone.
        JObject story = JObject.Parse(File.ReadAllText(path));
        JArray block = (JArray)story["direction"][0];
        block[0]["text"] = "Hello there, this is my story";
        block[2]["mood"] = "surprise";
        story["cast"]["camera"]["position"] = JObject.Parse("{\"x\":0.5,\"y\":2.0,\"z\":-3.0}");
        story["cast"]["camera"]["fov"] = 45.0;
        story["cast"]["Actor1"]["customization"]["skin-tone"] = "2";
        File.WriteAllText(path, story.ToString());
        using (var s = new Session(data))
        {
            Create(s);
            // The load must apply these edits: the actor plays idle-surprise and the camera sits
            // at (0.5, 2.0, -3.0).
            Assert.Contains("idle-surprise", Playing(s));
            Assert.Contains("position (0.5, 2.0, -3.0)", s.Do("show Main Camera"));
            s.TapOn("\"EMOTION\"");
            s.Do("wait 1");
        }
        // The file is read back after the session has ended.
        JObject saved = JObject.Parse(File.ReadAllText(path));
        // DeepEquals compares structure and values, so the round trip must keep every edited
        // field, including the fov of 45. On failure, the message shows the saved JSON.
        Assert.True(JToken.DeepEquals(story["direction"], saved["direction"]), saved["direction"].ToString());
        Assert.True(JToken.DeepEquals(story["cast"]["camera"], saved["cast"]["camera"]), saved["cast"]["camera"].ToString());
        Assert.Equal("2", (string)saved["cast"]["Actor1"]["customization"]["skin-tone"]);
    }

    /// <summary>A column of buttons with sub-layers, called directly: hiding the sub-layers before any was added
    /// does nothing, and a sub-layer holding a skinless button opens.</summary>
    [Fact]
    public void AButtonLayerHidesNoSubLayersAndOpensOneHoldingASkinlessButton()
    {
        // Engine.Reset clears engine state, so the objects built here start from nothing.
        UnityEngine.Engine.Reset();
        UWindow window = new UWindow();
        LayoutMargins layout = new LayoutMargins { ButtonWidth = 112, ButtonHeight = 112 };
        ButtonLayer layer = new ButtonLayer(window, layout), sub = new ButtonLayer(window, layout);
        // Calling HideSubLayers before any sub-layer is added must not throw.
        layer.HideSubLayers();
        sub.AddButton(new USkinLessButton(sub, "TAB"));
        UButton more = new UButton(layer, "MORE");
        layer.AddButtonLayer(more, sub, "more");
        // The sub-layer is hidden first so that the tap's effect can be seen.
        sub.Visible = false;
        // Tapping the button tied to sub by AddButtonLayer must make sub visible, even though sub
        // holds only a skinless button.
        more.OnTap(UnityEngine.Vector2.zero);
        Assert.True(sub.Visible);
    }

    [Fact]
    public void ALoadedEventKeepsItsActorAndClipAndMovesWithinItsBlock()
    {
        Engine.Reset();
        // The actor object is named sop-f, the same name as the JSON actor, and Assert.Same checks
        // that AttachToBlock returns this very object.
        GameObject actor = new GameObject("sop-f"), block = new GameObject("Block1");
        StoryBlock storyBlock = block.AddComponent<StoryBlock>();
        block.AddComponent<TextEvent>();
        // The clip is given as a path, and the loaded clip's name is its last segment, "Peter".
        SoundBlockItem item = JsonConvert.DeserializeObject<SoundBlockItem>("{\"actor\":{\"type\":\"character\",\"name\":\"sop-f\"},\"clip\":\"Voices/Peter\"}");
        SoundEvent sound = (SoundEvent)item.AttachToBlock(block);
        Assert.Same(actor, sound.Actor);
        Assert.Equal("Peter", sound.Clip.name);
        // After the attach the order is TextEvent then SoundEvent, so moving the first one up and
        // the last one down both leave the order unchanged.
        storyBlock.MoveUp(block.GetComponent<TextEvent>());
        storyBlock.MoveDown(block.GetComponent<SoundEvent>());
        Assert.Equal("TextEvent SoundEvent", string.Join(" ", block.GetComponents<StoryEvent>().Select(e => e.GetType().Name)));
        // Moving SoundEvent up swaps the two events.
        storyBlock.MoveUp(block.GetComponent<SoundEvent>());
        Assert.Equal("SoundEvent TextEvent", string.Join(" ", block.GetComponents<StoryEvent>().Select(e => e.GetType().Name)));
        // The event keeps its actor after being moved.
        Assert.Same(actor, block.GetComponent<SoundEvent>().Actor);
    }
}
