/*
 * Modal dialog that edits the SettingsModel passed in. The constructor copies the model into the
 * controls, normalizing values and falling back to fixed indexes when no item matches, then
 * refreshes the dependent controls. Selection and text handlers keep the custom panel, the
 * controls disabled in mini mode and the character counters in step. The model is changed in place
 * only by Save_Click, which validates, copies the control values back, clears stored window
 * positions after a confirmed restore, and closes with DialogResult true; closing any other way
 * leaves the model as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ThaiTripCountdown;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// Same instance as the caller's, so Save_Click changes are visible to the caller without a
    /// copy.
    /// </summary>
    private readonly SettingsModel _settings;

    /// <summary>
    /// Set only by a confirmed Restore Defaults; Save_Click reads it to null every stored window
    /// position.
    /// </summary>
    public bool ResetPositionsRequested { get; private set; }

    public SettingsWindow(SettingsModel settings)
    {
        // Must run first so the named controls exist before they are filled.
        InitializeComponent();
        _settings = settings;

        TripDatePicker.SelectedDate = settings.TripDate;
        StartupCheck.IsChecked = settings.StartWithWindows;
        TopmostCheck.IsChecked = settings.AlwaysOnTop;
        ShowDateCheck.IsChecked = settings.ShowTodayDate;
        CustomLine1Box.Text = settings.CustomLine1 ?? string.Empty;
        CustomLine2Box.Text = settings.CustomLine2 ?? string.Empty;

        // IsCustom is tested before IsNoText, so if both are set the custom item is chosen. Items
        // are matched by displayed Content here, while CustomSelected and NoTextSelected read the
        // Tag.
        SelectDestination(settings.IsCustom ? "<CUSTOM>" : settings.IsNoText ? "<NO TEXT>" : settings.Destination);
        SelectComboByTag(DisplayModeBox, SettingsStore.NormalizeDisplayMode(settings.DisplayMode), 1);
        SelectComboByTag(TextModeBox, SettingsStore.NormalizeTextMode(settings.TextMode), 0);
        SelectInterval(settings.ImageSeconds);
        UpdateCustomVisibility();
        UpdateMiniRelevantControls();
        UpdateCounters();
    }

    private void SelectDestination(string destination)
    {
        foreach (ComboBoxItem item in DestinationBox.Items)
        {
            if (string.Equals(item.Content?.ToString(), destination, StringComparison.OrdinalIgnoreCase))
            {
                DestinationBox.SelectedItem = item;
                return;
            }
        }

        // An unknown destination name selects the first item instead of leaving nothing selected.
        DestinationBox.SelectedIndex = 0;
    }

    private static void SelectComboByTag(ComboBox box, string tag, int fallbackIndex)
    {
        foreach (ComboBoxItem item in box.Items)
        {
            if (string.Equals(item.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
            {
                box.SelectedItem = item;
                return;
            }
        }
        // Used when no item's Tag matches; each caller passes its own fallback index.
        box.SelectedIndex = fallbackIndex;
    }

    private void SelectInterval(int seconds)
    {
        var normalized = SettingsStore.NormalizeImageSeconds(seconds);
        foreach (ComboBoxItem item in IntervalBox.Items)
        {
            // Tags are parsed as integers; a stored 7200 normalizes to 3600 and selects the item
            // tagged 3600.
            if (int.TryParse(item.Tag?.ToString(), out var value) && value == normalized)
            {
                IntervalBox.SelectedItem = item;
                return;
            }
        }
        // Index 2 is selected when no Tag parses to the normalized value.
        IntervalBox.SelectedIndex = 2;
    }

    private bool CustomSelected =>
        string.Equals((DestinationBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), "custom", StringComparison.OrdinalIgnoreCase);

    private bool NoTextSelected =>
        string.Equals((DestinationBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), "notext", StringComparison.OrdinalIgnoreCase);

    private void DestinationBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateCustomVisibility();
        UpdateMiniRelevantControls();
    }

    private void UpdateCustomVisibility()
    {
        // Handlers can run while InitializeComponent is still creating controls, so the panel may
        // not exist yet.
        if (CustomPanel is null)
        {
            return;
        }

        CustomPanel.Visibility = CustomSelected ? Visibility.Visible : Visibility.Collapsed;
    }

    private void DisplayModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateMiniRelevantControls();
    }

    private void UpdateMiniRelevantControls()
    {
        if (IntervalBox is null || ShowDateCheck is null)
        {
            return;
        }

        // With nothing selected the mode counts as standard.
        var mode = (DisplayModeBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "standard";
        var isMini = string.Equals(mode, "mini", StringComparison.OrdinalIgnoreCase);

        IntervalBox.IsEnabled = !isMini;
        // In mini mode the interval is always disabled, and the date option stays enabled only
        // when the no-text destination is chosen.
        ShowDateCheck.IsEnabled = !isMini || NoTextSelected;
    }

    private void CustomTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateCounters();
    }

    private void UpdateCounters()
    {
        if (Line1Count is null || Line2Count is null)
        {
            return;
        }

        // Shows the raw length, spaces included, so it can read above 30; Save_Click trims and
        // truncates.
        Line1Count.Text = $"{CustomLine1Box.Text.Length} / 30";
        Line2Count.Text = $"{CustomLine2Box.Text.Length} / 30";
    }

    private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
    {
        var confirm = MessageBox.Show(
            "Restore all Thailand Countdown settings to their defaults?\n\nThe changes will not be applied until you click Save.",
            "Restore Defaults",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (confirm != MessageBoxResult.Yes)
        {
            return;
        }

        // Only the controls change here, using the same values as CreateDefaults; nothing reaches
        // the model until Save is clicked.
        SelectDestination("Bangkok");
        CustomLine1Box.Text = string.Empty;
        CustomLine2Box.Text = string.Empty;
        TripDatePicker.SelectedDate = DateTime.Today.AddDays(90);
        SelectComboByTag(DisplayModeBox, "standard", 1);
        SelectComboByTag(TextModeBox, "white", 0);
        SelectInterval(3600);
        ShowDateCheck.IsChecked = true;
        TopmostCheck.IsChecked = false;
        StartupCheck.IsChecked = true;
        ResetPositionsRequested = true;
        UpdateCustomVisibility();
        UpdateMiniRelevantControls();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var custom = CustomSelected;
        var noText = NoTextSelected;
        var line1 = CustomLine1Box.Text.Trim().ToUpperInvariant();
        var line2 = CustomLine2Box.Text.Trim().ToUpperInvariant();

        if (custom && string.IsNullOrWhiteSpace(line1))
        {
            MessageBox.Show("Please enter LINE 1 for the custom countdown.", "Thailand Countdown", MessageBoxButton.OK, MessageBoxImage.Information);
            CustomLine1Box.Focus();
            return;
        }

        _settings.IsCustom = custom;
        _settings.IsNoText = noText;
        // For custom or no-text the previous destination name is kept, so it returns if a named
        // destination is picked later.
        if (!custom && !noText)
        {
            _settings.Destination = (DestinationBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Bangkok";
        }
        _settings.CustomLine1 = line1.Length <= 30 ? line1 : line1[..30];
        _settings.CustomLine2 = line2.Length <= 30 ? line2 : line2[..30];
        // An empty picker falls back to 90 days ahead; .Date drops any time part.
        _settings.TripDate = (TripDatePicker.SelectedDate ?? DateTime.Today.AddDays(90)).Date;
        _settings.StartWithWindows = StartupCheck.IsChecked == true;
        _settings.AlwaysOnTop = TopmostCheck.IsChecked == true;
        _settings.ShowTodayDate = ShowDateCheck.IsChecked == true;
        // Tags are stored as they are; SettingsStore.Load normalizes them on the next load.
        _settings.DisplayMode = (DisplayModeBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "standard";
        _settings.TextMode = (TextModeBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "white";

        if (int.TryParse((IntervalBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out var seconds))
        {
            _settings.ImageSeconds = SettingsStore.NormalizeImageSeconds(seconds);
        }
        else
        {
            // An interval item without a numeric Tag, or no selection, gives 3600.
            _settings.ImageSeconds = 3600;
        }

        if (ResetPositionsRequested)
        {
            _settings.MiniLeft = _settings.MiniTop = null;
            _settings.StandardLeft = _settings.StandardTop = null;
            _settings.LargeLeft = _settings.LargeTop = null;
        }

        // Setting DialogResult ends the dialog and tells the caller the settings were saved.
        DialogResult = true;
        Close();
    }
}
