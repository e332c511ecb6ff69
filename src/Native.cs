/*
 * Wraps user32 calls that change a window's extended style, keep it topmost and register hotkeys.
 * It also lets two instances of the app signal each other through named events scoped to the user
 * name. LuisterNaarAnder creates the "show" event and waits for it on a background thread.
 * StuurNaarAnder creates the "ok" event, sets "show" and waits for "ok". On each signal the
 * listener runs its action on the UI dispatcher and then sets "ok".
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace LeerkrachtTools
{
    internal static class Native
    {
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int WS_EX_TOOLWINDOW = 0x00000080;
        public const int WS_EX_LAYERED = 0x00080000;
        public const int WS_EX_NOACTIVATE = 0x08000000;
        public const int WM_HOTKEY = 0x0312;
        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;
        public const uint MOD_NOREPEAT = 0x4000;

        /// <summary>
        /// As the insert-after handle, -1 puts the window in the topmost z-order band.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;

        /// <summary>
        /// This entry point exists only in 64-bit user32, so it is called only when IntPtr.Size is
        /// 8.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong32(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr after, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint vk);
        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// EnsureHandle creates the HWND if needed, so these helpers also work before the window is
        /// shown.
        /// </summary>
        public static IntPtr Handle(Window w)
        {
            return new WindowInteropHelper(w).EnsureHandle();
        }

        /// <summary>
        /// Zet extra kenmerken op een venster (transparant voor muisklikken, niet op de taakbalk).
        /// </summary>
        public static void ZetStijl(Window w, int erbij, int eraf = 0)
        {
            try
            {
                var h = Handle(w);
                if (IntPtr.Size == 8)
                {
                    var waarde = GetWindowLongPtr(h, GWL_EXSTYLE).ToInt64();
                    // The uint casts keep the int flags from sign-extending into the upper 32
                    // bits. The clear runs after the set, so a bit in both erbij and eraf ends up
                    // cleared. For example, eraf = 0x20 removes only WS_EX_TRANSPARENT.
                    waarde = (waarde | (uint)erbij) & ~(long)(uint)eraf;
                    SetWindowLongPtr(h, GWL_EXSTYLE, new IntPtr(waarde));
                }
                else
                {
                    var waarde = GetWindowLong32(h, GWL_EXSTYLE);
                    SetWindowLong32(h, GWL_EXSTYLE, (waarde | erbij) & ~eraf);
                }
            }
            catch (Exception ex) { Log.Schrijf("ZetStijl mislukt: " + ex.Message); }
        }

        /// <summary>
        /// Zet het venster bóvenop alles, op de plaats en maat van het scherm.
        /// </summary>
        public static void LegBovenop(Window w, System.Drawing.Rectangle px)
        {
            try
            {
                // The position and size are in device pixels. SWP_NOACTIVATE shows the window
                // without taking focus.
                SetWindowPos(Handle(w), HWND_TOPMOST, px.X, px.Y, px.Width, px.Height,
                    SWP_NOACTIVATE | SWP_SHOWWINDOW);
            }
            catch (Exception ex) { Log.Schrijf("LegBovenop mislukt: " + ex.Message); }
        }

        /// <summary>
        /// Zet het venster weer bovenop alles, zonder het te verplaatsen of van maat te veranderen.
        /// </summary>
        public static void WeerBovenop(Window w)
        {
            try
            {
                // With NOMOVE and NOSIZE the zero coordinates are ignored, so this only reasserts
                // topmost. Errors are swallowed silently.
                SetWindowPos(Handle(w), HWND_TOPMOST, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE);
            }
            catch { }
        }

        // Seinen tussen twee exemplaren van de app voor dezelfde gebruiker.
        private static string SeinNaam => "LeerkrachtTools-toon-" + Environment.UserName;
        /// <summary>
        /// Both names contain the user name, so only instances of the same user signal each other.
        /// </summary>
        private static string OkNaam => "LeerkrachtTools-ok-" + Environment.UserName;

        /// <summary>
        /// Vraag een ander exemplaar om zich te tonen en wacht (kort) op zijn antwoord.
        /// </summary>
        public static bool StuurNaarAnder(TimeSpan wacht)
        {
            try
            {
                // The "ok" event is created before signalling so the listener can open it.
                // OpenExisting throws when no listener exists, which makes the method return
                // false. It also returns false when the wait times out.
                using (var ok = new EventWaitHandle(false, EventResetMode.AutoReset, OkNaam))
                using (var sein = EventWaitHandle.OpenExisting(SeinNaam))
                {
                    sein.Set();
                    return ok.WaitOne(wacht);
                }
            }
            catch
            {
                // Geen ander exemplaar aanwezig.
                return false;
            }
        }

        /// <summary>
        /// Luister naar seinen van een ander exemplaar; voer dan de actie uit en laat de afzender het weten.
        /// </summary>
        public static void LuisterNaarAnder(Action wanneer)
        {
            var sein = new EventWaitHandle(false, EventResetMode.AutoReset, SeinNaam);
            var loper = new Thread(() =>
            {
                while (true)
                {
                    // An AutoReset event wakes one wait per Set. The thread loops forever and is a
                    // background thread, so it does not keep the process alive.
                    sein.WaitOne();
                    var app = Application.Current;
                    // The action runs asynchronously on the UI thread. Without an Application the
                    // signal is dropped, and the sender times out.
                    app?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        wanneer();
                        try
                        {
                            // If the sender has already given up and closed its "ok" event,
                            // OpenExisting throws and the reply is skipped.
                            using (var ok = EventWaitHandle.OpenExisting(OkNaam)) ok.Set();
                        }
                        catch { }
                    }));
                }
            })
            { IsBackground = true, Name = "toon" };
            loper.Start();
        }
    }
}
