/*
 * Appends timestamped lines to log.txt in Program.Map under a lock, and never lets a logging
 * failure reach the caller.
 */
using System;
using System.IO;

namespace LeerkrachtTools
{
    static class Log
    {
        private static readonly object Slot = new object();

        public static void Schrijf(string regel)
        {
            try
            {
                lock (Slot)
                {
                    string pad = Path.Combine(Program.Map, "log.txt");
                    // Past 512 KB (524,288 bytes) the file is deleted, so the log starts over with
                    // this line.
                    if (File.Exists(pad) && new FileInfo(pad).Length > 512 * 1024) File.Delete(pad);
                    File.AppendAllText(pad, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + regel + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
