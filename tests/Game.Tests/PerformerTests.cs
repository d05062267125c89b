using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The Performer framework's cube test (`--scene CubeTest`): CubeTest plays one translate of "the cube",
/// and each translate adds a random move after itself.</summary>
public class PerformerTests
{
    [Fact]
    public void TheCubeIsAssembledAndMovedByItsTranslationOverThreeSecondsThenTheNextMoveFollows()
    {
        using (var s = new Session(null, "--scene", "CubeTest"))
        {
            Assert.Contains("children: the cube", s.Do("show stage"));
            // The start ran one frame: (0, 1, 0) plus a ninetieth of (5, 5, 0).
            Assert.StartsWith("the cube: active, position (0.1, 1.1, 0.0)", s.Do("show the cube"));
            s.Do("wait 1");
            Assert.StartsWith("the cube: active, position (1.7, 2.7, 0.0)", s.Do("show the cube"));
            Assert.Contains("action Translate is finished! There are 1 next activities", s.Do("wait 2"));
            Assert.StartsWith("the cube: active, position (5.0, 6.0, 0.0)", s.Do("show the cube"));
            Assert.EndsWith("children: Translate", s.Do("show finished"));
            Assert.EndsWith("children: Translate", s.Do("show advancing"));
            s.Do("wait 0.5");
            Assert.DoesNotContain("position (5.0, 6.0, 0.0)", s.Do("show the cube"));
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
            Assert.Equal(finished, Regex.Matches(log, "is finished! There are 1 next activities").Count);
            Assert.EndsWith("children: " + string.Join(", ", Enumerable.Repeat("Translate", finished)), s.Do("show finished"));
            Assert.EndsWith("children: Translate", s.Do("show advancing"));
        }
    }
}
