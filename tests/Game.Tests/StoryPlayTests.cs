using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class StoryPlayTests
{
    static float Pitch(Session s)
    {
        Match m = Regex.Match(s.Do("show Main Camera"), @"rotation \((-?[\d.]+),");
        float x = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        return x > 180 ? x - 360 : x;
    }

    [Fact]
    public void TiltingThePhoneWhileTheCameraCapturesPitchesTheStoryCamera()
    {
        string image = Path.Combine(AppContext.BaseDirectory, "Resources", "UI", "WhitePixel.png");
        using (var s = new Session(StorySceneTests.Onboarded(), "--camera", image))
        {
            StorySceneTests.Create(s);
            s.TapOn("\"BACKGROUND\"");
            s.Do("wait 1");
            s.TapOn("\"CAMERA\"");
            s.Do("wait 1");
            Assert.InRange(Pitch(s), 19.5, 20.5);
            s.Do("tilt 0 -0.5 -0.8");
            s.Do("wait 1");
            Assert.InRange(Pitch(s), 44, 46);
            s.Do("tilt 0 -0.5 0.8");
            s.Do("wait 1");
            Assert.InRange(Pitch(s), -46, -44);
        }
    }
}
