/*
 * Checks that a pending update whose zip is missing makes Bijwerker.Start return false and clears
 * "updateKlaar".
 */
using Xunit;

namespace LeerkrachtTools.Tests;

public class BijwerkerTests
{
    [Fact]
    public void KlaarstaandeUpdateZonderBestandWordtVergeten()
    {
        using var _ = new Bewaard();
        Instelling.Zet("updateKlaar", "zip|99.0.0|/bestaat/niet.zip|abcd");
        Assert.False(Bijwerker.Start());
        Assert.Equal("", Instelling.Lees("updateKlaar", "nog"));
    }
}
