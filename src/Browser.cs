/*
 * Uses UI Automation to search top-level Chromium browser windows for a tab whose title marks it
 * as the digibord page. It selects that tab and brings its window to the front. The search runs on
 * a worker thread; when nothing is found or the search throws, the digibord page is opened through
 * Site instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace LeerkrachtTools;

/// <summary>
/// Het tabblad van de les zoeken en ervoor zorgen dat hij zichtbaar is.
/// </summary>
internal static class Browser
{
    /// <summary>
    /// Page-title prefixes in five languages; a tab matches when its name starts with one of these
    /// followed by " · ".
    /// </summary>
    private static readonly string[] Titels =
        ["Digibord", "Plannen", "Welkomstdia", "Klok", "Lessen", "Les op het digibord", // nl
         "Whiteboard", "Planning", "Welcome slide", "Clock", "Lessons", "Lesson on the smartboard", // en
         "Tafel", "Planen", "Begrüßungsfolie", "Uhr", "Stunden", "Unterricht am Smartboard", // de
         "Tableau", "Planifier", "Diapo d’accueil", "Horloge", "Leçons", "Cours sur le TBI", // fr
         "Pizarra", "Planificar", "Diapositiva de bienvenida", "Reloj", "Lecciones", "Lección en la pizarra digital"]; // es

    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")] private static extern bool IsIconic(IntPtr hWnd);

    /// <summary>
    /// Zoekt in de browservensters een tabblad van het digibord en haalt dat naar voren; is er geen, dan gaat de digibordpagina open.
    /// </summary>
    public static async void NaarDigibord()
    {
        var gevonden = false;
        // Zoek runs off the UI thread; a failure is only logged and handled as "not found".
        try { gevonden = await Task.Run(Zoek); }
        catch (Exception fout) { Log.Schrijf("Digibord zoeken: " + fout.Message); }
        if (!gevonden)
        {
            // Geen tabblad gevonden: de pagina opnieuw openen.
            Site.Open(Taal.Site + "/digibord");
        }
    }

    private static bool IsBord(string naam) =>
        !string.IsNullOrEmpty(naam) && System.Linq.Enumerable.Any(Titels, t => naam.StartsWith(t + " · ", StringComparison.OrdinalIgnoreCase));

    private static bool Zoek()
    {
        // Only top-level windows with the Chromium window class are searched.
        foreach (AutomationElement venster in AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, "Chrome_WidgetWin_1")))
        {
            AutomationElementCollection alle;
            // Tab and window elements can vanish while being read, so such errors skip that
            // element instead of ending the whole search.
            try { alle = venster.FindAll(TreeScope.Descendants, new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem)); }
            catch { continue; }
            foreach (AutomationElement tabblad in alle)
            {
                string naam;
                try { naam = tabblad.Current.Name; } catch { continue; }
                if (!IsBord(naam))
                {
                    continue;
                }
                // Selecting a tab is tried first; if the tab does not support that pattern, it is
                // invoked like a click.
                if (tabblad.TryGetCurrentPattern(SelectionItemPattern.Pattern, out var kies))
                {
                    ((SelectionItemPattern)kies).Select();
                }
                else if (tabblad.TryGetCurrentPattern(InvokePattern.Pattern, out var klik))
                {
                    ((InvokePattern)klik).Invoke();
                }
                var handvat = new IntPtr(venster.Current.NativeWindowHandle);
                if (IsIconic(handvat))
                {
                    // Command 9 restores a minimised window before it is brought to the front.
                    ShowWindow(handvat, 9);
                }
                SetForegroundWindow(handvat);
                // The search stops at the first matching tab.
                return true;
            }
        }
        return false;
    }
}
