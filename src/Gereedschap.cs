/*
 * Runs the overlay drawing tool. Start builds one Laag window per screen, the Balk toolbar, a tray
 * icon and a hidden window that receives global hotkeys, so it must run before anything that uses
 * those. The chosen tool and colour live here, and every layer and the bar reread them through Pas
 * after each change. Stroke changes reported by the layers are stored as Stap records on two
 * stacks for undo and redo. Knip captures a region of the screen as a JPEG data URL for a Paneel,
 * and Knopje is the small button that stands in for the bar while it is collapsed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Shapes;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Drawing.Rectangle;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinForms = System.Windows.Forms;
using static LeerkrachtTools.Native;

namespace LeerkrachtTools;

static class Gereedschap
{
    /// <summary>
    /// The pen colours, cycled by VolgendeKleur. _kleur indexes this array and wraps modulo its
    /// length, so with four entries index 3 goes back to 0.
    /// </summary>
    public static readonly Color[] Kleuren =
    {
        Color.FromRgb(214, 58, 111),
        Color.FromRgb(27,  95, 217),
        Color.FromRgb(12, 138,  87),
        Color.FromRgb(23,  44,  73),
    };
    static int _kleur;
    public static Stuk Gekozen { get; private set; } = Stuk.Wijs;
    public static Color Kleur => Kleuren[_kleur];
    public static BitmapFrame Logo { get; private set; }

    static Balk _balk;
    static Knopje _knopje;
    static WinForms.NotifyIcon _icoon;
    static HwndSource _toetsVenster;
    /// <summary>
    /// _verborgen records whether the layers are hidden and the bar is collapsed to the Knopje.
    /// _bezig is true only while DoeTerug or DoeOpnieuw is changing strokes, so Onthoud ignores
    /// those changes instead of recording them as new steps and clearing the redo stack.
    /// </summary>
    static bool _verborgen, _bezig;
    static Window _melding;

    /// <summary>
    /// One overlay per screen, in Screen.AllScreens order. Schermen rebuilds this list whenever the
    /// display settings change.
    /// </summary>
    static readonly List<Laag> Lagen = new();

    //ongedaan maken / opnieuw, per laag per stap
    sealed class Stap
    {
        /// <summary>
        /// One undoable change on one layer: Erbij holds the strokes that were added and Eraf the
        /// strokes that were removed. Undo takes Erbij off and puts Eraf back, and redo does the
        /// reverse.
        /// </summary>
        public Laag Laag;
        public StrokeCollection Erbij, Eraf;
    }
    static readonly Stack<Stap> Terug = new(), Opnieuw = new();

    public static void Start()
    {
        // If the logo cannot be loaded, Logo stays null and drawing still works.
        try { Logo = BitmapFrame.Create(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png"))); }
        catch { /* het logo is niet nodig om iets te tekenen */ }

        foreach (var scherm in WinForms.Screen.AllScreens)
        {
            var laag = new Laag(scherm);
            Lagen.Add(laag);
            laag.Show();
        }
        Log.Schrijf($"{Lagen.Count} scherm(en): " + string.Join(", ", WinForms.Screen.AllScreens.Select(x => $"{x.Bounds.Width}×{x.Bounds.Height}" + (x.Primary ? " (hoofd)" : ""))));

        _balk = new Balk();
        _balk.Show();

        Icoon();
        Sneltoetsen();

        // When Native raises this callback, the layers and the bar are shown again.
        Native.LuisterNaarAnder(() => ZetVerborgen(false));
        // This event may arrive off the UI thread, so Schermen is queued on the WPF dispatcher
        // instead of being run directly.
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged +=
            (_, _) => Application.Current.Dispatcher.BeginInvoke(new Action(Schermen));

        if (!Site.WebViewEr) Log.Schrijf("Geen WebView2: de site werkt niet, tekenen wel.");

        //met Windows meegestart: stil starten, alleen het pennetje
        if (Environment.GetCommandLineArgs().Contains("--stil"))
        {
            // Started with --stil: everything starts collapsed to the Knopje and the hotkey toast
            // is not shown.
            ZetVerborgen(true);
            return;
        }
        Meld(Taal.T("sneltoets"));
    }
    /// <summary>
    /// Previous layers are matched to new screens by exact pixel bounds, so a screen that moved or
    /// changed resolution starts empty. Copied strokes are added with Opnemen off. Both undo stacks
    /// are cleared because their steps refer to layers that are about to be closed.
    /// </summary>
    static void Schermen()
    {
        //nieuwe schermen: nieuwe lagen, en wat op een gelijk scherm stond, komt er weer op
        var vorige = Lagen.ToList();
        Lagen.Clear();
        foreach (var scherm in WinForms.Screen.AllScreens)
        {
            var laag = new Laag(scherm);
            var al = vorige.FirstOrDefault(l => l.Pixels == scherm.Bounds);
            if (al != null) { laag.Opnemen = false; laag.Strepen.Add(al.Strepen.Clone()); laag.Opnemen = true; }
            Lagen.Add(laag);
            if (!_verborgen) laag.Show();
        }
        // The old layers are closed only after their strokes have been copied into the new ones.
        foreach (var l in vorige) l.Close();
        Terug.Clear();
        Opnieuw.Clear();
        _balk?.Pas();
    }

    //-------------------------------------------------------- gereedschap

    public static void Kies(Stuk stuk)
    {
        // Choosing the active tool again toggles back to Wijs, and choosing Wijs always leaves
        // Wijs. For example, with Pen active, Kies(Pen) gives Wijs.
        Gekozen = (stuk == Gekozen && stuk != Stuk.Wijs) ? Stuk.Wijs : stuk;

        foreach (var l in Lagen) l.Pas();
        _balk?.Pas();
        // The Escape hotkey is held only while a cutting tool is active, so Escape keeps working
        // normally in other programs the rest of the time.
        Escape(Gekozen is Stuk.Knip or Stuk.Lasso);

        //die staan bij Markeren er al even onder en zien dan niet waar je zit
        foreach (var l in Lagen) Native.WeerBovenop(l);
        if (_balk != null) Native.WeerBovenop(_balk);
    }

    public static void VolgendeKleur()
    {
        // If Pen was not active, Kies switches to it and refreshes the layers and the bar itself,
        // so the return skips a second refresh.
        _kleur = (_kleur + 1) % Kleuren.Length;
        if (Gekozen != Stuk.Pen)
        {
            Kies(Stuk.Pen);
            return;
        }
        foreach (var l in Lagen) l.Pas();
        _balk?.Pas();
    }

    //-------------------------------------------------------- ongedaan maken

    public static void Onthoud(Laag laag, StrokeCollection erbij, StrokeCollection eraf)
    {
        // Changes with nothing added and nothing removed are dropped. Any new step discards the
        // redo history, as usual for undo stacks.
        if (_bezig || (erbij.Count == 0 && eraf.Count == 0)) return;
        Terug.Push(new Stap { Laag = laag, Erbij = erbij, Eraf = eraf });
        Opnieuw.Clear();
        _balk?.Pas();
    }

    public static bool KanTerug => Terug.Count > 0;
    public static bool KanOpnieuw => Opnieuw.Count > 0;
    public static bool ErIsInkt => Lagen.Any(l => l.Strepen.Count > 0);

    /// <summary>
    /// The popped step moves to the other stack only after its strokes have been swapped. The
    /// changes this makes are not re-recorded, because _bezig is set.
    /// </summary>
    public static void DoeTerug()
    {
        if (Terug.Count == 0) return;
        var stap = Terug.Pop();
        _bezig = true;
        stap.Laag.Strepen.Remove(stap.Erbij);
        stap.Laag.Strepen.Add(stap.Eraf);
        _bezig = false;
        Opnieuw.Push(stap);
        _balk?.Pas();
    }

    public static void DoeOpnieuw()
    {
        if (Opnieuw.Count == 0) return;
        var stap = Opnieuw.Pop();
        _bezig = true;
        stap.Laag.Strepen.Remove(stap.Eraf);
        stap.Laag.Strepen.Add(stap.Erbij);
        _bezig = false;
        Terug.Push(stap);
        _balk?.Pas();
    }

    public static void WisAlles()
    {
        foreach (var l in Lagen)
        {
            if (l.Strepen.Count == 0) continue;
            // Clear reports every removed stroke to the layer, which records them through Onthoud.
            // Each layer becomes its own step, so undoing after wiping everything brings the
            // screens back one at a time.
            l.Strepen.Clear();
        }
    }

    //-------------------------------------------------------- verbergen

    public static void ZetVerborgen(bool weg)
    {
        // Hiding also resets the tool to Wijs, so no layer keeps catching the pointer while the
        // layers are hidden. The Knopje is created lazily the first time it is needed. Before
        // Start has created the bar, only the layers are affected.
        _verborgen = weg;
        if (weg) Kies(Stuk.Wijs);

        foreach (var l in Lagen) l.Verberg(weg);
        if (_balk == null) return;
        _knopje ??= new Knopje();
        if (weg)
        {
            _balk.Hide();
            _knopje.Show();
            Native.WeerBovenop(_knopje);
        }
        else
        {
            _knopje.Hide();
            _balk.Show();
            Native.WeerBovenop(_balk);
        }
        Log.Schrijf(weg ? "Balk ingeklapt tot het knopje." : "Balk getoond.");
    }

    public static void Wissel() => ZetVerborgen(!_verborgen);

    public static void Digibord() => Browser.NaarDigibord();

    //-------------------------------------------------------- knippen

    //wat omrand is, krijgt een kleurfoto op een papier dat al wit is
    public static async void Knip(System.Windows.Point[] vorm, bool lasso)
    {
        // The bounding box uses floor and ceiling of the point extremes. For example, points
        // (10.4, 20.7) and (40.2, 60.1) give 10,20 to 41,61, which is 31×41 pixels. Boxes narrower
        // or lower than 16 pixels, and lassos with fewer than three points, are ignored. The
        // points are used directly as screen pixel coordinates.
        var xen = vorm.Select(p => p.X).ToArray();
        var yen = vorm.Select(p => p.Y).ToArray();
        var doos = Rectangle.FromLTRB(
            (int)Math.Floor(xen.Min()), (int)Math.Floor(yen.Min()),
            (int)Math.Ceiling(xen.Max()), (int)Math.Ceiling(yen.Max()));
        if (doos.Width < 16 || doos.Height < 16) return;
        if (lasso && vorm.Length < 3) return;

        //Gereedschap uit en naar de normale muis, zodat de werkbalk
        //zelf niet in het plaatje komt
        Kies(Stuk.Wijs);
        _balk?.Hide();
        // The short wait gives the hidden bar time to disappear from the screen before it is
        // captured.
        await Task.Delay(180);

        string uitvoer = null;
        // Capture and encoding failures are logged here, because an exception escaping an async
        // void method would not reach the caller.
        try { uitvoer = Leg(doos, lasso ? vorm : null); }
        catch (Exception e) { Log.Schrijf("Knippen mislukt: " + e.Message); }

        // The bar comes back only if it was not collapsed to the Knopje.
        if (!_verborgen) _balk?.Show();
        if (uitvoer == null) { Meld(Taal.T("nietGelukt")); return; }

        new Paneel(uitvoer).Show();
    }

    /// <summary>
    /// Captures the box at full size first, then tries ever smaller and lower-quality copies. The
    /// longest side is capped at 1200 pixels: a 2400×1000 box gives f = 0.5, so 1200×500 at size 1
    /// and 960×400 at size 0.8. The first data URL of at most 150,000 characters is returned. If
    /// none fits, the result is null and Knip reports failure.
    /// </summary>
    static string Leg(Rectangle doos, System.Windows.Point[] lijn)
    {
        using Bitmap foto = new(doos.Width, doos.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(foto))
            g.CopyFromScreen(doos.X, doos.Y, 0, 0, doos.Size, CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt);

        //de langste zijde hoogstens 1200 pixels
        double f = Math.Min(1.0, 1200.0 / Math.Max(doos.Width, doos.Height));

        //steeds kleiner en grover, tot het plaatje klein genoeg is
        foreach (var (kwaliteit, grootte) in new (long, double)[] { (86, 1), (75, 1), (70, .8), (65, .65), (60, .5) })
        {
            int w = Math.Max(1, (int)Math.Round(doos.Width  * f * grootte));
            int h = Math.Max(1, (int)Math.Round(doos.Height * f * grootte));
            using Bitmap verkleind = new(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(verkleind))
            {
                // The 24-bit target has no alpha, so everything the lasso clip leaves out stays
                // white.
                g.Clear(System.Drawing.Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if (lijn != null)
                {
                    // Lasso points are shifted to the box origin and scaled by the same factor on
                    // both axes. That factor is taken from the width, so after rounding it can
                    // differ very slightly from the height factor.
                    double schaal = (double)w / doos.Width;
                    using var pad = new System.Drawing.Drawing2D.GraphicsPath();
                    pad.AddPolygon(lijn.Select(p => new PointF((float)((p.X - doos.X) * schaal), (float)((p.Y - doos.Y) * schaal))).ToArray());
                    g.SetClip(pad);
                }
                g.DrawImage(foto, new Rectangle(0, 0, w, h));
            }

            string url = AlsJpeg(verkleind, kwaliteit);
            if (url.Length <= 150_000) return url;
        }
        return null;
    }

    static string AlsJpeg(Bitmap b, long kwaliteit)
    {
        // First throws if no JPEG encoder is installed. Knip catches that as a failed cut. The
        // length check in Leg includes the data URL prefix.
        var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg");
        using var param = new System.Drawing.Imaging.EncoderParameters(1);
        using var mem = new System.IO.MemoryStream();
        param.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, kwaliteit);
        b.Save(mem, codec, param);
        return "data:image/jpeg;base64," + Convert.ToBase64String(mem.ToArray());
    }

    //-------------------------------------------------------- het vakje

    static void Icoon()
    {
        // A left click on the tray icon toggles between the bar and the Knopje. The menu gives the
        // same actions as text items.
        _icoon = new WinForms.NotifyIcon { Text = Taal.T("naam"), Visible = true };
        try { _icoon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(WinForms.Application.ExecutablePath); }
        catch { _icoon.Icon = System.Drawing.SystemIcons.Application; }

        var menu = new WinForms.ContextMenuStrip();
        menu.Items.Add(Taal.T("toon"), null, (_, _) => ZetVerborgen(false));
        menu.Items.Add(Taal.T("gereedschap"), null, (_, _) => Site.GereedschapVenster());
        menu.Items.Add(Taal.T("digibord"), null, (_, _) => Digibord());
        menu.Items.Add(Taal.T("inloggen"), null, (_, _) => Site.Inloggen());

        var metWindows = new WinForms.ToolStripMenuItem(Taal.T("metWindows")) { CheckOnClick = true };
        // If the setting cannot be read, the item starts unchecked. A failed write is logged, and
        // the check mark is left as clicked.
        try { metWindows.Checked = Instelling.MetWindows; } catch { }
        metWindows.CheckedChanged += (_, _) =>
        {
            try { Instelling.MetWindows = metWindows.Checked; }
            catch (Exception e) { Log.Schrijf("Starten met Windows: " + e.Message); }
        };
        menu.Items.Add(metWindows);
        menu.Items.Add(new WinForms.ToolStripSeparator());
        var bijwerken = new WinForms.ToolStripMenuItem { Visible = false, Font = new System.Drawing.Font(menu.Font, System.Drawing.FontStyle.Bold) };
        bijwerken.Click += (_, _) => Bijwerker.Installeer();
        // Klaar may be raised on another thread, so the hidden menu item is updated through the
        // dispatcher. It shows the ready version and installs it when clicked.
        Bijwerker.Klaar += () => Application.Current.Dispatcher.Invoke(() =>
        { bijwerken.Text = string.Format(Taal.T("updateKnop"), Bijwerker.KlaarVersie); bijwerken.Visible = true; });
        menu.Items.Add(bijwerken);
        menu.Items.Add(Taal.T("updateZoek") + " (" + Bijwerker.Huidig.ToString(3) + ")", null, async (_, _) => await Bijwerker.Kijk(meld: true));
        // Stop runs here only when no update is ready, or when Installeer returns false.
        menu.Items.Add(Taal.T("afsluiten"), null, (_, _) =>
        {
            //staat er een nieuwe klaar: die eerst installeren, anders gewoon stoppen
            if (Bijwerker.KlaarVersie == null || !Bijwerker.Installeer()) Stop();
        });
        _icoon.ContextMenuStrip = menu;
        _icoon.MouseClick += (_, e) => { if (e.Button == WinForms.MouseButtons.Left) Wissel(); };
    }

    public static void Stop()
    {
        // The tray icon is hidden before it is disposed so it is removed from the notification
        // area before the application shuts down.
        if (_icoon != null) _icoon.Visible = false;
        _icoon?.Dispose();
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Only one toast is shown at a time, and a newer one closes the previous one. The window never
    /// takes focus and lets clicks pass through. It is centred horizontally in the work area and
    /// placed 120 pixels above its bottom, which can only be done on Loaded, once ActualWidth and
    /// ActualHeight are known.
    /// </summary>
    public static void Meld(string tekst)
    {
        _melding?.Close();
        var tekstblok = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(240, 23, 44, 73)),
            CornerRadius = new CornerRadius(999), Padding = new Thickness(20, 10, 20, 10),
            Child = new TextBlock { Text = tekst, Foreground = Brushes.White, FontSize = 16, FontWeight = FontWeights.SemiBold },
        };
        var w = new Window
        {
            WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent,
            Topmost = true, ShowInTaskbar = false, ShowActivated = false, SizeToContent = SizeToContent.WidthAndHeight,
            Content = tekstblok,
        };
        w.SourceInitialized += (_, _) => Native.ZetStijl(w, WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT, 0);
        var werk = SystemParameters.WorkArea;
        w.Loaded += (_, _) => { w.Left = werk.Left + (werk.Width - w.ActualWidth) / 2; w.Top = werk.Bottom - w.ActualHeight - 120; };
        _melding = w;
        w.Show();

        var klok = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        // After three seconds the window closes. _melding is cleared only if no newer toast has
        // replaced it in the meantime.
        klok.Tick += (_, _) => { klok.Stop(); w.Close(); if (_melding == w) _melding = null; };
        klok.Start();
    }

    //-------------------------------------------------------- sneltoetsen

    const int Esc = 0x63;
    /// <summary>
    /// _esc records whether the Escape hotkey, with the id Esc, is currently registered. That id
    /// lies outside the ids 1 to 9 used in Toetsen.
    /// </summary>
    static bool _esc;
    /// <summary>
    /// Maps each hotkey id to its modifiers, key and action, all under Ctrl+Alt. The letters are
    /// passed as virtual-key codes, which equal the uppercase character codes.
    /// </summary>
    static readonly Dictionary<int, (uint mod, uint key, Action actie)> Toetsen = new()
    {
        [1] = (MOD_CONTROL | MOD_ALT, 'B', Wissel),
        [2] = (MOD_CONTROL | MOD_ALT, 'P', () => Kies(Stuk.Pen)),
        [3] = (MOD_CONTROL | MOD_ALT, 'M', () => Kies(Stuk.Markeer)),
        [4] = (MOD_CONTROL | MOD_ALT, 'E', () => Kies(Stuk.Gum)),
        [5] = (MOD_CONTROL | MOD_ALT, 'W', () => Kies(Stuk.Wijs)),
        [6] = (MOD_CONTROL | MOD_ALT, 'K', () => Kies(Stuk.Knip)),
        [7] = (MOD_CONTROL | MOD_ALT, 'L', () => Kies(Stuk.Lasso)),
        [8] = (MOD_CONTROL | MOD_ALT, 'Z', DoeTerug),
        [9] = (MOD_CONTROL | MOD_ALT, 'Y', DoeOpnieuw),
    };

    /// <summary>
    /// A zero-sized, styleless HwndSource serves only as a receiver for WM_HOTKEY, whose wParam
    /// carries the registered id. MOD_NOREPEAT keeps a held key from firing repeatedly. A
    /// combination that is already taken is logged, and the application runs on without it.
    /// </summary>
    static void Sneltoetsen()
    {
        _toetsVenster = new HwndSource(new HwndSourceParameters("LeerkrachtTools-toetsen")
        { Width = 0, Height = 0, WindowStyle = 0 });
        _toetsVenster.AddHook((IntPtr _, int msg, IntPtr w, IntPtr _, ref bool afgehandeld) =>
        {
            if (msg != WM_HOTKEY) return IntPtr.Zero;
            int id = w.ToInt32();
            if (id == Esc)
            {
                // Escape stops any cut in progress on every layer, then returns to Wijs. Through
                // Kies and Escape(false), that also releases the Escape hotkey again.
                foreach (var l in Lagen) l.StopKnippen();
                Kies(Stuk.Wijs);
            }
            else if (Toetsen.TryGetValue(id, out var s)) s.actie();
            afgehandeld = true;
            return IntPtr.Zero;
        });
        foreach (var paar in Toetsen)
            if (!Native.RegisterHotKey(_toetsVenster.Handle, paar.Key, paar.Value.mod | MOD_NOREPEAT, paar.Value.key))
                Log.Schrijf($"Sneltoets {(char)paar.Value.key} is al in gebruik");
    }

    static void Escape(bool aan)
    {
        // Does nothing until Sneltoetsen has created the window, or when the state is already the
        // one asked for. This keeps registrations and unregistrations paired.
        if (_toetsVenster == null || aan == _esc) return;
        _esc = aan;
        if (aan) Native.RegisterHotKey(_toetsVenster.Handle, Esc, MOD_NOREPEAT, 0x1B);
        else Native.UnregisterHotKey(_toetsVenster.Handle, Esc);
    }
}

/// <summary>Het knopje met het pennetje: de ingeklapte balk, een klik geeft hem terug.</summary>
sealed class Knopje : Window
{
    /// <summary>
    /// _neer is the press position while the left button is down, and null otherwise. _gesleept
    /// marks that this press turned into a drag, so releasing it must not count as a click.
    /// </summary>
    System.Windows.Point? _neer;
    bool _gesleept;
    static readonly Color Inkt = Color.FromRgb(23, 44, 73);

    public Knopje()
    {
        WindowStyle = WindowStyle.None; AllowsTransparency = true; Background = Brushes.Transparent;
        Topmost = true; ShowInTaskbar = false; ShowActivated = false; ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight; Title = Taal.T("naam");
        ToolTip = Taal.T("balkTerug");

        var pen = new Path
        {
            Data = Geometry.Parse("M4,4 L9,9 M3.5,3.5 L6,2.5 L10.5,7 L8,8 Z M13,7 A6,6 0 1 1 9,17 L17,17 M13,4 L13,7 L10,7"),
            Stroke = new SolidColorBrush(Inkt), StrokeThickness = 2, StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, Width = 30, Height = 30, Stretch = Stretch.Uniform,
        };
        Content = new Border
        {
            Margin = new Thickness(14), Padding = new Thickness(8), CornerRadius = new CornerRadius(18),
            Background = new SolidColorBrush(Color.FromArgb(176, 207, 224, 242)),
            Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 18, ShadowDepth = 4, Opacity = .2, Color = Inkt },
            Child = new Border
            {
                Width = 58, Height = 58, CornerRadius = new CornerRadius(12), Background = Brushes.White, Cursor = System.Windows.Input.Cursors.Hand, Child = pen,
            },
        };

        // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming even when the pointer
        // leaves the small window.
        MouseLeftButtonDown += (_, e) => { _neer = e.GetPosition(this); _gesleept = false; CaptureMouse(); };
        MouseMove += (_, e) =>
        {
            if (_neer is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
            var nu = e.GetPosition(this);
            // A movement of more than 6 pixels on either axis turns the press into a drag.
            // DragMove then takes over until release, and the new position is saved as "Left;Top"
            // in invariant culture.
            if (!_gesleept && (Math.Abs(nu.X - start.X) > 6 || Math.Abs(nu.Y - start.Y) > 6))
            {
                _gesleept = true;
                ReleaseMouseCapture();
                try { DragMove(); } catch (InvalidOperationException) { /* knop al losgelaten */ }
                Instelling.Zet("knopje", Left.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + Top.ToString(System.Globalization.CultureInfo.InvariantCulture));   //waar je het zet, daar blijft het
                _neer = null;
            }
        };
        MouseLeftButtonUp += (_, _) =>
        {
            ReleaseMouseCapture();
            // Only a press that started on the button and was never dragged counts as a click.
            bool enkelKlik = _neer != null && !_gesleept;
            _neer = null;
            if (enkelKlik) Gereedschap.ZetVerborgen(false);   //een klik geeft de balk terug
        };
        //met de vinger op het bord: geen muis, dus geen MouseUp
        TouchUp += (_, _) => { if (!_gesleept) Gereedschap.ZetVerborgen(false); };
        // The button never takes focus, so clicking it leaves the active window as it was.
        SourceInitialized += (_, _) => Native.ZetStijl(this, WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW, 0);
        Loaded += (_, _) => Plaats();
    }

    void Plaats()
    {
        var werk = SystemParameters.WorkArea;
        // A saved position is used only if it parses and lies within the virtual screen, with 20
        // pixels of slack on the left and top and 60 pixels of room on the right and bottom. On a
        // 1920-pixel-wide virtual screen starting at 0, x = 1900 is rejected because it is not
        // below 1860.
        var opgeslagen = Instelling.Lees("knopje", "").Split(';');
        if (opgeslagen.Length == 2 && double.TryParse(opgeslagen[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double x)
            && double.TryParse(opgeslagen[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double y)
            && x > SystemParameters.VirtualScreenLeft - 20 && y > SystemParameters.VirtualScreenTop - 20
            && x < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 60
            && y < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 60)
        { Left = x; Top = y; return; }
        // Fallback: centred at the bottom of the primary work area, 8 pixels up.
        Left = werk.Left + (werk.Width - ActualWidth) / 2;
        Top = werk.Bottom - ActualHeight - 8;
    }
}
