/*
 * Tests the key=value settings file in Program.Map and the Windows start-up entry. The file tests
 * run inside Bewaard so the real instellingen.txt is put back afterwards. The start-up test saves
 * and restores the registry value itself.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace LeerkrachtTools.Tests;

public class InstellingTests
{
    private static string Pad => Path.Combine(Program.Map, "instellingen.txt");

    [Fact]
    public void WaardeMetIsGelijkKomtHeelTerug()
    {
        using var _ = new Bewaard();
        Instelling.Zet("proef", "a=b=c");
        Assert.Equal("a=b=c", Instelling.Lees("proef"));
    }

    [Fact]
    public void ZetVervangtElkeRegelVanDeSleutel()
    {
        using var _ = new Bewaard();
        // "proefje" shares the prefix "proef" but is a different key, so Zet must match whole keys
        // only.
        File.WriteAllLines(Pad, ["proef=1", "proefje=2", "proef=3"]);
        Instelling.Zet("proef", "4");
        // Both "proef" lines are gone and the new value comes last, so Zet drops every old line
        // before appending.
        Assert.Equal(["proefje=2", "proef=4"], File.ReadAllLines(Pad).ToArray());
    }

    [Fact]
    public void OntbrekendeSleutelGeeftAnders()
    {
        using var _ = new Bewaard();
        // "=proef" has an empty key and "proef" only as its value, so the key is still missing.
        File.WriteAllLines(Pad, ["=proef", "andere=1"]);
        Assert.Equal("anders", Instelling.Lees("proef", "anders"));
    }

    [Fact]
    public void MetWindowsZetEnHaaltDeStart()
    {
        const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        object was;
        // The current Run value, if any, is read first so the finally block can put it back.
        using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Run)) was = k?.GetValue("LeerkrachtTools");
        try
        {
            Instelling.MetWindows = true;
            Assert.True(Instelling.MetWindows);
            using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Run))
                Assert.Equal("\"" + System.Windows.Forms.Application.ExecutablePath + "\" --stil", k.GetValue("LeerkrachtTools"));
            Instelling.MetWindows = false;
            Assert.False(Instelling.MetWindows);
        }
        finally
        {
            if (was != null)
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Run)) k.SetValue("LeerkrachtTools", was);
        }
    }
}
