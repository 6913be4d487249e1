/*
 * Maps a nullable tone attached property onto background and foreground brushes. Setting a tone
 * adds theme resource references, and setting null clears them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PrideVia.UI.Wpf.Theming;

/// <summary>Applies a semantic surface tone to a control, border or panel.</summary>
public static class SemanticSurface
{
    public static readonly DependencyProperty ToneProperty =
        DependencyProperty.RegisterAttached(
            "Tone",
            typeof(SurfaceTone?),
            typeof(SemanticSurface),
            new PropertyMetadata(null, OnToneChanged));

    public static SurfaceTone? GetTone(DependencyObject element) =>
        (SurfaceTone?)element.GetValue(ToneProperty);

    public static void SetTone(DependencyObject element, SurfaceTone? value) =>
        element.SetValue(ToneProperty, value);

    private static void OnToneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Control is tested before Border and Panel. Any other element type has no background to
        // set, so it is left unchanged.
        DependencyProperty? backgroundProperty =
            d is Control ? Control.BackgroundProperty :
            d is Border ? Border.BackgroundProperty :
            d is Panel ? Panel.BackgroundProperty :
            null;
        if (backgroundProperty is null || d is not FrameworkElement element)
        {
            return;
        }

        // Borders and panels have no Foreground, so the inherited TextElement.Foreground is set
        // instead, which lets text inside them pick it up.
        DependencyProperty foregroundProperty =
            d is Control ? Control.ForegroundProperty : TextElement.ForegroundProperty;
        if (e.NewValue is not SurfaceTone tone)
        {
            // Clearing the local values lets styles or inherited values take effect again.
            element.ClearValue(backgroundProperty);
            element.ClearValue(foregroundProperty);
            return;
        }

        // Resource references rather than fixed brushes let the colours follow theme dictionary
        // swaps. Danger and any unnamed tone both fall to the danger brush.
        element.SetResourceReference(foregroundProperty, "SurfaceToneForegroundBrush");
        element.SetResourceReference(
            backgroundProperty,
            tone switch
            {
                SurfaceTone.Warning => "SurfaceToneWarningBrush",
                SurfaceTone.Success => "SurfaceToneSuccessBrush",
                SurfaceTone.Info => "SurfaceToneInfoBrush",
                _ => "SurfaceToneDangerBrush"
            });
    }
}
