/*
 * Shows a countdown of whole days until a saved trip date, drawn over cross-fading background
 * photos embedded in the app, in a mini, standard or large window. The constructor loads settings,
 * then applies window size, text colour, countdown text and the photo timer in a fixed order, and
 * saves the settings back. Two DispatcherTimers drive the window: one refreshes the countdown
 * every minute, and the other changes the photo either at a fixed interval or once per calendar
 * day. Photos come from a shuffled queue that is refilled only when empty. Two stacked Image
 * elements take turns being the visible one for each cross-fade. Window positions are kept per
 * mode in the shared SettingsModel, which SettingsWindow is also given; after that dialog is
 * accepted, the same apply sequence runs again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ThaiTripCountdown
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sizes are in device-independent units. Large mode is exactly double in each dimension,
        /// which matches the 2.0 factor passed to ApplyPhotoScale, so fonts and margins grow with
        /// the window.
        /// </summary>
        private const double StandardWidthPx = 306;
        private const double StandardHeightPx = 193;
        /// <summary>
        /// Mini mode collapses the photo layer, so only the text layout has to fit in this size.
        /// </summary>
        private const double MiniWidthPx = 175;
        private const double MiniHeightPx = 124;
        private const double LargeWidthPx = StandardWidthPx * 2;
        private const double LargeHeightPx = StandardHeightPx * 2;

        /// <summary>
        /// The one settings instance for the window; the apply methods read it, and several of them
        /// write normalized values back into it.
        /// </summary>
        private readonly SettingsModel _settings;
        /// <summary>
        /// Its interval is set by ConfigureImageTimer, and it is stopped whenever mini mode is
        /// applied.
        /// </summary>
        private readonly DispatcherTimer _imageTimer;
        /// <summary>
        /// A one-minute tick means the day count and today's date change within a minute of
        /// midnight.
        /// </summary>
        private readonly DispatcherTimer _dateTimer;
        /// <summary>
        /// Pack URIs for images built into the assembly as resources. The list is only read, and
        /// its count sets how many load attempts ShowNextImage makes.
        /// </summary>
        private readonly List<string> _allImages =
        [
            "pack://application:,,,/Assets/Thailand/_AdobeStock_1322996738.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_1469890353.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_418240128.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_486004516.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_503602803.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_535987931.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_538303592.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_570645775.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_571556264.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_572148759.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_572844900.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_590740495.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_622583986.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_640737728.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_683293496.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_684379556.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_687823713.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_704026535.jpg",
            "pack://application:,,,/Assets/Thailand/_AdobeStock_961267186.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_108462737.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_122885464.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_1264644682.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_1309107150.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_1938046344.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_1969622686.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_210653268.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_2122405531.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_215038562.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_224470516.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_226205108.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_236544029.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_259760982.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_274798820.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_277109222.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_291177973.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_293620858.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_295871270.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_296914413.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_299217820.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_324878701.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_326667581.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_333246958.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_362212875.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_368424072.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_377911595.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_466751649.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_469063225.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_47283075.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_480529721.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_504517074.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_54260778.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_560945543.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_572526315.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_614676191.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_63689290.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_652859560.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_781512784.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_787040048.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_812378751.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_87004915.jpg",
            "pack://application:,,,/Assets/Thailand/AdobeStock_884912122.jpg",
            "pack://application:,,,/Assets/Thailand/pattaya-city.jpg",
            "pack://application:,,,/Assets/Thailand/sanctuary.jpg",
            "pack://application:,,,/Assets/Thailand/walking-street.jpg"
        ];
        private readonly Random _random = new();
        /// <summary>
        /// Images waiting to be shown; one is taken per change, and the queue is refilled only when
        /// empty, so each image appears once per cycle before any repeats.
        /// </summary>
        private readonly Queue<string> _imageQueue = new();
        /// <summary>
        /// Compared against the head of a fresh shuffle so that a new cycle does not open with the
        /// picture that ended the last one.
        /// </summary>
        private string? _lastImage;
        /// <summary>
        /// True when BackgroundImageA is the visible layer; the next picture always loads into the
        /// other one.
        /// </summary>
        private bool _showingImageA = true;
        /// <summary>
        /// Day of the last successful photo change. MinValue means none yet.
        /// </summary>
        private DateTime _lastDailyImageDate = DateTime.MinValue;

        public MainWindow()
        {
            InitializeComponent();

            _settings = SettingsStore.Load();
            Topmost = _settings.AlwaysOnTop;

            _imageTimer = new DispatcherTimer();
            _imageTimer.Tick += (_, _) => OnImageTimerTick();

            _dateTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _dateTimer.Tick += (_, _) => UpdateCountdown();

            // Order matters here. ApplyMode sets Width and Height before the position is restored
            // and checked. UpdateCountdown fills the text before the font sizes are fitted to its
            // length. ImageSeconds is normalized before ResumePhotoMode tests for daily mode.
            ApplyMode(restorePosition: true);
            ApplyTextMode();
            UpdateCountdown();
            ConfigureImageTimer();
            ResumePhotoMode(initialLaunch: true);
            _dateTimer.Start();

            // Saving right away persists the values that the apply steps normalized into
            // _settings.
            StartupManager.SetEnabled(_settings.StartWithWindows);
            SettingsStore.Save(_settings);

            // Position is stored under whichever mode is active at the moment the window moves or
            // closes.
            LocationChanged += (_, _) => SavePositionForMode(_settings.DisplayMode);
            Closing += (_, _) => SavePositionForMode(_settings.DisplayMode);
        }

        private bool IsMini => _settings.DisplayMode == "mini";
        private bool IsLarge => _settings.DisplayMode == "large";
        /// <summary>
        /// Daily mode has no separate flag. It is signalled by an interval of exactly one day,
        /// 86400 seconds.
        /// </summary>
        private bool IsDailyMode => _settings.ImageSeconds == 86400;

        private void ApplyMode(bool restorePosition)
        {
            // Normalized first so that IsMini, IsLarge and the position lookup see a recognized
            // value.
            _settings.DisplayMode = SettingsStore.NormalizeDisplayMode(_settings.DisplayMode);

            if (IsMini)
            {
                Width = MiniWidthPx;
                Height = MiniHeightPx;
                PhotoRoot.Visibility = Visibility.Collapsed;
                MiniRoot.Visibility = Visibility.Visible;
                // ResumePhotoMode also returns early in mini mode, so rotation stays stopped until
                // a non-mini mode is applied.
                _imageTimer.Stop();
            }
            else
            {
                Width = IsLarge ? LargeWidthPx : StandardWidthPx;
                Height = IsLarge ? LargeHeightPx : StandardHeightPx;
                PhotoRoot.Visibility = Visibility.Visible;
                MiniRoot.Visibility = Visibility.Collapsed;
                ApplyPhotoScale(IsLarge ? 2.0 : 1.0);
            }

            // Changing the image makes no sense when no photo is visible.
            ChangeImageMenuItem.IsEnabled = !IsMini;

            if (restorePosition)
            {
                RestorePositionForMode(_settings.DisplayMode);
            }

            // Runs even after a saved position is restored, so a spot saved on a monitor that is
            // no longer attached is pulled back into view.
            EnsureOnScreen();
        }

        /// <summary>
        /// Every size is multiplied by one factor; in large mode, for example, the day count font
        /// goes from 49 to 98.
        /// </summary>
        private void ApplyPhotoScale(double scale)
        {
            PhotoContentGrid.Margin = new Thickness(12 * scale, 6 * scale, 12 * scale, 8 * scale);
            DaysText.FontSize = 49 * scale;
            TodayText.FontSize = 10.5 * scale;
            TodayText.Margin = new Thickness(0, 3 * scale, 0, 0);
            ApplyLineFontSizes(scale);
        }

        /// <summary>
        /// Photo lines follow the mode's scale, while mini lines use fixed bases because mini has
        /// one size. The result depends on the current text, so this must run after the text is
        /// set.
        /// </summary>
        private void ApplyLineFontSizes(double photoScale = 1.0)
        {
            Line1Text.FontSize = FitFontSize(Line1Text.Text, 17 * photoScale);
            Line2Text.FontSize = FitFontSize(Line2Text.Text, 15 * photoScale);
            MiniLine1Text.FontSize = FitFontSize(MiniLine1Text.Text, 12);
            MiniLine2Text.FontSize = FitFontSize(MiniLine2Text.Text, 10.5);
        }

        /// <summary>
        /// Lines up to 24 characters keep the base size; each extra character takes off 4.5%, down
        /// to a floor of 65%. For example, 30 characters at base 17 gives 1 - 6 * 0.045 = 0.73, or
        /// about 12.4. From 32 characters on, 0.64 is clamped to 0.65. Null counts as empty.
        /// </summary>
        private static double FitFontSize(string? text, double baseSize)
        {
            var length = (text ?? string.Empty).Length;
            if (length <= 24)
            {
                return baseSize;
            }

            return baseSize * Math.Max(0.65, 1.0 - ((length - 24) * 0.045));
        }

        private void ApplyTextMode()
        {
            // Only two values are stored back: anything that does not normalize to "black" becomes
            // "white".
            var isBlack = SettingsStore.NormalizeTextMode(_settings.TextMode) == "black";
            _settings.TextMode = isBlack ? "black" : "white";
            var brush = isBlack ? Brushes.Black : Brushes.White;

            // Both the photo and mini text blocks are set, so the colour survives a mode switch.
            foreach (TextBlock textBlock in new[] { DaysText, Line1Text, Line2Text, TodayText, MiniDaysText, MiniLine1Text, MiniLine2Text, MiniTodayText })
            {
                textBlock.Foreground = brush;
                textBlock.Effect = null;
                // Display formatting, grayscale antialiasing and fixed hinting are applied to
                // every block, keeping small text crisp over photos.
                TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
                TextOptions.SetTextRenderingMode(textBlock, TextRenderingMode.Grayscale);
                TextOptions.SetTextHintingMode(textBlock, TextHintingMode.Fixed);
            }
        }

        private void ConfigureImageTimer()
        {
            _settings.ImageSeconds = SettingsStore.NormalizeImageSeconds(_settings.ImageSeconds);
            // Stopping here means the caller has to start the timer again; ResumePhotoMode does
            // so.
            _imageTimer.Stop();

            if (IsDailyMode)
            {
                // In daily mode the timer polls each minute and OnImageTimerTick checks the date,
                // so the photo changes within a minute of midnight rather than a full day after
                // launch.
                _imageTimer.Interval = TimeSpan.FromMinutes(1);
            }
            else
            {
                _imageTimer.Interval = TimeSpan.FromSeconds(_settings.ImageSeconds);
            }
        }

        private void OnImageTimerTick()
        {
            // Guards ticks that arrive while mini mode is active.
            if (IsMini)
            {
                return;
            }

            if (IsDailyMode)
            {
                // Only the first tick of a new calendar day changes the photo; later ticks that
                // day see matching dates.
                if (_lastDailyImageDate.Date != DateTime.Today)
                {
                    ShowNextImage();
                    _lastDailyImageDate = DateTime.Today;
                }

                return;
            }

            ShowNextImage();
        }

        private void ResumePhotoMode(bool initialLaunch = false)
        {
            if (IsMini)
            {
                _imageTimer.Stop();
                return;
            }

            // Both layers empty means no picture has ever loaded, so the first one appears at once
            // without a fade.
            if (BackgroundImageA.Source == null && BackgroundImageB.Source == null)
            {
                ShowNextImage(initial: true);
            }
            else if (IsDailyMode && _lastDailyImageDate.Date != DateTime.Today)
            {
                // After a mode or settings change, a day missed in daily mode is caught up
                // immediately instead of waiting for the next tick.
                ShowNextImage();
            }

            // The date is still MinValue here only if no image could load. Setting today stops
            // daily ticks from retrying the whole list every minute for the rest of the day.
            if (_lastDailyImageDate == DateTime.MinValue)
            {
                _lastDailyImageDate = DateTime.Today;
            }

            ConfigureImageTimer();
            _imageTimer.Start();
        }

        private void UpdateCountdown()
        {
            // Whole days between the two dates, clamped at zero. A trip tomorrow gives 1 and "DAY
            // UNTIL"; a trip today or in the past gives 0 and "DAYS UNTIL".
            var days = Math.Max(0, (_settings.TripDate.Date - DateTime.Today).Days);
            string lineOne;
            string? lineTwo;

            if (_settings.IsCustom)
            {
                // Custom lines are trimmed and upper-cased; an empty second line collapses its
                // TextBlock further down.
                lineOne = (_settings.CustomLine1 ?? string.Empty).Trim().ToUpperInvariant();
                lineTwo = (_settings.CustomLine2 ?? string.Empty).Trim().ToUpperInvariant();
            }
            else
            {
                // A null destination falls back to the default name.
                var destination = (_settings.Destination ?? "Bangkok").Trim().ToUpperInvariant();
                lineOne = (days == 1 ? "DAY" : "DAYS") + " UNTIL " + destination;
                lineTwo = "THAILAND";
            }

            // Day and month names come from the current culture.
            var todayText = DateTime.Now.ToString("dddd, MMMM d, yyyy");
            TodayText.Text = todayText;
            MiniTodayText.Text = todayText;

            // No-text mode hides the countdown in both layouts and leaves only the optional date.
            // It returns before the font refit, which needs no change while the lines are hidden.
            if (_settings.IsNoText)
            {
                PhotoCountdownPanel.Visibility = Visibility.Collapsed;
                TodayText.Visibility = _settings.ShowTodayDate ? Visibility.Visible : Visibility.Collapsed;
                MiniDaysText.Visibility = Visibility.Collapsed;
                MiniLine1Text.Visibility = Visibility.Collapsed;
                MiniLine2Text.Visibility = Visibility.Collapsed;
                MiniTodayText.Visibility = _settings.ShowTodayDate ? Visibility.Visible : Visibility.Collapsed;
                return;
            }

            PhotoCountdownPanel.Visibility = Visibility.Visible;
            DaysText.Text = days.ToString();
            Line1Text.Text = lineOne;
            Line2Text.Text = lineTwo ?? string.Empty;
            Line2Text.Visibility = string.IsNullOrWhiteSpace(lineTwo) ? Visibility.Collapsed : Visibility.Visible;
            TodayText.Visibility = _settings.ShowTodayDate ? Visibility.Visible : Visibility.Collapsed;

            MiniDaysText.Visibility = Visibility.Visible;
            MiniLine1Text.Visibility = Visibility.Visible;
            MiniDaysText.Text = days.ToString();
            MiniLine1Text.Text = lineOne;
            MiniLine2Text.Text = lineTwo ?? string.Empty;
            MiniLine2Text.Visibility = string.IsNullOrWhiteSpace(lineTwo) ? Visibility.Collapsed : Visibility.Visible;
            // Whenever the countdown is shown, the mini layout hides today's date whatever
            // ShowTodayDate says.
            MiniTodayText.Visibility = Visibility.Collapsed;
            // Refits the fonts now that the line lengths have changed.
            ApplyLineFontSizes(IsLarge ? 2.0 : 1.0);
        }

        private void ShowNextImage(bool initial = false)
        {
            if (IsMini || _allImages.Count == 0)
            {
                return;
            }

            // Attempts are capped at the list size, so a run of unloadable images ends the loop
            // instead of spinning.
            for (var attempt = 0; attempt < _allImages.Count; attempt++)
            {
                var next = GetNextRandomImage();
                try
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(next, UriKind.Absolute);
                    // With OnLoad, the bitmap is read during EndInit, so a broken resource throws
                    // inside this try. Freeze then makes the bitmap immutable.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();

                    // The first picture is set with opacity directly and no animation.
                    if (initial && BackgroundImageA.Source == null && BackgroundImageB.Source == null)
                    {
                        BackgroundImageA.Source = bitmap;
                        BackgroundImageA.Opacity = 1;
                        BackgroundImageB.Opacity = 0;
                        _showingImageA = true;
                    }
                    else
                    {
                        // The new picture fades in on the hidden layer while the current one fades
                        // out over 1.6 seconds; both animations hold their end values.
                        var duration = TimeSpan.FromSeconds(1.6);
                        var fadeIn = new DoubleAnimation(1, duration);
                        var fadeOut = new DoubleAnimation(0, duration);

                        if (_showingImageA)
                        {
                            BackgroundImageB.Source = bitmap;
                            BackgroundImageB.BeginAnimation(OpacityProperty, fadeIn);
                            BackgroundImageA.BeginAnimation(OpacityProperty, fadeOut);
                        }
                        else
                        {
                            BackgroundImageA.Source = bitmap;
                            BackgroundImageA.BeginAnimation(OpacityProperty, fadeIn);
                            BackgroundImageB.BeginAnimation(OpacityProperty, fadeOut);
                        }

                        // Swaps which layer counts as visible for the next change.
                        _showingImageA = !_showingImageA;
                    }

                    // Only a successful load records the image and the day, and the break ends the
                    // retries.
                    _lastImage = next;
                    _lastDailyImageDate = DateTime.Today;
                    break;
                }
                catch
                {
                    // Try another image if this one fails to decode.
                }
            }
        }

        private string GetNextRandomImage()
        {
            // Refilling when empty means Dequeue never runs on an empty queue, given that
            // ShowNextImage already returned when the list was empty.
            if (_imageQueue.Count == 0)
            {
                RefillImageQueue();
            }

            return _imageQueue.Dequeue();
        }

        private void RefillImageQueue()
        {
            // Fisher–Yates shuffle over a copy, which leaves _allImages in its fixed order.
            var images = new List<string>(_allImages);
            for (var i = images.Count - 1; i > 0; i--)
            {
                // j lies in 0..i inclusive, which gives every ordering the same chance.
                var j = _random.Next(i + 1);
                (images[i], images[j]) = (images[j], images[i]);
            }

            // Swapping the first two entries prevents a back-to-back repeat across the cycle
            // boundary; this needs at least two images.
            if (images.Count > 1 && _lastImage != null && images[0] == _lastImage)
            {
                (images[0], images[1]) = (images[1], images[0]);
            }

            foreach (var image in images)
            {
                _imageQueue.Enqueue(image);
            }
        }

        private void RestorePositionForMode(string mode)
        {
            var (left, top) = GetSavedPosition(mode);

            // A saved spot is used only when both coordinates exist.
            if (left.HasValue && top.HasValue)
            {
                Left = left.Value;
                Top = top.Value;
                WindowStartupLocation = WindowStartupLocation.Manual;
                return;
            }

            // Standard mode defaults to 30 units in from the bottom-right of the primary work
            // area. On a 1920 by 1040 work area that gives Left 1584 and Top 817. Other modes are
            // centred.
            if (mode == "standard")
            {
                var workArea = SystemParameters.WorkArea;
                Left = workArea.Right - Width - 30;
                Top = workArea.Bottom - Height - 30;
                WindowStartupLocation = WindowStartupLocation.Manual;
            }
            else
            {
                Left = SystemParameters.WorkArea.Left + ((SystemParameters.WorkArea.Width - Width) / 2);
                Top = SystemParameters.WorkArea.Top + ((SystemParameters.WorkArea.Height - Height) / 2);
                WindowStartupLocation = WindowStartupLocation.Manual;
            }
        }

        private (double? Left, double? Top) GetSavedPosition(string mode)
        {
            // Any unrecognized mode reads the standard slots.
            return mode switch
            {
                "mini" => (_settings.MiniLeft, _settings.MiniTop),
                "large" => (_settings.LargeLeft, _settings.LargeTop),
                _ => (_settings.StandardLeft, _settings.StandardTop)
            };
        }

        private void SavePositionForMode(string mode)
        {
            // Skipped while the window is minimized or maximized, so that state is not stored as
            // its normal spot.
            if (WindowState != WindowState.Normal)
            {
                return;
            }

            if (mode == "mini")
            {
                _settings.MiniLeft = Left;
                _settings.MiniTop = Top;
            }
            else if (mode == "large")
            {
                _settings.LargeLeft = Left;
                _settings.LargeTop = Top;
            }
            else
            {
                _settings.StandardLeft = Left;
                _settings.StandardTop = Top;
            }

            // Each call writes the settings at once.
            SettingsStore.Save(_settings);
        }

        private void EnsureOnScreen()
        {
            var virtualLeft = SystemParameters.VirtualScreenLeft;
            var virtualTop = SystemParameters.VirtualScreenTop;
            var virtualRight = virtualLeft + SystemParameters.VirtualScreenWidth;
            var virtualBottom = virtualTop + SystemParameters.VirtualScreenHeight;

            // The window counts as visible if it overlaps the bounding box of all monitors by more
            // than 20 units both horizontally and vertically. Otherwise it moves to the standard
            // bottom-right spot on the primary work area.
            var isVisible = Left < virtualRight - 20 && Left + Width > virtualLeft + 20 &&
                            Top < virtualBottom - 20 && Top + Height > virtualTop + 20;

            if (!isVisible)
            {
                var workArea = SystemParameters.WorkArea;
                Left = workArea.Right - Width - 30;
                Top = workArea.Bottom - Height - 30;
            }
        }

        private void Body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens settings and returns, so it never starts a drag; a single press
            // drags the window.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
                OpenSettings();
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void VisitWebsite()
        {
            try
            {
                // Shell execute hands the address to the default browser.
                Process.Start(new ProcessStartInfo("https://www.countdown-site.example") { UseShellExecute = true });
            }
            catch
            {
                // Ignore browser launch errors here.
            }
        }

        private void SettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            OpenSettings();
        }

        private void VisitWebsiteMenu_Click(object sender, RoutedEventArgs e)
        {
            VisitWebsite();
        }

        private void AboutMenu_Click(object sender, RoutedEventArgs e)
        {
            // Owned and modal, so it stays above this window and blocks it until closed.
            var aboutWindow = new AboutWindow
            {
                Owner = this
            };

            aboutWindow.ShowDialog();
        }

        private void ChangeImageNowMenu_Click(object sender, RoutedEventArgs e)
        {
            // The menu item is already disabled in mini mode; this check guards the call as well.
            if (!IsMini)
            {
                ShowNextImage();
            }
        }

        private void ExitMenu_Click(object sender, RoutedEventArgs e)
        {
            ExitApplication();
        }

        private void ExitApplication()
        {
            // Position is saved before the timers stop and the application shuts down.
            SavePositionForMode(_settings.DisplayMode);
            _imageTimer.Stop();
            _dateTimer.Stop();
            Application.Current.Shutdown();
        }

        private void OpenSettings()
        {
            // Captured before the dialog opens, because the dialog can change DisplayMode on the
            // shared model.
            var previousMode = _settings.DisplayMode;
            var settingsWindow = new SettingsWindow(_settings)
            {
                Owner = this
            };

            // Cancelling leaves the window and settings as they were.
            if (settingsWindow.ShowDialog() != true)
            {
                return;
            }

            // When a reset was requested, the current position is not written back over the old
            // mode's slot.
            if (!settingsWindow.ResetPositionsRequested)
            {
                SavePositionForMode(previousMode);
            }
            Topmost = _settings.AlwaysOnTop;
            // The same apply sequence as the constructor, run again so every changed setting takes
            // effect.
            ApplyMode(restorePosition: true);
            ApplyTextMode();
            UpdateCountdown();
            ConfigureImageTimer();
            ResumePhotoMode(initialLaunch: false);
            SettingsStore.Save(_settings);
            StartupManager.SetEnabled(_settings.StartWithWindows);
        }
    }

    /// <summary>
    /// Settings bag shared by the windows and SettingsStore; the initializers supply the defaults
    /// for a fresh model. Position pairs are nullable, and null means never saved, which leads to
    /// the default placement.
    /// </summary>
    public sealed class SettingsModel
    {
        /// <summary>
        /// Defaults to 90 days after the day the model is created.
        /// </summary>
        public DateTime TripDate { get; set; } = DateTime.Today.AddDays(90);
        public bool IsCustom { get; set; }
        public bool IsNoText { get; set; }
        public bool AlwaysOnTop { get; set; }
        public double? MiniLeft { get; set; }
        public double? MiniTop { get; set; }
        public double? StandardLeft { get; set; }
        public double? StandardTop { get; set; }
        public double? LargeLeft { get; set; }
        public double? LargeTop { get; set; }
        public string Destination { get; set; } = "Bangkok";
        public string CustomLine1 { get; set; } = string.Empty;
        public string CustomLine2 { get; set; } = string.Empty;
        public string DisplayMode { get; set; } = "standard";
        public string TextMode { get; set; } = "white";
        public bool StartWithWindows { get; set; } = true;
        /// <summary>
        /// 3600 seconds changes the photo hourly; the value 86400 switches to daily mode.
        /// </summary>
        public int ImageSeconds { get; set; } = 3600;
        public bool ShowTodayDate { get; set; } = true;
        public bool MiniMode { get; set; }
        public double? Left { get; set; }
        public double? Top { get; set; }
    }
}
