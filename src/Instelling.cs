/*
 * Keeps settings as "key=value" lines in a text file inside Program.Map. It also switches starting
 * with Windows on or off through the current user's Run registry key. Lees and Zet each reread the
 * whole file, so nothing is held in memory between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LeerkrachtTools
{
    /// Eén instellingenbestandje in LOCALAPPDATA, regels "sleutel=waarde" -
    /// geen JSON-lezer nodig voor zo weinig.
    static class Instelling
    {
        private static string Pad { get { return Path.Combine(Program.Map, "instellingen.txt"); } }

        /// <summary>
        /// Returns the text after the first '=' on the first line whose key matches exactly, so
        /// values may themselves contain '='. A missing file, no match or any read error gives
        /// anders.
        /// </summary>
        public static string Lees(string sleutel, string anders = "")
        {
            try
            {
                if (!File.Exists(Pad)) return anders;
                foreach (string r in File.ReadAllLines(Pad))
                {
                    int p = r.IndexOf('=');
                    if (p > 0 && r.Substring(0, p) == sleutel) return r.Substring(p + 1);
                }
            }
            catch { }
            return anders;
        }

        /// <summary>
        /// Removes every existing line for the key and appends the new one at the end, so
        /// duplicates collapse into one. Write errors are logged, not thrown.
        /// </summary>
        public static void Zet(string sleutel, string waarde)
        {
            try
            {
                var regels = new List<string>();
                if (File.Exists(Pad)) regels.AddRange(File.ReadAllLines(Pad));
                regels.RemoveAll(r => r.StartsWith(sleutel + "=", StringComparison.Ordinal));
                regels.Add(sleutel + "=" + waarde);
                File.WriteAllLines(Pad, regels);
            }
            catch (Exception ex) { Log.Schrijf("Instelling niet bewaard: " + ex.Message); }
        }

        /// Meegaan bij het inloggen van Windows, in de stille manier (--stil).
        public static bool MetWindows
        {
            get
            {
                // A missing Run key gives null here, which reads as false.
                using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                    return k?.GetValue("LeerkrachtTools") != null;
            }
            set
            {
                using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    // The executable path is quoted so spaces in it survive. DeleteValue with
                    // false ignores a value that is not there.
                    if (value) k.SetValue("LeerkrachtTools", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" --stil");
                    else k.DeleteValue("LeerkrachtTools", false);
                }
            }
        }
    }
}
