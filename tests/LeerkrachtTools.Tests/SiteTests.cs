using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace LeerkrachtTools.Tests;

public class SiteTests
{
    private const string Api = "/api/leerkracht/extensie";

    /// <summary>Zet de instelling "site" op een vrije poort; met argumenten start daar de standin.</summary>
    private static HttpListener Standin(params string[] args)
    {
        var vrij = new TcpListener(IPAddress.Loopback, 0);
        vrij.Start();
        var poort = ((IPEndPoint)vrij.LocalEndpoint).Port.ToString();
        vrij.Stop();
        Instelling.Zet("site", "http://127.0.0.1:" + poort);
        // Start reads args[0] as the port, so the port goes in front of the given arguments.
        return args.Length == 0 ? null : SiteStandin.Standin.Start([poort, .. args]);
    }

    /// <summary>Zoals Paneel.Stuur een knipsel stuurt.</summary>
    private static Dictionary<string, object> Knipsel(string klasId) => new()
    {
        ["klasId"] = klasId, ["beeld"] = "data:image/jpeg;base64,/9j/4AAQ", ["aanwijzing"] = "Wat zie je?", ["kijken"] = true,
    };

    [Fact]
    public async Task ApiZoalsPaneelHemGebruikt()
    {
        using var _ = new Bewaard();

        Standin();
        // The setting points at a port nobody listens on, so Api catches the connection error and
        // returns null.
        Assert.Null(await Site.Api("GET", Api));

        var uit = Standin("--klas", "4b", "Groep 4b");
        try
        {
            var stand = await Site.Api("GET", Api);
            Assert.True(stand.Ok);
            // Logged out, the GET still succeeds but carries only ingelogd false.
            Assert.Equal(false, stand.Data["ingelogd"]);
            var gestuurd = await Site.Api("POST", Api, Knipsel("4b"));
            Assert.False(gestuurd.Ok);
            // Neem refuses any snippet while logged out, with status 401.
            Assert.Equal(401, gestuurd.Status);
        }
        finally { uit.Close(); }

        var aan = Standin("--ingelogd", "--klas", "4b", "Groep 4b", "--klas", "5a", "Groep 5a", "--open", "5a");
        try
        {
            var data = (await Site.Api("GET", Api)).Data;
            Assert.Equal(true, data["ingelogd"]);
            var klassen = ((IEnumerable)data["klassen"]).Cast<Dictionary<string, object>>().Select(k => k["id"] + "=" + k["naam"]);
            // Classes come back in the order their --klas arguments were given.
            Assert.Equal(["4b=Groep 4b", "5a=Groep 5a"], klassen);
            Assert.Equal("5a", ((Dictionary<string, object>)data["open"])["klasId"]);
            Assert.True((await Site.Api("POST", Api, Knipsel("5a"))).Ok);
        }
        finally { aan.Close(); }
    }
}
