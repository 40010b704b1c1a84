/*
 * Shows the About window, whose content InitializeComponent loads from its XAML.
 */
using System.Windows;

namespace ThaiTripCountdown;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }
}
