/*
 * Loads its markup and adds no code-behind behaviour of its own.
 */
using System.Windows;

namespace PrideVia.UI.Wpf.Views;

public partial class FullscreenBackgroundWindow : Window
{
    public FullscreenBackgroundWindow()
    {
        InitializeComponent();
    }
}
