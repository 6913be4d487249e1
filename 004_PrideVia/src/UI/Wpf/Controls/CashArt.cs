using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace PrideVia.UI.Wpf.Controls;

/// <summary>
/// Draws a stylised banknote or coin for a denomination, code-driven so any
/// value flows through a binding and there is no artwork asset to resolve.
/// <para>
/// Notes sit in one fixed cell and are letterboxed to the largest banknote
/// shape that fits; coins sit in a smaller square cell.
/// </para>
/// </summary>
public sealed class CashArt : FrameworkElement
{
    /// <summary>
    /// AffectsMeasure is needed because a new value can switch between the note and coin cells.
    /// </summary>
    public static readonly DependencyProperty ValueCentsProperty =
        DependencyProperty.Register(
            nameof(ValueCents),
            typeof(int),
            typeof(CashArt),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender |
                                             FrameworkPropertyMetadataOptions.AffectsMeasure));

    public int ValueCents
    {
        get => (int)GetValue(ValueCentsProperty);
        set => SetValue(ValueCentsProperty, value);
    }

    /// <summary>
    /// Values under 500 cents are coins and 500 and up are notes; zero and negatives measure as
    /// coins but never draw.
    /// </summary>
    private bool IsCoin => ValueCents < 500;

    /// <summary>
    /// Clamped to the available size so a tight layout slot shrinks the drawing rather than
    /// overflowing it.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        // Notes share one fixed cell and coins another, square one.
        Size cell = IsCoin ? new Size(36, 36) : new Size(60, 32);
        return new Size(Math.Min(cell.Width, availableSize.Width),
                        Math.Min(cell.Height, availableSize.Height));
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Cells under 4 units draw nothing because the shapes would be unreadable.
        if (ValueCents <= 0 || RenderSize.Width < 4 || RenderSize.Height < 4)
        {
            return;
        }

        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        if (IsCoin)
        {
            DrawCoin(dc, pixelsPerDip);
        }
        else
        {
            DrawNote(dc, pixelsPerDip);
        }
    }

    /// <remarks>
    /// Banknote proportions are about 1.9:1, fitted inside the cell.
    /// </remarks>
    private void DrawNote(DrawingContext dc, double pixelsPerDip)
    {
        // Fits a 1.9:1 note inside the cell and centres the leftover space, e.g. in a 60x32 cell:
        // width 60, height about 31.6, top about 0.2.
        double width = Math.Min(RenderSize.Width, RenderSize.Height * 1.9);
        double height = Math.Min(RenderSize.Height, width / 1.9);
        double left = (RenderSize.Width - width) / 2;
        double top = (RenderSize.Height - height) / 2;
        Rect bounds = new(left, top, width, height);
        double corner = height * 0.12;

        (Color start, Color end, Color ink) = NoteColours(ValueCents);

        // Soft drop shadow, offset one unit down.
        dc.DrawRoundedRectangle(
            Frozen(new SolidColorBrush(Color.FromArgb(46, 0, 0, 0))),
            null,
            new Rect(bounds.X, bounds.Y + 1, bounds.Width, bounds.Height),
            corner, corner);

        // The gradient runs from top-left to bottom-right in the brush's relative space.
        LinearGradientBrush fill = new(start, end, new Point(0, 0), new Point(1, 1));
        SolidColorBrush rim = Frozen(new SolidColorBrush(WithAlpha(ink, 150)));
        dc.DrawRoundedRectangle(Frozen(fill), Frozen(new Pen(rim, 1)), bounds,
                                corner, corner);

        // Watermark oval where the portrait sits.
        Rect oval = new(left + width * 0.4, top + height * 0.24,
                        width * 0.2, height * 0.62);
        dc.DrawRoundedRectangle(
            Frozen(new SolidColorBrush(WithAlpha(ink, 70))),
            null, oval, oval.Width / 2, oval.Width / 2);

        // Security stripe at the trailing edge.
        dc.DrawRectangle(
            Frozen(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255))),
            null,
            new Rect(left + width * 0.8, top + 1, width * 0.06, height - 2));

        // Denomination colour block at the leading edge.
        Rect block = new(left + width * 0.07, top + height * 0.14,
                         width * 0.2, height * 0.28);
        dc.DrawRectangle(Frozen(new SolidColorBrush(Color.FromRgb(31, 58, 147))), null, block);

        // Ring of small gold dots inside the block.
        Point clusterCenter = new(block.X + block.Width / 2, block.Y + block.Height / 2);
        double clusterRadius = Math.Min(block.Width, block.Height) * 0.32;
        // The 0.45 floor keeps the dots visible when the block is tiny.
        double dotRadius = Math.Max(0.45, clusterRadius * 0.16);
        SolidColorBrush dot = Frozen(new SolidColorBrush(Color.FromRgb(255, 213, 46)));
        // Twelve dots at 30-degree (pi/6) steps form a full ring.
        for (int i = 0; i < 12; i++)
        {
            double angle = i * Math.PI / 6;
            dc.DrawEllipse(
                dot, null,
                new Point(clusterCenter.X + clusterRadius * Math.Cos(angle),
                          clusterCenter.Y + clusterRadius * Math.Sin(angle)),
                dotRadius, dotRadius);
        }

        // Denomination figure, top-trailing and repeated smaller at the
        // bottom-leading corner in the same ink family.
        string value = (ValueCents / 100).ToString(CultureInfo.InvariantCulture);
        FormattedText top1 = Text(value, height * 0.42, ink, pixelsPerDip);
        // Right-aligned so the figure's trailing edge sits at 78% of the note width, just before
        // the stripe.
        dc.DrawText(top1,
            new Point(left + width * 0.78 - top1.Width, top + height * 0.06));

        FormattedText bottom = Text(value, height * 0.22,
                                    WithAlpha(ink, 210), pixelsPerDip);
        dc.DrawText(bottom,
            new Point(left + width * 0.07,
                      top + height * 0.94 - bottom.Height));
    }

    private void DrawCoin(DrawingContext dc, double pixelsPerDip)
    {
        // The half-unit inset keeps the 1-unit rim pen inside the render bounds.
        double outerR = Math.Min(RenderSize.Width, RenderSize.Height) / 2 - 0.5;
        Point center = new(RenderSize.Width / 2, RenderSize.Height / 2);

        // Copper for the smallest coins, gold for the rest, with the two
        // bicolour coins pairing gold and silver.
        (Metal outer, Metal inner) = ValueCents switch
        {
            < 10 => (Copper, Copper),
            100 => (Gold, Silver),
            200 => (Silver, Gold),
            _ => (Gold, Gold),
        };

        // Soft drop shadow just below the coin.
        dc.DrawEllipse(
            Frozen(new SolidColorBrush(Color.FromArgb(56, 0, 0, 0))),
            null,
            new Point(center.X, center.Y + 1),
            outerR, outerR);

        dc.DrawEllipse(outer.Fill,
            Frozen(new Pen(Frozen(new SolidColorBrush(WithAlpha(outer.Dark, 190))), 1)),
            center, outerR, outerR);

        // Thin contrast groove inside the rim.
        dc.DrawEllipse(null,
            Frozen(new Pen(Frozen(new SolidColorBrush(WithAlpha(outer.Dark, 90))),
                Math.Max(0.6, outerR * 0.06))),
            center, outerR * 0.86, outerR * 0.86);

        // Inner field of a two-tone coin.
        double innerR = outerR * 0.86;
        // The Metal finishes are shared static instances, so reference inequality is exactly the
        // bicolour case (100 and 200 cents).
        if (!ReferenceEquals(outer, inner))
        {
            innerR = outerR * 0.62;
            dc.DrawEllipse(inner.Fill,
                Frozen(new Pen(Frozen(new SolidColorBrush(WithAlpha(inner.Dark, 120))), 0.8)),
                center, innerR, innerR);
        }

        // Denomination figure in the inner finish's ink.
        bool isWholeDollar = ValueCents >= 100;
        // Integer division drops spare cents: 250 shows "2", while coins under a dollar show
        // cents, e.g. 50 shows "50" at 0.78 of the radius and 5 shows "5" at 1.05.
        string figure = (isWholeDollar ? ValueCents / 100 : ValueCents)
            .ToString(CultureInfo.InvariantCulture);
        double figureSize = isWholeDollar
            ? innerR * 1.25
            : (figure.Length == 1 ? outerR * 1.05 : outerR * 0.78);

        FormattedText labelText = Text(figure, figureSize, inner.Dark,
                                       pixelsPerDip);
        dc.DrawText(labelText,
            new Point(center.X - labelText.Width / 2,
                      center.Y - labelText.Height / 2));
    }

    /// <summary>
    /// Denomination colours for the notes, so each value reads as colour at
    /// a glance.
    /// </summary>
    private static (Color Start, Color End, Color Ink) NoteColours(int cents) =>
        cents switch
        {
            500 => (Rgb(0xE3E8DF), Rgb(0xA5AE9C), Rgb(0x4E5A4B)),
            1_000 => (Rgb(0xF9D3CC), Rgb(0xE2685E), Rgb(0x8C2620)),
            2_000 => (Rgb(0xD3E3F7), Rgb(0x5E93D6), Rgb(0x234C86)),
            5_000 => (Rgb(0xFCE1C2), Rgb(0xF0A04B), Rgb(0x8E4C10)),
            10_000 => (Rgb(0xD5EFD6), Rgb(0x5FB46D), Rgb(0x226532)),
            20_000 => (Rgb(0xF7EAC0), Rgb(0xDDBB55), Rgb(0x7C6017)),
            _ => (Rgb(0xE8D8F2), Rgb(0xA57CC4), Rgb(0x55307A)),
        };

    /// <summary>
    /// The size is floored at 1 because FormattedText rejects zero or negative em sizes, which very
    /// small cells would produce.
    /// </summary>
    private static FormattedText Text(string value, double size,
                                      Color colour, double pixelsPerDip) =>
        new(value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal,
                         FontWeights.Bold, FontStretches.Normal),
            Math.Max(1, size),
            Frozen(new SolidColorBrush(colour)),
            pixelsPerDip);

    /// <summary>
    /// Unpacks 0xRRGGBB; each byte cast keeps only the low eight bits of the shifted value.
    /// </summary>
    private static Color Rgb(int rgb) =>
        Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    private static Color WithAlpha(Color colour, byte alpha) =>
        Color.FromArgb(alpha, colour.R, colour.G, colour.B);

    /// <summary>
    /// Freezing lets brushes and pens skip change tracking and lets the static Metal brushes be
    /// shared by every CashArt.
    /// </summary>
    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }

    // ---- Coin finishes ------------------------------------------------

    /// <summary>
    /// A coin's finish: a radial gradient from a bright highlight to a tint,
    /// plus a dark ink colour for rims and figures.
    /// </summary>
    private sealed class Metal
    {
        /// <summary>
        /// ColorConverter throws on an unparseable string, and all three finishes are built when
        /// the type initialises.
        /// </summary>
        public Metal(string light, string tint, string dark)
        {
            Dark = (Color)ColorConverter.ConvertFromString(dark);
            Fill = Frozen(new RadialGradientBrush(
                (Color)ColorConverter.ConvertFromString(light),
                (Color)ColorConverter.ConvertFromString(tint))
            {
                GradientOrigin = new Point(0.35, 0.30),
                Center = new Point(0.45, 0.40),
                RadiusX = 0.7,
                RadiusY = 0.7,
            });
        }

        public Brush Fill { get; }

        public Color Dark { get; }
    }

    private static readonly Metal Copper = new("#F2B98A", "#C7773E", "#7A3E17");

    private static readonly Metal Gold = new("#FBE7A1", "#D9B24A", "#7D5F0E");

    private static readonly Metal Silver = new("#F4F6F8", "#B9C0C8", "#4F5864");
}
