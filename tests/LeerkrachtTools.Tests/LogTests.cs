/*
 * Fills log.txt to one byte over 512 KiB, then checks that Log.Schrijf restarts the file with only
 * the new line.
 */
using System.IO;
using Xunit;

namespace LeerkrachtTools.Tests;

public class LogTests
{
    [Fact]
    public void TeGrootLogBegintOpnieuw()
    {
        using var _ = new Bewaard();
        var pad = Path.Combine(Program.Map, "log.txt");
        File.WriteAllText(pad, new string('x', 512 * 1024 + 1));
        Log.Schrijf("nieuw");
        var regels = File.ReadAllLines(pad);
        Assert.Single(regels);
        Assert.EndsWith("  nieuw", regels[0]);
    }
}
