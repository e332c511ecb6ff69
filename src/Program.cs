using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace LeerkrachtTools
{
    static class Program
    {
        public static string Map { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LeerkrachtTools");

        [STAThread]
        static void Main()
        {
            // Must exist before the first log line, because Log drops write errors silently.
            Directory.CreateDirectory(Map);
            Log.Schrijf("Start " + typeof(Program).Assembly.GetName().Version + " · " + Environment.OSVersion + " · .NET " + Environment.Version + " · " + AppDomain.CurrentDomain.BaseDirectory);
            // Vastloper zichtbaar maken: eerder verdween het programma dan stilletjes.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                Log.Schrijf("Vastgelopen: " + e.ExceptionObject);
                // Showing a box can itself fail during a crash, so that error is ignored.
                try { MessageBox.Show(Taal.T("startMislukt") + "\n\n" + Path.Combine(Map, "log.txt"), "Leerkracht Tools", MessageBoxButton.OK, MessageBoxImage.Error); } catch { }
            };
            // The name includes the user name, so each Windows user gets their own instance.
            using (var m = new Mutex(false, "LeerkrachtTools-" + Environment.UserName))
            {
                if (!Pak(m, 0))
                {
                    // Een tweede start opent de eerste. Maar draait die eerste niet
                    // meer (bijgewerkt, afgesloten), dan gaat hij alsnog zelf door.
                    if (Native.StuurNaarAnder(TimeSpan.FromSeconds(3))) { Log.Schrijf("Draait al: balk naar voren gehaald."); return; }
                    Log.Schrijf("Draait al, maar reageert niet: opnieuw starten.");
                    // Every other process with the same name in this session, where the mutex
                    // lives, is killed, waiting up to 3 seconds for each one.
                    foreach (var p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                        if (p.Id != Process.GetCurrentProcess().Id && p.SessionId == Process.GetCurrentProcess().SessionId) try { p.Kill(); p.WaitForExit(3000); } catch (Exception ex) { Log.Schrijf("Opruimen mislukt: " + ex.Message); }
                    // Waits up to 5 seconds for the killed instance to release the mutex.
                    if (!Pak(m, 5000)) { Log.Schrijf("Het andere exemplaar laat niet los."); MessageBox.Show(Taal.T("startMislukt") + "\n\n" + Path.Combine(Map, "log.txt"), "Leerkracht Tools", MessageBoxButton.OK, MessageBoxImage.Error); return; }
                }
                // OnExplicitShutdown, niet OnLastWindowClose: dit is een balkpictogram,
                // die sluit nooit vanzelf.
                var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                // Handled = true keeps the dispatcher running after an error in a handler.
                app.DispatcherUnhandledException += (s, e) => { Log.Schrijf("Onverwacht: " + e.Exception); e.Handled = true; }; // één knop gaat kapot, niet de hele balk
                app.Startup += (s, e) =>
                {
                    try
                    {
                        // When this returns true, the tray is not started.
                        if (Bijwerker.Start()) { Log.Schrijf("Klaarstaande update wordt geïnstalleerd."); return; }
                        Gereedschap.Start();
                        Log.Schrijf("Gestart.");
                    }
                    catch (Exception ex)
                    {
                        Log.Schrijf("Start mislukt: " + ex);
                        MessageBox.Show(Taal.T("startMislukt"), "Leerkracht Tools", MessageBoxButton.OK, MessageBoxImage.Error);
                        app.Shutdown();
                    }
                };
                app.Run();
            }
        }

        /// <summary>
        /// AbandonedMutexException means the previous owner ended without releasing. Ownership
        /// still passes to this thread, so it counts as taken.
        /// </summary>
        private static bool Pak(Mutex m, int ms) { try { return m.WaitOne(ms); } catch (AbandonedMutexException) { return true; } }
    }
}
