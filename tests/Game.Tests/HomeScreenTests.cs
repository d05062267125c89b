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
}
