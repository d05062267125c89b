using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The Performer framework's cube test (`--scene CubeTest`): CubeTest plays a translate of "the cube" and
/// then one back, and each translate adds a random move after itself.</summary>
public class PerformerTests
{
    /// <summary>Where `show` puts the cube.</summary>
    static string Cube(Session s) { return Regex.Match(s.Do("show the cube"), @"position \((.*?)\)").Groups[1].Value; }

    [Fact]
    public void TheCubeIsAssembledAndMovedByItsTranslationOverThreeSecondsThenTheNextMoveFollows()
    {
        using (var s = new Session(null, "--scene", "CubeTest"))
        {
            Assert.Contains("children: the cube", s.Do("show stage"));
            // The start ran one frame: (0, 1, 0) plus a ninetieth of (5, 5, 0).
            Assert.Equal("0.1, 1.1, 0.0", Cube(s));
            s.Do("wait 1");
            Assert.Equal("1.7, 2.7, 0.0", Cube(s));
            Assert.Contains("action Translate is finished! There are 2 next activities", s.Do("wait 2"));
            Assert.Equal("5.0, 6.0, 0.0", Cube(s));
            Assert.EndsWith("children: Translate", s.Do("show finished"));
            Assert.EndsWith("children: Translate, Translate", s.Do("show advancing"));
            s.Do("wait 0.5");
            Assert.NotEqual("5.0, 6.0, 0.0", Cube(s));
        }
    }

    [Fact]
    public void EachFinishedActivityIsArchivedOnceAndHandsOnToTheMoveItAdded()
    {
        using (var s = new Session(null, "--scene", "CubeTest"))
        {
            string log = s.Do("wait 33");
            int finished = Regex.Matches(log, "action Translate is finished!").Count;
            Assert.True(finished >= 3, log);
            Assert.Equal(finished - 1, Regex.Matches(log, "is finished! There are 1 next activities").Count);
            Assert.EndsWith("children: " + string.Join(", ", Enumerable.Repeat("Translate", finished)), s.Do("show finished"));
            Assert.EndsWith("children: Translate, Translate", s.Do("show advancing"));
        }
    }
}
