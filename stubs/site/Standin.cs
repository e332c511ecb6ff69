// Stand-in for the teacher site (stubs/): the real site can't be reached from here. On
// 127.0.0.1 it serves only what Leerkracht Tools calls: the extension API that Paneel uses, and
// plain pages for the login, the tools and the whiteboard. The sign-in service is not rebuilt:
// there is one teacher, logged in from the start (--ingelogd) or by the button on /inloggen.
//
//   SiteStandin.exe <poort> [--ingelogd] [--klas <id> <naam>]... [--open <klasId>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace SiteStandin;

public sealed class Standin
{
    private const string Api = "/api/leerkracht/extensie";
    private static readonly JavaScriptSerializer Json = new();

    private bool _ingelogd;
    private readonly List<(string Id, string Naam)> _klassen = [];
    private string _open;

    public static void Main(string[] args)
    {
        Start(args);
        Console.WriteLine("Site-standin op http://127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Start de standin volgens de argumenten; Close() op het antwoord zet hem weer stil.</summary>
    public static HttpListener Start(string[] args)
    {
        var site = new Standin();
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--ingelogd": site._ingelogd = true; break;
                case "--klas": site._klassen.Add((args[++i], args[++i])); break;
                case "--open": site._open = args[++i]; break;
                default: throw new ArgumentException("Onbekend argument: " + args[i]);
            }
        }
        var luisteraar = new HttpListener();
        luisteraar.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        luisteraar.Start();
        Task.Run(() =>
        {
            while (luisteraar.IsListening)
            {
                HttpListenerContext vraag;
                try { vraag = luisteraar.GetContext(); }
                catch (Exception) when (!luisteraar.IsListening) { return; }
                // Een vraag die misgaat (de afzender is al weg) houdt de rest niet tegen.
                try { site.Behandel(vraag); }
                catch (Exception fout) { Console.WriteLine(vraag.Request.Url.AbsolutePath + ": " + fout.Message); }
            }
        });
        return luisteraar;
    }

    private void Behandel(HttpListenerContext c)
    {
        var pad = c.Request.Url.AbsolutePath;
        var post = c.Request.HttpMethod == "POST";
        int status = 200;
        object antwoord;
        try
        {
            if (pad == Api && post) (status, antwoord) = Neem(Json.Deserialize<Dictionary<string, object>>(new StreamReader(c.Request.InputStream).ReadToEnd()));
            else if (pad == Api) antwoord = Stand();
            else if (pad == "/inloggen" && post)
            {
                _ingelogd = true;
                Console.WriteLine("Ingelogd.");
                antwoord = Pagina("Je bent ingelogd.");
            }
            else if (pad == "/inloggen") antwoord = Pagina("<form method=\"post\"><button>Inloggen</button></form>");
            else if (pad is "/gereedschap" or "/digibord") antwoord = Pagina(pad.Substring(1));
            else (status, antwoord) = (404, Pagina("Niet gevonden"));
        }
        catch (Exception fout)
        {
            Console.WriteLine(pad + ": " + fout.Message);
            (status, antwoord) = (400, Fout(fout.Message));
        }
        var html = antwoord as string;
        var bytes = Encoding.UTF8.GetBytes(html ?? Json.Serialize(antwoord));
        c.Response.StatusCode = status;
        c.Response.ContentType = (html != null ? "text/html" : "application/json") + "; charset=utf-8";
        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        c.Response.Close();
    }

    /// <summary>Wat Paneel leest: ingelogd, en dan de klassen en de klas die open staat.</summary>
    private Dictionary<string, object> Stand()
    {
        var stand = new Dictionary<string, object> { ["ingelogd"] = _ingelogd };
        if (!_ingelogd) return stand;
        stand["klassen"] = _klassen.ConvertAll(k => new Dictionary<string, object> { ["id"] = k.Id, ["naam"] = k.Naam });
        if (_open != null) stand["open"] = new Dictionary<string, object> { ["klasId"] = _open };
        return stand;
    }

    /// <summary>Neemt een knipsel van Paneel.Stuur aan voor een klas, en schrijft een regel erover.</summary>
    private (int, object) Neem(Dictionary<string, object> body)
    {
        if (!_ingelogd) return (401, Fout("niet ingelogd"));
        var klasId = body.TryGetValue("klasId", out var k) ? k as string : null;
        var klas = _klassen.Find(x => x.Id == klasId);
        if (klas.Id == null) return (400, Fout("onbekende klas"));
        var beeld = body.TryGetValue("beeld", out var b) ? b as string : null;
        if (string.IsNullOrEmpty(beeld)) return (400, Fout("geen beeld"));
        var grootte = Convert.FromBase64String(beeld.Substring(beeld.IndexOf(',') + 1)).Length;
        var wat = body.TryGetValue("vraag", out var v) && v is Dictionary<string, object> vraag
            ? "vraag (" + vraag["soort"] + (vraag["antwoord"] is string a && a != "" ? ", antwoord " + a : "") + ")"
            : Equals(body["kijken"], true) ? "laten zien" : "wisbordje";
        Console.WriteLine($"{klas.Naam}: {wat}, aanwijzing \"{body["aanwijzing"]}\", beeld {grootte} bytes");
        return (200, new Dictionary<string, object> { ["ok"] = true });
    }

    private static Dictionary<string, object> Fout(string tekst) => new() { ["ok"] = false, ["fout"] = tekst };

    private static string Pagina(string inhoud) => "<!doctype html><meta charset=\"utf-8\"><title>Site-standin</title><p>" + inhoud;
}
