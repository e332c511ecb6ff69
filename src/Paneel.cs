/*
 * Shows a topmost window with a captured image, given as a data URL, and lets the teacher send it
 * to a class. Bouw rebuilds the single StackPanel from scratch. It asks Site.Api for login state
 * and classes, then offers either a login button, only copy and cancel, or the hint box, class
 * picker and send choices. Every send choice goes through Stuur, which posts image, hint, class
 * and an optional question, and closes the window on success. Kopieer puts the same image on the
 * clipboard instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LeerkrachtTools
{
    sealed class Paneel : Window
    {
        private readonly string _beeld;
        private TextBox _aanwijzing;
        private ComboBox _klas;
        /// <summary>
        /// Class picked in Bouw. Stuur falls back to it when there is no ComboBox because there is
        /// only one class.
        /// </summary>
        private string _klasId;
        private readonly StackPanel _lijst = new StackPanel();
        private readonly TextBlock _status = new TextBlock { FontSize = 14, Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        /// <summary>
        /// Set by the question-type radio buttons; it starts as "tekst" to match the button checked
        /// by default.
        /// </summary>
        private string _vraagSoort = "tekst";

        public Paneel(string beeld)
        {
            _beeld = beeld;
            Title = Taal.T("omcirkeld") + " · " + Taal.T("naam");
            Icon = Gereedschap.Logo;
            Width = 600;
            SizeToContent = SizeToContent.Height;
            // Capped at the work area so tall content scrolls inside the ScrollViewer instead of
            // running off screen.
            MaxHeight = SystemParameters.WorkArea.Height - 40;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Background = Brushes.White;
            FontFamily = new FontFamily("Segoe UI");
            Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new Border { Padding = new Thickness(22), Child = _lijst },
            };
            KeyDown += (s, e) => { if (e.Key == Key.Escape) Close(); };
            // Bouw is async void, so the constructor returns before the server replies and the
            // loading text shows meanwhile.
            Bouw();
        }

        private static readonly Color Inkt = Color.FromRgb(23, 44, 73);

        private async void Bouw()
        {
            // Cleared first because Bouw runs again after logging in, and the earlier content must
            // not stay in the list.
            _lijst.Children.Clear();
            _lijst.Children.Add(new TextBlock { Text = Taal.T("omcirkeld"), FontSize = 22, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Inkt), Margin = new Thickness(0, 0, 0, 10) });
            _lijst.Children.Add(new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(223, 229, 238)), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12), Padding = new Thickness(6),
                Child = new Image { Source = Plaatje(_beeld), MaxHeight = 240, Stretch = Stretch.Uniform },
            });
            var laden = new TextBlock { Text = Taal.T("laden"), Margin = new Thickness(0, 10, 0, 0) };
            _lijst.Children.Add(laden);

            var info = await Site.Api("GET", "/api/leerkracht/extensie");
            _lijst.Children.Remove(laden);
            var data = info?.Data;
            // A null reply counts as not logged in, just like an explicit false.
            bool ingelogd = info != null && info.Ingelogd;
            if (!ingelogd)
            {
                _lijst.Children.Add(Zin(Taal.T("nietIngelogd")));
                // Bouw itself is passed as the callback, so the panel rebuilds from the start once
                // login completes.
                _lijst.Children.Add(Rij(
                    Knop(Taal.T("annuleer"), false, Close),
                    Knop(Taal.T("kopieer"), false, Kopieer),
                    Knop(Taal.T("inloggen"), true, () => Site.Inloggen(new Action(Bouw))) // weer inloggen, dan alsnog
                ));
                return;
            }

            var klassen = new List<(string Id, string Naam)>();
            // Only dictionary entries that have both id and naam are kept; values that are not
            // strings become null through as.
            if (data.TryGetValue("klassen", out var kl) && kl is System.Collections.IEnumerable lijst)
                foreach (var x in lijst)
                    if (x is Dictionary<string, object> k && k.TryGetValue("id", out var id) && k.TryGetValue("naam", out var nm))
                        klassen.Add((id as string, nm as string));

            if (klassen.Count == 0)
            {
                _lijst.Children.Add(Zin(Taal.T("geenKlas")));
                _lijst.Children.Add(Rij(Knop(Taal.T("annuleer"), false, Close), Knop(Taal.T("kopieer"), true, Kopieer)));
                return;
            }

            string open = data.TryGetValue("open", out var o) && o is Dictionary<string, object> od && od.TryGetValue("klasId", out var oid) ? oid as string : null;
            string bewaard = Instelling.Lees("klas");
            // Priority goes to the class the server reports as open, then the remembered class if
            // it is still listed, else the first. Example: classes a and b, none open: remembered
            // b gives b, remembered c gives a.
            _klasId = open ?? (klassen.Exists(x => x.Id == bewaard) ? bewaard : klassen[0].Id);

            _lijst.Children.Add(Label(Taal.T("aanwijzing")));
            _aanwijzing = new TextBox { MaxLength = 200, FontSize = 16, Padding = new Thickness(8, 6, 8, 6), Tag = Taal.T("aanwijzingVoorbeeld"), ToolTip = Taal.T("aanwijzingVoorbeeld") };
            _lijst.Children.Add(_aanwijzing);

            // With a single class no picker is shown and Stuur uses _klasId.
            if (klassen.Count > 1)
            {
                _lijst.Children.Add(Label(Taal.T("klas")));
                _klas = new ComboBox { FontSize = 15, Padding = new Thickness(6) };
                foreach (var k in klassen)
                    _klas.Items.Add(new ComboBoxItem { Content = k.Naam, Tag = k.Id, IsSelected = k.Id == _klasId });
                _lijst.Children.Add(_klas);
            }

            _lijst.Children.Add(Keuze(Taal.T("alsWisbordje"), Taal.T("alsWisbordjeUitleg"), () => Stuur("wisbord")));
            _lijst.Children.Add(Keuze(Taal.T("laatZien"), Taal.T("laatZienUitleg"), () => Stuur("kijk")));

            var vraag = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 4, 0, 4) };
            var soorten = new WrapPanel();
            var antwoord = new TextBox { MaxLength = 60, FontSize = 16, Padding = new Thickness(8, 6, 8, 6) };
            foreach (var (soort, naam) in new (string, string)[] { ("tekst", Taal.T("vraagTypen")), ("getal", Taal.T("vraagGetal")), ("abcd", "A B C D") })
            {
                // Each handler captures its own s, so checking a button stores exactly that type
                // in _vraagSoort.
                string s = soort;
                var keus = new RadioButton { Content = naam, GroupName = "vraag", IsChecked = s == "tekst", Margin = new Thickness(0, 4, 18, 4), FontSize = 15 };
                keus.Checked += (x, y) => _vraagSoort = s;
                soorten.Children.Add(keus);
            }
            vraag.Children.Add(soorten);
            vraag.Children.Add(Label(Taal.T("antwoordOptioneel")));
            vraag.Children.Add(antwoord);
            vraag.Children.Add(Rij(Knop(Taal.T("stuurVraag"), true, () => Stuur("vraag", antwoord.Text))));
            // Declared as null first so the lambda can refer to its own button and hide it once
            // the question form opens.
            Button alsVraag = null;
            alsVraag = Keuze(Taal.T("alsVraag"), Taal.T("alsVraagUitleg"), () => { vraag.Visibility = Visibility.Visible; alsVraag.Visibility = Visibility.Collapsed; antwoord.Focus(); });
            _lijst.Children.Add(alsVraag);
            _lijst.Children.Add(vraag);

            _lijst.Children.Add(_status);
            _lijst.Children.Add(Rij(Knop(Taal.T("kopieer"), false, Kopieer), Knop(Taal.T("annuleer"), false, Close)));
            // Done after the awaited load, so typing lands in the hint box when the panel is
            // ready.
            Activate();
            _aanwijzing.Focus();
        }

        private async void Stuur(string soort, string antwoord = "")
        {
            // The ComboBox selection wins when a picker exists; otherwise the class chosen in Bouw
            // is used.
            string klasId = (_klas?.SelectedItem as ComboBoxItem)?.Tag as string ?? _klasId;
            // Saved before sending, so the class is remembered even when the send fails.
            Instelling.Zet("klas", klasId); // onthouden voor de volgende keer
            _status.Foreground = new SolidColorBrush(Inkt);
            _status.Text = Taal.T("sturen");
            // Disabling the whole window blocks a second send while the request runs; it is
            // enabled again whatever the outcome.
            IsEnabled = false;
            // kijken is true only for "kijk"; "wisbord" sends false and no question object.
            var body = new Dictionary<string, object> { ["klasId"] = klasId, ["beeld"] = _beeld, ["aanwijzing"] = _aanwijzing?.Text ?? "", ["kijken"] = soort == "kijk" };
            if (soort == "vraag") body["vraag"] = new Dictionary<string, object> { ["soort"] = _vraagSoort, ["antwoord"] = antwoord ?? "" };
            var r = await Site.Api("POST", "/api/leerkracht/extensie", body);
            IsEnabled = true;
            if (r == null || !r.Ok)
            {
                _status.Foreground = new SolidColorBrush(Color.FromRgb(192, 57, 43));
                // A 401 status shows the not-logged-in text; a null reply or any other failure
                // shows the generic message.
                _status.Text = r != null && r.Status == 401 ? Taal.T("nietIngelogd") : Taal.T("nietGelukt");
                return;
            }
            Gereedschap.Meld(soort == "kijk" ? Taal.T("staatOpScherm") : (soort == "vraag" ? Taal.T("staatAlsVraag") : Taal.T("staatAlsWisbordje")));
            Close();
        }

        private void Kopieer()
        {
            // Closes only after the clipboard accepted the image; on failure the error is logged
            // and the window stays open.
            try { Clipboard.SetImage(Plaatje(_beeld)); Gereedschap.Meld(Taal.T("gekopieerd")); Close(); }
            catch (Exception ex) { Log.Schrijf("Klembord: " + ex.Message); }
        }

        private static System.Windows.Media.Imaging.BitmapSource Plaatje(string dataUrl)
        {
            // Decodes everything after the first comma, skipping the data URL header. With no
            // comma, IndexOf gives -1, so the whole string is decoded.
            byte[] bytes = Convert.FromBase64String(dataUrl.Substring(dataUrl.IndexOf(',') + 1));
            var bmp = new System.Windows.Media.Imaging.BitmapImage();
            bmp.BeginInit();
            // OnLoad reads the stream completely during EndInit. Freeze then makes the bitmap
            // immutable and usable from other threads.
            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmp.StreamSource = new System.IO.MemoryStream(bytes);
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        private static TextBlock Zin(string t) { return new TextBlock { Text = t, FontSize = 15, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 8) }; }
        private static TextBlock Label(string t) { return new TextBlock { Text = t, FontSize = 14, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 12, 0, 4), Foreground = new SolidColorBrush(Inkt), TextWrapping = TextWrapping.Wrap }; }

        /// <summary>
        /// Builds a full-width choice button with a bold heading over a grey explanation, and runs
        /// doe on click.
        /// </summary>
        private static Button Keuze(string kop, string uitleg, Action doe)
        {
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = kop, FontSize = 16, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Inkt) });
            stack.Children.Add(new TextBlock { Text = uitleg, FontSize = 13, Foreground = new SolidColorBrush(Color.FromRgb(91, 107, 130)), TextWrapping = TextWrapping.Wrap });
            var b = new Button { Content = stack, HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(14, 10, 14, 10), Margin = new Thickness(0, 10, 0, 0), Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(223, 229, 238)), Cursor = Cursors.Hand };
            b.Click += (s, e) => doe();
            return b;
        }

        private static Button Knop(string tekst, bool hoofd, Action doe)
        {
            var b = new Button { Content = tekst, FontSize = 15, Padding = new Thickness(16, 8, 16, 8), Margin = new Thickness(8, 12, 0, 0), Cursor = Cursors.Hand };
            // hoofd marks the primary button with the dark Inkt fill and white text.
            if (hoofd) { b.Background = new SolidColorBrush(Inkt); b.Foreground = Brushes.White; }
            b.Click += (s, e) => doe();
            return b;
        }

        /// <summary>
        /// Lays the buttons out in a horizontal row aligned to the right, in the order given.
        /// </summary>
        private static StackPanel Rij(params Button[] knoppen)
        {
            var rij = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var k in knoppen) rij.Children.Add(k);
            return rij;
        }
    }
}
