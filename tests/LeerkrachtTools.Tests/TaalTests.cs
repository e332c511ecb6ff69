/*
 * Checks that words are looked up in the language that is running and that the site setting is
 * only used when it is safe.
 */
using System.Collections.Generic;
using Xunit;

namespace LeerkrachtTools.Tests;

public class TaalTests
{
    [Fact]
    public void WoordInDeTaalDieDraait()
    {
        var afsluiten = new Dictionary<string, string> { ["nl"] = "Afsluiten", ["en"] = "Quit", ["de"] = "Beenden", ["fr"] = "Quitter", ["es"] = "Salir" };
        // The expected word is picked by Taal.Code, so the test holds under any of these five
        // languages.
        Assert.Equal(afsluiten[Taal.Code], Taal.T("afsluiten"));
    }

    [Fact]
    public void OnbekendeSleutelBlijftZichzelf() => Assert.Equal("bestaatNergens", Taal.T("bestaatNergens"));

    [Fact]
    public void EigenSiteAlleenLokaalOfHttps()
    {
        using var _ = new Bewaard();
        // An empty setting falls back to the language's own https site.
        Instelling.Zet("site", "");
        var vanDeTaal = Taal.Site;
        Assert.StartsWith("https://", vanDeTaal);

        Instelling.Zet("site", "http://127.0.0.1:5123/");
        // Local http and any https are accepted, with the trailing slash dropped.
        Assert.Equal("http://127.0.0.1:5123", Taal.Site);
        Instelling.Zet("site", "https://elders.example/");
        Assert.Equal("https://elders.example", Taal.Site);
        Instelling.Zet("site", "http://elders.example");
        // Plain http to another host is ignored, so the default site comes back.
        Assert.Equal(vanDeTaal, Taal.Site);
    }
}
