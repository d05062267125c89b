/*
 * Drives the home screen through a fresh Session per test and checks three things: the
 * drawn-screen text, the lines a tap prints, and the host's quit flag. Each Session loads host and
 * game afresh, so no state carries over between tests. Most tests wait a second before tapping,
 * because page taps made before the screen settles open nothing. The last test skips the Session:
 * it builds a Phone and calls UnityGate directly, collecting what the phone says.
 */
using Xunit;

public class HomeScreenTests
{
    [Fact]
    public void HomeScreenShowsItsButtonsAndCopyright()
    {
        using (var s = new Session())
        {
            string screen = s.Screen();
            foreach (string item in new[] { "[Ixterex_Logo]", "[create-up]", "[howto-up]", "[share-pin-up]", "[rate-pin-up]",
                "\"TERMS\"", "\"PRIVACY\"", "\"COPYRIGHT\"", "\"CONTACT\"", "\"RESTORE\"", "\"Copyright (c)" })
                Assert.Contains(item, screen);
        }
    }

    [Fact]
    public void PageButtonsOpenTheirPagesOnceTheScreenHasSettled()
    {
        using (var s = new Session())
        {
            // Before any wait, tapping TERMS prints no page opening. After "wait 1" the same tap
            // does, so the screen ignores page taps until it has settled.
            Assert.DoesNotContain("opens page", s.TapOn("\"TERMS\""));
            s.Do("wait 1");
            Assert.Contains("opens page: terms of service", s.TapOn("\"TERMS\""));
            Assert.Contains("opens page: privacy policy", s.TapOn("\"PRIVACY\""));
            Assert.Contains("opens page: copyright policy", s.TapOn("\"COPYRIGHT\""));
            Assert.Contains("opens page: contact us", s.TapOn("\"CONTACT\""));
            Assert.Contains("opens page: share the app", s.TapOn("[share-pin-up]"));
            Assert.Contains("opens page: rate the app", s.TapOn("[rate-pin-up]"));
        }
    }

    [Fact]
    public void RestoreNeedsTheInternetAndFindsNoPurchase()
    {
        using (var offline = new Session())
        {
            offline.Do("wait 1");
            string said = offline.TapOn("\"RESTORE\"");
            // Without --online the session is offline, so RESTORE stops at the no-Internet alert
            // and never reaches the store.
            Assert.Contains("alert: No Internet access detected. You need to be online to use this app.", said);
            Assert.DoesNotContain("restoring purchases", said);
        }
        using (var online = new Session(null, "--online"))
        {
            online.Do("wait 1");
            string said = online.TapOn("\"RESTORE\"");
            Assert.Contains("store: restoring purchases: none found", said);
            Assert.DoesNotContain("alert:", said);
        }
    }

    [Fact]
    public void TopRightCornerShowsAndHidesTheBuildNumber()
    {
        using (var s = new Session())
        {
            s.Do("wait 1");
            Assert.DoesNotContain("\"1.0 (host)\"", s.Screen());
            // The rect is x, y, width, height of the first drawn line containing "Button (". The
            // check needs x plus width of at least 1023 and y under 40; for example (990,5 40x40)
            // passes.
            float[] corner = s.RectOf("Button (");
            Assert.True(corner[0] + corner[2] >= 1023 && corner[1] < 40, "the first button is not in the top-right corner");
            s.TapOn("Button (");
            Assert.Contains("\"1.0 (host)\"", s.Screen());
            s.TapOn("Button (");
            Assert.DoesNotContain("\"1.0 (host)\"", s.Screen());
        }
    }

    [Fact]
    public void BackKeyQuits()
    {
        using (var s = new Session())
        {
            Assert.False(s.Quit);
            s.Do("key escape");
            Assert.True(s.Quit);
        }
    }

    /// <summary>The phone's call into the game by method name, made directly: a method without parameters runs.</summary>
    [Fact]
    public void ThePhoneOpensAPageThroughAMethodWithoutParameters()
    {
        // This test runs without a Session, so Engine.Reset clears engine state left in this load
        // context before the Phone and gate are built.
        UnityEngine.Engine.Reset();
        var said = new System.Collections.Generic.List<string>();
        // The Phone must exist and be subscribed before the call, or the page line never reaches
        // the list.
        new Device.Phone(new Device.DeviceSettings()).Said += said.Add;
        // The argument names the object and the method, with a trailing space, in the form the
        // phone sends; the method takes no parameters.
        new UnityEngine.GameObject("UnityGate").AddComponent<UnityGate>().InvokeMethod("UnityGate:ShowTOS ");
        Assert.Contains("opens page: terms of service", said);
    }
}
