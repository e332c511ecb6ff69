using System;
using System.IO;
using Xunit;

// Alle tests delen het instellingenbestand en het logboek, dus na elkaar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LeerkrachtTools.Tests;

/// <summary>
/// Bewaart instellingen.txt en log.txt in Program.Map, en zet ze na de test terug zoals ze waren.
/// </summary>
sealed class Bewaard : IDisposable
{
    private static readonly string[] Namen = ["instellingen.txt", "log.txt"];
    private readonly byte[][] _was = new byte[Namen.Length][];

    public Bewaard()
    {
        Directory.CreateDirectory(Program.Map);
        for (int i = 0; i < Namen.Length; i++)
        {
            var pad = Path.Combine(Program.Map, Namen[i]);
            _was[i] = File.Exists(pad) ? File.ReadAllBytes(pad) : null;
        }
    }

    public void Dispose()
    {
        for (int i = 0; i < Namen.Length; i++)
        {
            var pad = Path.Combine(Program.Map, Namen[i]);
            if (_was[i] == null) File.Delete(pad);
            else File.WriteAllBytes(pad, _was[i]);
        }
    }
}
