/*
 * Builds a borderless, always-on-top toolbar window entirely in code. It holds a drag handle, one
 * button per drawing tool, a colour dot, undo/redo/clear, and buttons that open other windows or
 * hide the bar. Tool buttons are recorded in a dictionary so that Pas can later highlight
 * whichever tool Gereedschap reports as chosen, and enable or dim the undo, redo and clear buttons
 * from its state. Every button comes from Knop, with an icon from Teken and a template from
 * Sjabloon. Plaats positions the window once it has loaded, using the position the drag handle
 * saves in the settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using static LeerkrachtTools.Gereedschap;

namespace LeerkrachtTools;

/// <summary>
/// De zwevende werkbalk met de stukken en knoppen van het gereedschap. Even breed als de woorden nodig hebben.
/// </summary>
internal sealed class Balk : Window
{
    /// <summary>
    /// Inkt colours icon strokes, button labels and the drop shadow; Aan is the background that Pas
    /// gives the chosen tool's button.
    /// </summary>
    private static readonly Color Inkt = Color.FromRgb(0x17, 0x2C, 0x49);
    private static readonly Color Aan = Color.FromRgb(0xE6, 0xEC, 0xF5);

    /// <summary>
    /// Path markup for Geometry.Parse, drawn in a 24-unit box that Teken scales to 26 pixels; a
    /// name missing here makes Teken throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> Tekens = new()
    {
        ["wijs"] = "M5,3 L19,10 L13,12 L11,18 Z",
        ["pen"] = "M4,20 L8,19 L19,8 L16,5 L5,16 Z M14,6 L17,9",
        ["markeer"] = "M9,15 L5,19 L10,19 L12,17 M9,15 L16,4 L20,7 L13,18 Z",
        ["gum"] = "M8,20 L20,20 M5,15 L14,6 L19,11 L11,19 L8,19 Z",
        ["terug"] = "M9,14 L4,9 L9,4 M4,9 L14,9 A6,6 0 0 1 14,21 L11,21",
        ["opnieuw"] = "M15,14 L20,9 L15,4 M20,9 L10,9 A6,6 0 0 0 10,21 L13,21",
        ["wis"] = "M4,7 L20,7 M9,7 L9,4 L15,4 L15,7 M6,7 L7,20 L17,20 L18,7",
        ["kist"] = "M3,9 L21,9 L21,19 L3,19 Z M8,9 L8,6 L16,6 L16,9 M3,13 L21,13",
        ["knip"] = "M9,6 A3,3 0 1 1 3,6 A3,3 0 1 1 9,6 M9,18 A3,3 0 1 1 3,18 A3,3 0 1 1 9,18 M8.5,8.5 L20,20 M8.5,15.5 L20,4",
        ["lasso"] = "M12,4 C17,4 20,6.5 20,9.5 C20,12.5 16,15 12,15 C8,15 4,12.5 4,9.5 C4,6.5 7,4 12,4 Z M7,14 C6,16 7,18 9,19",
        ["bord"] = "M3,5 L21,5 L21,16 L3,16 Z M8,20 L16,20 M12,16 L12,20",
        ["sluit"] = "M6,6 L18,18 M18,6 L6,18",
    };

    /// <summary>
    /// These are assigned in the constructor before its final call to Pas, which reads them all;
    /// moving that call earlier would dereference null.
    /// </summary>
    private Button _terug = null!;
    private Button _opnieuw = null!;
    private Button _wis = null!;
    private Border _stip = null!;
    /// <summary>
    /// Filled by Stukknop as each tool button is made, so Pas can tell which button belongs to the
    /// chosen tool.
    /// </summary>
    private readonly Dictionary<Stuk, Button> _stukken = [];

    public Balk()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        // Together with the extended styles set in SourceInitialized, this keeps the bar from
        // taking activation when shown or clicked.
        ShowActivated = false;
        ResizeMode = ResizeMode.NoResize;
        // The window takes the size of its content, so ActualWidth and ActualHeight are known only
        // after layout; that is why Plaats runs on Loaded.
        SizeToContent = SizeToContent.WidthAndHeight;
        Title = Taal.T("naam");
        Icon = Gereedschap.Logo;

        var rij = new StackPanel { Orientation = Orientation.Horizontal };

        // Vasthouden om te verplaatsen
        var vast = new Border { Width = 26, Cursor = Cursors.SizeAll, Background = Brushes.Transparent, ToolTip = Taal.T("verslepen") };
        vast.Child = new TextBlock { Text = "⠿", FontSize = 22, Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x97, 0xAB)), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
        vast.MouseLeftButtonDown += (_, _) =>
        {
            // DragMove returns only after the mouse button is released, so the position saved next
            // is where the bar was dropped.
            DragMove();
            // Stored as "Left;Top" with the invariant culture so that Plaats, which parses with
            // the same culture, reads it back regardless of the system's decimal separator.
            Instelling.Zet("balk", $"{Left.ToString(System.Globalization.CultureInfo.InvariantCulture)};{Top.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
        };
        rij.Children.Add(vast);

        // De stukken
        rij.Children.Add(Stukknop(Stuk.Wijs, "wijs", "aanwijzen", "Ctrl+Alt+W"));
        rij.Children.Add(Stukknop(Stuk.Pen, "pen", "pen", "Ctrl+Alt+P"));
        rij.Children.Add(Stukknop(Stuk.Markeer, "markeer", "markeer", "Ctrl+Alt+M"));
        rij.Children.Add(Stukknop(Stuk.Gum, "gum", "gum", "Ctrl+Alt+E"));

        // The colour dot; its fill is set by Pas from Gereedschap.Kleur, and clicking it calls
        // Gereedschap.VolgendeKleur.
        _stip = new Border { Width = 24, Height = 24, CornerRadius = new CornerRadius(12), BorderBrush = Brushes.White, BorderThickness = new Thickness(2), Margin = new Thickness(0, 2, 0, 0) };
        rij.Children.Add(Knop(_stip, "kleur", null, Gereedschap.VolgendeKleur));

        _terug = Knop(Teken("terug"), "terug", "Ctrl+Alt+Z", Gereedschap.DoeTerug);
        _opnieuw = Knop(Teken("opnieuw"), "opnieuw", "Ctrl+Alt+Y", Gereedschap.DoeOpnieuw);
        _wis = Knop(Teken("wis"), "wis", null, Gereedschap.WisAlles);
        rij.Children.Add(_terug);
        rij.Children.Add(_opnieuw);
        rij.Children.Add(_wis);

        rij.Children.Add(Scheid());

        rij.Children.Add(Knop(Teken("kist"), "gereedschap", null, Site.GereedschapVenster));

        rij.Children.Add(Stukknop(Stuk.Knip, "knip", "knip", "Ctrl+Alt+K"));
        rij.Children.Add(Stukknop(Stuk.Lasso, "lasso", "knipVrij", "Ctrl+Alt+L"));

        rij.Children.Add(Scheid());

        rij.Children.Add(Knop(Teken("bord"), "digibord", null, Gereedschap.Digibord));
        rij.Children.Add(Knop(Teken("sluit"), "verberg", "Ctrl+Alt+B", () => Gereedschap.ZetVerborgen(true)));

        Content = new Border
        {
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xDF, 0xE5, 0xEE)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(24),
            Padding = new Thickness(8, 6, 10, 6),
            Margin = new Thickness(18),
            Effect = new DropShadowEffect { BlurRadius = 24, ShadowDepth = 6, Opacity = 0.18, Color = Inkt },
            Child = rij
        };

        // Runs once the native window handle exists, which the extended styles require: no
        // activation on click and tool-window behaviour.
        SourceInitialized += (_, _) => Native.ZetStijl(this, Native.WS_EX_NOACTIVATE | Native.WS_EX_TOOLWINDOW, 0);
        Loaded += (_, _) => Plaats();
        // Gives the buttons their initial highlight and enabled state; later calls from outside
        // keep them in step with Gereedschap.
        Pas();
    }

    /// <summary>
    /// Zet de balk op de bewaarde plek als die nog op een scherm ligt, en anders onderaan in het midden van het werkgebied.
    /// </summary>
    private void Plaats()
    {
        // Only the fallback uses the work area; the saved position is checked against the whole
        // virtual screen so a bar on a second monitor is kept.
        var scherm = SystemParameters.WorkArea;
        var bewaard = Instelling.Lees("balk", "").Split(';');
        // The saved spot counts only if it is two numbers lying inside the virtual screen with
        // some margin. For a virtual screen from 0 to 3840 wide, Left must be between -50 and
        // 3740. Otherwise the bar goes to the default place.
        if (bewaard.Length == 2
            && double.TryParse(bewaard[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ls)
            && double.TryParse(bewaard[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var ts)
            && ls > SystemParameters.VirtualScreenLeft - 50 && ts > SystemParameters.VirtualScreenTop - 50
            && ls < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 100
            && ts < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 60)
        {
            Left = ls;
            Top = ts;
            return;
        }
        else
        {
            // Centres the bar horizontally above the bottom of the work area. For a work area 1920
            // wide and a bar 900 wide, Left = 0 + (1920 - 900) / 2 = 510, and Top sits 8 pixels
            // above the bottom.
            Left = scherm.Left + (scherm.Width - ActualWidth) / 2;
            Top = scherm.Bottom - ActualHeight - 8;
        }
        // Reached only on the fallback path, since a valid saved position returns early.
        Log.Schrijf($"Balk op {Left:0},{Top:0} ({ActualWidth:0}×{ActualHeight:0}), werkgebied {scherm.Width:0}×{scherm.Height:0}");
    }

    /// <summary>Laat de balk zien wat er in het gereedschap gekozen is en wat er kan.</summary>
    public void Pas()
    {
        // Every tool button is repainted: the chosen tool gets Aan, all others become transparent.
        foreach (var paar in _stukken)
            paar.Value.Background = new SolidColorBrush(paar.Key == Gekozen ? Aan : Colors.Transparent);
        _stip.Background = new SolidColorBrush(Gereedschap.Kleur);
        _terug.IsEnabled = KanTerug;
        _opnieuw.IsEnabled = KanOpnieuw;
        _wis.IsEnabled = ErIsInkt;
        // The template from Sjabloon has no disabled look of its own, so disabled buttons are
        // dimmed to 40% opacity by hand.
        _terug.Opacity = _terug.IsEnabled ? 1 : 0.4;
        _opnieuw.Opacity = _opnieuw.IsEnabled ? 1 : 0.4;
        _wis.Opacity = _wis.IsEnabled ? 1 : 0.4;
    }

    private Button Stukknop(Stuk stuk, string teken, string woord, string toets)
    {
        // The lambda captures stuk, so each button selects its own tool through Gereedschap.Kies.
        var knop = Knop(Teken(teken), woord, toets, () => Gereedschap.Kies(stuk));
        _stukken[stuk] = knop;
        return knop;
    }

    /// <summary>
    /// Stretch.None keeps the geometry at its own coordinates; the 26/24 scale then enlarges the
    /// 24-unit drawing to fill the 26-pixel box. Only the "lasso" icon is drawn dashed.
    /// </summary>
    private static Path Teken(string naam) => new()
    {
        Data = Geometry.Parse(Tekens[naam]),
        Stroke = new SolidColorBrush(Inkt),
        StrokeThickness = 2,
        StrokeLineJoin = PenLineJoin.Round,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        Width = 26,
        Height = 26,
        Stretch = Stretch.None,
        StrokeDashArray = naam == "lasso" ? [2.0, 1.5] : null,
        RenderTransform = new ScaleTransform(26.0 / 24, 26.0 / 24)
    };

    /// <summary>Een knop met een teken en zijn naam eronder.</summary>
    private static Button Knop(UIElement teken, string woord, string? toets, Action doe)
    {
        // The icon sits in a fixed 28-high border so that labels line up across buttons whatever
        // the icon's height.
        var rij = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        rij.Children.Add(new Border { Height = 28, Child = teken, HorizontalAlignment = HorizontalAlignment.Center });
        rij.Children.Add(new TextBlock { Text = Taal.T(woord), FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Inkt), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 0) });
        var knop = new Button
        {
            Content = rij,
            MinWidth = 64,
            Height = 62,
            Margin = new Thickness(1, 0, 1, 0),
            Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = Cursors.Hand,
            Focusable = false,
            ToolTip = toets == null ? Taal.T(woord) : $"{Taal.T(woord)} · {toets}",
            Template = Sjabloon()
        };
        knop.Click += (_, _) => doe();
        return knop;
    }

    /// <summary>
    /// Builds the button template in code: a rounded Border around a centred ContentPresenter, with
    /// no hover or pressed triggers.
    /// </summary>
    private static System.Windows.Controls.ControlTemplate Sjabloon()
    {
        var tmpl = new System.Windows.Controls.ControlTemplate(typeof(Button));
        var rand = new System.Windows.FrameworkElementFactory(typeof(Border));
        rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(16));
        // Binding Background and Padding to the templated button is what makes the background set
        // by Pas, and the padding set in Knop, visible.
        rand.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        rand.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding("Padding") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        var inhoud = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
        inhoud.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        inhoud.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        rand.AppendChild(inhoud);
        tmpl.VisualTree = rand;
        return tmpl;
    }

    /// <summary>
    /// A 1-pixel vertical line in the border colour, used to separate groups of buttons.
    /// </summary>
    private static Border Scheid() => new() { Width = 1, Margin = new Thickness(6, 10, 6, 10), Background = new SolidColorBrush(Color.FromRgb(0xDF, 0xE5, 0xEE)) };
}
