/*
 * Declares two attached properties for buttons: a glyph string that defaults to null and a size
 * that defaults to 16, each with the usual static get and set accessors.
 */
using System.Windows;

namespace PrideVia.UI.Wpf.Theming;

public static class ButtonIcon
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.RegisterAttached(
            "Glyph",
            typeof(string),
            typeof(ButtonIcon),
            new FrameworkPropertyMetadata(null));

    /// <summary>
    /// The default is written as 16d because the registered type is double, and WPF rejects a
    /// default whose type does not match the property type.
    /// </summary>
    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.RegisterAttached(
            "Size",
            typeof(double),
            typeof(ButtonIcon),
            new FrameworkPropertyMetadata(16d));

    public static string? GetGlyph(DependencyObject element) =>
        (string?)element.GetValue(GlyphProperty);

    public static void SetGlyph(DependencyObject element, string? value) =>
        element.SetValue(GlyphProperty, value);

    public static double GetSize(DependencyObject element) =>
        (double)element.GetValue(SizeProperty);

    public static void SetSize(DependencyObject element, double value) =>
        element.SetValue(SizeProperty, value);
}
