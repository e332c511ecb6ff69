/*
 * Provides a transparent WPF window laid over one monitor's pixel bounds, for drawing ink or
 * dragging out a shape to clip. Pas reads the chosen tool from Gereedschap and sets the InkCanvas
 * mode, hit testing, cursor, hint banner and background, then ZetDoorklik adds or removes
 * click-through. The mouse handlers collect a rectangle or lasso in WPF units and preview it as a
 * dashed path. On release they convert it to screen pixels and pass it to Gereedschap.Knip. Stroke
 * additions and removals go to Gereedschap.Onthoud while Opnemen is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using WFScherm = System.Windows.Forms.Screen;
using WPunt = System.Windows.Point;

namespace LeerkrachtTools
{
    /// <summary>
    /// Eén doorzichtig scherm over een monitor, met tekenen en knippen erop.
    /// </summary>
    internal sealed class Laag : Window
    {
        /// <summary>
        /// Monitor bounds in device pixels, taken from Screen.Bounds; they place the window and
        /// offset the clip points.
        /// </summary>
        public System.Drawing.Rectangle Pixels { get; }

        /// <summary>
        /// While false, stroke changes are not passed to Gereedschap.Onthoud, so strokes can be
        /// changed without being recorded.
        /// </summary>
        public bool Opnemen { get; set; } = true;

        /// <summary>
        /// Changes made through this collection raise StrokesChanged like drawn ink, so they are
        /// recorded unless Opnemen is false.
        /// </summary>
        public StrokeCollection Strepen => _inkt.Strokes;

        private readonly InkCanvas _inkt = new InkCanvas();
        /// <summary>
        /// Holds the selection outline above the ink; it is not hit-testable, so it never takes
        /// mouse events.
        /// </summary>
        private readonly Canvas _boven = new Canvas { IsHitTestVisible = false };
        /// <summary>
        /// Its Data is replaced on every mouse move during a drag and set to null on release.
        /// </summary>
        private readonly System.Windows.Shapes.Path _keuze = new System.Windows.Shapes.Path
        {
            Stroke = new SolidColorBrush(Color.FromRgb(224, 72, 15)),
            StrokeThickness = 3,
            StrokeDashArray = new DoubleCollection { 4, 3 },
            Fill = new SolidColorBrush(Color.FromArgb(24, 224, 72, 15))
        };
        /// <summary>
        /// Hint banner; a radius of 999 rounds both ends fully at any height. It is shown only for
        /// the clip tools.
        /// </summary>
        private readonly Border _uitleg = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(235, 23, 44, 73)),
            CornerRadius = new CornerRadius(999),
            Padding = new Thickness(18, 10, 18, 10),
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };

        /// <summary>
        /// Non-null only between button down and button up of a clip drag; Beweeg and Op do nothing
        /// while it is null.
        /// </summary>
        private WPunt? _start;
        private bool _doorklik;
        /// <summary>
        /// Lasso points in WPF units; the first entry is always the press position.
        /// </summary>
        private readonly List<WPunt> _punten = new List<WPunt>();

        public Laag(WFScherm scherm)
        {
            Pixels = scherm.Bounds;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            // Alpha 1 looks invisible but keeps the window catching mouse input, which a fully
            // transparent layered window would pass through.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            ResizeMode = ResizeMode.NoResize;
            Title = "Leerkracht Tools (laag)";

            _inkt.Background = Brushes.Transparent;
            _inkt.EditingModeInverted = InkCanvasEditingMode.EraseByStroke;
            // Copies of the added and removed strokes are passed, together with this window.
            _inkt.Strokes.StrokesChanged += (s, e) =>
            {
                if (Opnemen) Gereedschap.Onthoud(this, new StrokeCollection(e.Added), new StrokeCollection(e.Removed));
            };

            _uitleg.Child = new TextBlock { Foreground = Brushes.White, FontSize = 18, FontWeight = FontWeights.SemiBold };

            var raster = new Grid();
            raster.Children.Add(_inkt);
            raster.Children.Add(_boven);
            _boven.Children.Add(_keuze);
            raster.Children.Add(_uitleg);
            _uitleg.HorizontalAlignment = HorizontalAlignment.Center;
            _uitleg.VerticalAlignment = VerticalAlignment.Top;
            _uitleg.Margin = new Thickness(0, 28, 0, 0);
            Content = raster;

            PreviewMouseLeftButtonDown += Neer;
            PreviewMouseMove += Beweeg;
            PreviewMouseLeftButtonUp += Op;
            // Holding the pen's barrel button switches to stroke erasing, but only from Ink mode;
            // releasing it calls Pas, which restores the mode of the chosen tool.
            PreviewStylusButtonDown += (s, e) =>
            {
                if (e.StylusButton.Guid == StylusPointProperties.BarrelButton.Id && _inkt.EditingMode == InkCanvasEditingMode.Ink)
                    _inkt.EditingMode = InkCanvasEditingMode.EraseByStroke;
            };
            PreviewStylusButtonUp += (s, e) =>
            {
                if (e.StylusButton.Guid == StylusPointProperties.BarrelButton.Id) Pas();
            };

            // Once the handle exists, the window is made a non-activating tool window and placed
            // on the monitor's pixel rectangle, and click-through is applied.
            SourceInitialized += (s, e) =>
            {
                Native.ZetStijl(this, Native.WS_EX_TOOLWINDOW | Native.WS_EX_NOACTIVATE);
                Native.LegBovenop(this, Pixels);
                ZetDoorklik();
            };
            Pas();
        }

        /// <summary>
        /// Pas het scherm aan op het gekozen gereedschap.
        /// </summary>
        public void Pas()
        {
            var wat = Gereedschap.Gekozen;
            // Knip and Lasso both count as clipping.
            var knip = wat == Stuk.Knip || wat == Stuk.Lasso;
            _doorklik = wat == Stuk.Wijs;

            if (wat == Stuk.Pen)
            {
                _inkt.EditingMode = InkCanvasEditingMode.Ink;
                _inkt.DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = Gereedschap.Kleur, Width = 4, Height = 4, FitToCurve = true, IgnorePressure = false
                };
            }
            else if (wat == Stuk.Markeer)
            {
                _inkt.EditingMode = InkCanvasEditingMode.Ink;
                _inkt.DefaultDrawingAttributes = new DrawingAttributes
                {
                    Color = Color.FromRgb(255, 210, 63), Width = 8, Height = 24, IsHighlighter = true,
                    StylusTip = StylusTip.Rectangle, IgnorePressure = true
                };
            }
            else if (wat == Stuk.Gum)
            {
                _inkt.EditingMode = InkCanvasEditingMode.EraseByStroke;
            }
            else
            {
                _inkt.EditingMode = InkCanvasEditingMode.None;
            }

            // While clipping, the InkCanvas ignores the mouse, so a drag draws or erases nothing.
            _inkt.IsHitTestVisible = !knip;
            Cursor = knip ? Cursors.Cross : null;
            _uitleg.Visibility = knip ? Visibility.Visible : Visibility.Collapsed;
            ((TextBlock)_uitleg.Child).Text = wat == Stuk.Lasso ? Taal.T("lassoUitleg") : Taal.T("knipUitleg");
            // Clip mode adds a faint tint (alpha 28); other tools keep the near-invisible alpha 1.
            Background = new SolidColorBrush(knip ? Color.FromArgb(28, 23, 44, 73) : Color.FromArgb(1, 0, 0, 0));
            ZetDoorklik();
        }

        private void ZetDoorklik()
        {
            // Only the Wijs tool sets WS_EX_TRANSPARENT, so clicks fall through to windows below;
            // every other tool clears it.
            if (_doorklik)
            {
                Native.ZetStijl(this, Native.WS_EX_TRANSPARENT);
            }
            else
            {
                Native.ZetStijl(this, 0, Native.WS_EX_TRANSPARENT);
            }
        }

        /// <summary>
        /// Verberg het scherm zonder het weg te gooien.
        /// </summary>
        public void Verberg(bool weg)
        {
            // True hides the window and false shows it again; the window and its strokes are kept.
            Visibility = weg ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Read from Gereedschap on every event, so a tool change during a drag stops the move and
        /// release handling.
        /// </summary>
        private bool Knippen => Gereedschap.Gekozen == Stuk.Knip || Gereedschap.Gekozen == Stuk.Lasso;

        private void Neer(object sender, MouseButtonEventArgs e)
        {
            if (!Knippen) return;
            _start = e.GetPosition(this);
            _punten.Clear();
            _punten.Add(_start.Value);
            // Capturing keeps move and release events coming even if the pointer leaves the
            // window.
            CaptureMouse();
            e.Handled = true;
        }

        private void Beweeg(object sender, MouseEventArgs e)
        {
            if (_start == null || !Knippen) return;
            var nu = e.GetPosition(this);
            // In lasso mode each move appends a point and rebuilds a closed figure from all
            // points. In rectangle mode the rectangle spans from the press to the current
            // position.
            if (Gereedschap.Gekozen == Stuk.Lasso)
            {
                _punten.Add(nu);
                var lijn = new PathFigure { StartPoint = _punten[0], IsClosed = true };
                // After the Add there are at least two points, so this range is never empty.
                lijn.Segments.Add(new PolyLineSegment(_punten.GetRange(1, _punten.Count - 1), true));
                _keuze.Data = new PathGeometry(new[] { lijn });
            }
            else
            {
                // Rect built from two points normalises itself, so dragging up or left also works.
                _keuze.Data = new RectangleGeometry(new Rect(_start.Value, nu));
            }
        }

        private void Op(object sender, MouseButtonEventArgs e)
        {
            if (_start == null || !Knippen) return;
            ReleaseMouseCapture();
            var eind = e.GetPosition(this);
            var lasso = Gereedschap.Gekozen == Stuk.Lasso;
            WPunt[] vorm;
            if (lasso)
            {
                // The lasso uses only the points collected during moves; the release position is
                // not added.
                vorm = _punten.ToArray();
            }
            else
            {
                var r = new Rect(_start.Value, eind);
                // Four corners in clockwise order, starting at the top-left.
                vorm = new[] { r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft };
            }
            _start = null;
            _keuze.Data = null;
            // TransformToDevice turns WPF units into device pixels. Without a presentation source
            // the identity matrix is used.
            var naar = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice
                       ?? Matrix.Identity;
            // Only scale is applied, then the monitor offset is added. At 150% (M11 = M22 = 1.5),
            // point (100, 40) on a monitor at X = 1920, Y = 0 becomes (2070, 60).
            var omgerekend = Array.ConvertAll(vorm, q => new WPunt(
                Pixels.X + q.X * naar.M11,
                Pixels.Y + q.Y * naar.M22));
            Gereedschap.Knip(omgerekend, lasso);
        }

        /// <summary>
        /// Stop een knipsel dat halverwege blijft hangen, als er ooit iets misgaat.
        /// </summary>
        public void StopKnippen()
        {
            // Clears the drag state as a release would, but without calling Gereedschap.Knip.
            _start = null;
            _keuze.Data = null;
            ReleaseMouseCapture();
        }
    }
}
