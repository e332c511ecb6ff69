/*
 * Checks a JSON release list for a newer version, downloads the msi or zip that matches how the
 * app was installed, checks it against the listed SHA-256, and records it as ready. Start either
 * installs an update recorded in an earlier session or starts a timer that calls Kijk. Kijk fills
 * the ready state that Installeer needs, and Installeer writes a batch script that waits for this
 * process to end, installs the package and restarts the app. The ready state is kept both in
 * static fields and in the "updateKlaar" setting, so a finished download survives a restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LeerkrachtTools;

/// <summary>
/// Kijkt af en toe of er een nieuwere versie is, haalt die stil binnen en installeert hem nadat de app is afgesloten.
/// </summary>
internal static class Bijwerker
{
    /// <summary>
    /// The release list is fetched with a tick-count query appended, so each request has a
    /// different address.
    /// </summary>
    private const string Lijst = "https://updates.example/downloads/leerkracht-tools.json";
    /// <summary>
    /// Holds the downloaded packages, the update script, the msi log and the zip extraction folder.
    /// </summary>
    private static readonly string Map = Path.Combine(Program.Map, "update");

    /// <summary>
    /// Raised after a download has passed the hash check and the ready state has been filled.
    /// </summary>
    public static event Action? Klaar;

    /// <summary>Een versie die alvast is binnengehaald, maar nog niet draait.</summary>
    public static string? KlaarVersie { get; private set; }
    private static DispatcherTimer? _klok;
    /// <summary>
    /// Guards Kijk against overlapping runs, since timer ticks and manual checks can both call it;
    /// it is reset in the finally block.
    /// </summary>
    private static bool _bezig;
    private static string? _klaarPad;
    private static string? _klaarSoort;

    /// <summary>
    /// Compared with the list's "versie" and with a saved ready version; an update is taken only
    /// when strictly newer.
    /// </summary>
    public static Version Huidig => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!;

    /// <summary>Staat de app onder LocalAppData\Programs, dan is hij met de msi geïnstalleerd.</summary>
    private static bool MetMsi =>
        AppDomain.CurrentDomain.BaseDirectory.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs"), StringComparison.OrdinalIgnoreCase);

    /// <summary>Installeert een update die al klaarstaat, of begint met af en toe kijken; true als er nu wordt bijgewerkt.</summary>
    public static bool Start()
    {
        // Adds TLS 1.2 to the enabled protocols without removing the others.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        var al = Instelling.Lees("updateKlaar", "");
        // An update recorded earlier is installed at once, and the timer is then never started.
        if (!string.IsNullOrEmpty(al) && ProbeerKlaarstaande(al))
        {
            return true;
        }
        _klok = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        // The first check comes 30 seconds after start; the first tick switches the interval so
        // that later checks come every 6 hours.
        _klok.Tick += async (_, _) => { _klok.Interval = TimeSpan.FromHours(6); await Kijk(); };
        _klok.Start();
        return false;
    }

    /// <summary>Kijkt of er een nieuwere versie is en haalt hem stil binnen; true als er een staat te wachten.</summary>
    public static async Task<bool> Kijk(bool meld = false)
    {
        // Once a version is ready, further calls do not download again and simply report true.
        if (_bezig || KlaarVersie != null)
        {
            return KlaarVersie != null;
        }
        _bezig = true;
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("LeerkrachtTools/" + Huidig);
            var lijst = await http.GetStringAsync(Lijst + "?v=" + DateTime.UtcNow.Ticks);
            var info = Site.Json.Deserialize<Dictionary<string, object>>(lijst);
            // A missing or unparsable version, or one not above Huidig, ends the check; only a
            // manual check (meld) tells the user.
            if (!info.TryGetValue("versie", out var versieWoord) || !Version.TryParse(versieWoord as string, out var nieuw) || nieuw <= Huidig)
            {
                if (meld) Gereedschap.Meld(Taal.T("updateGeen"));
                return false;
            }
            var soort = MetMsi ? "msi" : "zip";
            if (!info.TryGetValue("windows", out var w) || w is not Dictionary<string, object> windows
                || !windows.TryGetValue(soort, out var urlWoord))
            {
                return false;
            }
            var url = urlWoord as string;
            // Lowercased because Sha256 returns lowercase hex, and the comparisons are ordinal
            // string equality.
            var hash = (windows.TryGetValue(soort + "Sha256", out var h) ? h as string : null)?.ToLowerInvariant();
            // Besides requiring both values, the package address must start with the same host
            // prefix as the release list.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(hash) || !url.StartsWith("https://updates.example/", StringComparison.Ordinal))
            {
                return false;
            }
            Directory.CreateDirectory(Map);
            var pad = Path.Combine(Map, "Leerkracht-Tools-" + nieuw + "." + soort);
            // A file already on disk with the right hash is reused instead of being downloaded
            // again.
            var heeftHij = File.Exists(pad) && Sha256(pad) == hash;
            if (!heeftHij)
            {
                var bytes = await http.GetByteArrayAsync(url);
                File.WriteAllBytes(pad, bytes);
            }
            // Checked again after a fresh download; a mismatching file is deleted so the next
            // check starts over.
            if (Sha256(pad) != hash)
            {
                Log.Schrijf("Update: vingerafdruk klopt niet, weggegooid");
                File.Delete(pad);
                return false;
            }
            KlaarVersie = nieuw.ToString();
            _klaarPad = pad;
            _klaarSoort = soort;
            // Onthouden, zodat een bijwerkaanbod dat er al ligt niet opnieuw hoeft te downloaden.
            Instelling.Zet("updateKlaar", soort + "|" + KlaarVersie + "|" + pad + "|" + hash);
            Log.Schrijf("Update " + KlaarVersie + " staat klaar (" + soort + ")");
            Klaar?.Invoke();
            Gereedschap.Meld(string.Format(Taal.T("updateKlaar"), KlaarVersie));
            return true;
        }
        catch (Exception fout)
        {
            Log.Schrijf("Update zoeken mislukt: " + fout.Message);
            if (meld) Gereedschap.Meld(Taal.T("updateMislukt"));
            return false;
        }
        finally { _bezig = false; }
    }

    /// <summary>
    /// Accepts the saved entry only if it has four parts, a version newer than the running one, and
    /// a file whose hash still matches; otherwise the setting is cleared so the entry is not tried
    /// again.
    /// </summary>
    private static bool ProbeerKlaarstaande(string regel)
    {
        var stukken = regel.Split('|');
        if (stukken.Length != 4 || !Version.TryParse(stukken[1], out var versie) || versie <= Huidig || !File.Exists(stukken[2]) || Sha256(stukken[2]) != stukken[3])
        {
            Instelling.Zet("updateKlaar", "");
            return false;
        }
        _klaarSoort = stukken[0];
        _klaarPad = stukken[2];
        KlaarVersie = stukken[1];
        return Installeer();
    }

    /// <summary>Schrijft een script dat na het afsluiten de klaarstaande versie installeert en de app weer start, en sluit de app af.</summary>
    public static bool Installeer()
    {
        if (KlaarVersie == null || _klaarPad == null)
        {
            return false;
        }
        try
        {
            var huidig = Process.GetCurrentProcess().MainModule!.FileName!;
            var pid = Process.GetCurrentProcess().Id;
            var script = Path.Combine(Map, "bijwerken.cmd");
            var regels = new List<string>
            {
                "@echo off",
                ":wacht",
                $"tasklist /FI \"PID eq {pid}\" | find \"{pid}\" >nul && (ping -n 2 127.0.0.1 >nul & goto wacht)"
            };
            if (_klaarSoort == "msi")
            {
                // Installs quietly without a restart, writing a verbose log next to the script.
                regels.Add($"msiexec /i \"{_klaarPad}\" /qn /norestart /l*v \"{Path.Combine(Map, "msi.log")}\"");
            }
            else
            {
                // De zip bevat een map met de app; die komt over de huidige map heen.
                var tijdelijk = Path.Combine(Map, "nieuw");
                if (Directory.Exists(tijdelijk)) Directory.Delete(tijdelijk, true);
                // Extraction happens now, while the app still runs; the script only copies the
                // result.
                ZipFile.ExtractToDirectory(_klaarPad, tijdelijk);
                var nieuw = Path.Combine(tijdelijk, "Leerkracht Tools");
                if (!File.Exists(Path.Combine(nieuw, "Leerkracht Tools.exe")))
                {
                    throw new InvalidDataException("zip zonder app");
                }
                var kaal = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
                // /MIR makes the app folder an exact mirror of the extracted one, so files not in
                // the new version are removed. The trailing backslash is trimmed from the base
                // directory before it is quoted.
                regels.Add($"robocopy \"{nieuw}\" \"{kaal}\" /MIR /R:3 /W:1 /NFL /NDL /NJH /NJS >nul");
            }
            regels.Add($"start \"\" \"{huidig}\"");
            File.WriteAllLines(script, regels);
            // Cleared before the script starts, so a failing install is not retried on every
            // launch.
            Instelling.Zet("updateKlaar", "");
            Log.Schrijf("Bijwerken naar " + KlaarVersie);
            Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"") { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden });
            Gereedschap.Stop();
            return true;
        }
        catch (Exception fout)
        {
            Log.Schrijf("Bijwerken mislukt: " + fout.Message);
            Gereedschap.Meld(Taal.T("updateMislukt"));
            return false;
        }
    }

    private static string Sha256(string pad)
    {
        using var sha = System.Security.Cryptography.SHA256.Create();
        using var s = File.OpenRead(pad);
        // BitConverter gives uppercase pairs with dashes; for bytes 0xAB and 0x01 this is "AB-01",
        // which becomes "ab01".
        return BitConverter.ToString(sha.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
    }
}
