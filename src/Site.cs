using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace LeerkrachtTools;

/// <summary>
/// De site van de leerkracht op Taal.Site: de API, en de pagina's in een eigen venster (WebView2).
/// Geen statisch veld van een WPF- of WebView2-type, zodat Api, Json en WebViewEr ook zonder WPF werken.
/// </summary>
internal static class Site
{
    /// <summary>Geeft objecten als Dictionary&lt;string, object&gt;, lijsten als IEnumerable.</summary>
    public static readonly JavaScriptSerializer Json = new();

    /// <summary>Wat de API antwoordde. Data is het JSON-object, of null als er geen kwam.</summary>
    public sealed class Antwoord
    {
        public bool Ok { get; set; }
        public int Status { get; set; }
        public Dictionary<string, object> Data { get; set; }

        /// <summary>Alleen een echte bool true onder "ingelogd" telt; een ontbrekende sleutel of de tekst "true" niet.</summary>
        public bool Ingelogd => Data != null && Data.TryGetValue("ingelogd", out var i) && i is bool b && b;
    }

    /// <summary>De koekjes van de site; Inloggen zet die uit het venster hierin, zodat de API ook ingelogd is.</summary>
    private static readonly CookieContainer Koekjes = new();
    private static readonly HttpClient Http = new(new HttpClientHandler { CookieContainer = Koekjes }) { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>Stuurt een vraag naar de API; null als de site niet bereikbaar is.</summary>
    public static async Task<Antwoord> Api(string methode, string pad, Dictionary<string, object> body = null)
    {
        try
        {
            using var vraag = new HttpRequestMessage(new HttpMethod(methode), Taal.Site + pad);
            if (body != null) vraag.Content = new StringContent(Json.Serialize(body), Encoding.UTF8, "application/json");
            using var r = await Http.SendAsync(vraag);
            var tekst = await r.Content.ReadAsStringAsync();
            Dictionary<string, object> data = null;
            // Een antwoord dat geen JSON-object is (een foutpagina) geeft geen Data.
            try { data = Json.DeserializeObject(tekst) as Dictionary<string, object>; } catch (ArgumentException) { }
            return new Antwoord { Ok = r.IsSuccessStatusCode, Status = (int)r.StatusCode, Data = data };
        }
        catch (Exception fout)
        {
            Log.Schrijf("Site " + methode + " " + pad + ": " + fout.Message);
            return null;
        }
    }

    /// <summary>Opent het adres in de gewone browser.</summary>
    public static void Open(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    /// <summary>Of de WebView2-runtime er is; elke fout telt als nee.</summary>
    public static bool WebViewEr
    {
        get
        {
            try { return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()); }
            catch { return false; }
        }
    }

    public static void GereedschapVenster() => Venster("/gereedschap", Taal.T("gereedschap"));

    /// <summary>
    /// De inlogpagina. Na elke navigatie gaan de koekjes naar de API; zegt die dan ingelogd,
    /// dan gaat het venster dicht en loopt klaar (het paneel gaat dan verder).
    /// </summary>
    public static void Inloggen(Action klaar = null)
    {
        var (w, web) = Venster("/inloggen", Taal.T("inloggen"));
        if (w == null) return;
        web.NavigationCompleted += async (_, _) =>
        {
            var adres = new Uri(Taal.Site);
            foreach (var koekje in await web.CoreWebView2.CookieManager.GetCookiesAsync(adres.AbsoluteUri))
                Koekjes.Add(adres, koekje.ToSystemNetCookie());
            var r = await Api("GET", "/api/leerkracht/extensie");
            // Al dicht (een latere navigatie was eerder klaar): niet nog eens.
            if (!w.IsVisible || r == null || !r.Ingelogd) return;
            Gereedschap.Meld(Taal.T("ingelogd"));
            w.Close();
            klaar?.Invoke();
        };
    }

    /// <summary>Een pagina van de site in een eigen venster, vooraan; zonder WebView2 alleen een melding.</summary>
    private static (Window, WebView2) Venster(string pad, string titel)
    {
        if (!WebViewEr)
        {
            Gereedschap.Meld(Taal.T("geenWebView"));
            return (null, null);
        }
        var web = new WebView2 { CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = Path.Combine(Program.Map, "WebView2") } };
        var w = new Window
        {
            Title = titel + " · " + Taal.T("naam"),
            Icon = Gereedschap.Logo,
            Width = 1100,
            Height = 800,
            Topmost = true,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = web,
        };
        web.Source = new Uri(Taal.Site + pad);
        w.Show();
        w.Activate();
        return (w, web);
    }
}
