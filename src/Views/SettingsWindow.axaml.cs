/*
 * Edits a shared AppSettings instance in place and reports each accepted change through the
 * supplied callback. The same step also refreshes the embedded analog-clock preview and the status
 * line. The constructor first builds the theme, face-name, accent-swatch and face-grid buttons
 * from the settings catalogs and wires every control event. It then copies the current values into
 * the controls and only after that clears _loading, so programmatic control updates are not
 * committed as user edits. A one-second dispatcher timer keeps the preview's time current until
 * the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using SolteBex.Controls;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Views
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Keyed by theme id; UpdateThemeChecks walks it so only the button whose id equals Theme
        /// stays checked.
        /// </summary>
        private readonly Dictionary<string, ToggleButton> _themeButtons = new();
        /// <summary>
        /// Face-name buttons keyed by face id, re-synced by UpdateFaceChecks with exact string
        /// equality.
        /// </summary>
        private readonly Dictionary<string, ToggleButton> _faceButtons = new();
        /// <summary>
        /// Face-grid cells keyed by face id and filled by AddFaceCell; UpdateFaceChecks compares
        /// these ids case-insensitively.
        /// </summary>
        private readonly Dictionary<string, ToggleButton> _faceCells = new();
        private readonly List<Button> _accentSwatches = new();
        private readonly AppSettings _settings;
        /// <summary>
        /// Receives the same _settings instance on every call, so the receiver sees all fields as
        /// currently edited.
        /// </summary>
        private readonly Action<AppSettings> _onChanged;
        private DispatcherTimer? _previewTimer;
        /// <summary>
        /// Starts true so control assignments made during construction do not reach the change
        /// handlers; LoadFromSettings and ToggleStartup raise it again temporarily.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Pixel size requested when decoding image thumbnails; it also equals the 72-unit cell
        /// width used in AddFaceCell.
        /// </summary>
        private const int ThumbSize = 72;

        public SettingsWindow(AppSettings settings, Action<AppSettings> onChanged)
        {
            _settings = settings;
            _onChanged = onChanged;

            // Must run before any named control below is touched, since the fields for those
            // controls are assigned here.
            InitializeComponent();
            Icon = LogoService.Icon();

            // The window is resizable and the content is scaled to fit its size.
            SizeChanged += (_, _) => ApplyUiScale();
            // Applies the scale when the window first shows, not only on later resizes.
            Opened += (_, _) => ApplyUiScale();

            BuildThemeButtons();
            BuildFaceButtons();
            BuildAccentSwatches();
            BuildFaceGrid();

            // Each checkbox writes straight into _settings and commits; while _loading is set, the
            // assignment came from code and is ignored.
            SecondsBox.IsCheckedChanged += (_, _) =>
            {
                if (_loading) return;
                _settings.ShowSeconds = SecondsBox.IsChecked == true;
                Commit();
            };
            Hour24Box.IsCheckedChanged += (_, _) =>
            {
                if (_loading) return;
                _settings.Use24Hour = Hour24Box.IsChecked == true;
                Commit();
            };
            HijriBox.IsCheckedChanged += (_, _) =>
            {
                if (_loading) return;
                _settings.ShowHijri = HijriBox.IsChecked == true;
                Commit();
            };
            // Startup is not stored in _settings; it goes through StartupRegistration, and the
            // checkbox is corrected if that fails.
            StartupBox.IsCheckedChanged += (_, _) => { if (_loading) return; ToggleStartup(); };

            // PropertyChanged fires for every property of the slider, so only Value changes pass;
            // the XAML snaps it to 0.05 steps between 0.75 and 1.3.
            ScaleSlider.PropertyChanged += (_, e) =>
            {
                if (e.Property != RangeBase.ValueProperty || _loading) return;
                _settings.ClockScale = ScaleSlider.Value;
                // Shown as a whole percent, e.g. a slider value of 1.15 gives 115%.
                ScaleLabel.Text = $"حجم الساعة: {(int)Math.Round(_settings.ClockScale * 100)}%";
                Commit();
            };

            AccentApplyBtn.Click += (_, _) => ApplyAccent(AccentBox.Text);
            PickColorBtn.Click += async (_, _) => await PickAccentColorAsync();
            ImportFaceBtn.Click += async (_, _) => await ImportFaceAsync();
            OpenFacesFolderBtn.Click += (_, _) => OpenFacesFolder();

            RestoreBtn.Click += async (_, _) => await RestoreDefaultsAsync();

            ResetLayoutBtn.Click += (_, _) => { _settings.ResetClockLayout(); Commit(); };

            // Only a left-button press on the header starts a window drag.
            HeaderBar.PointerPressed += (_, e) =>
            {
                if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
            };
            CloseBtn.Click += (_, _) => Close();

            LoadFromSettings();
            // LoadFromSettings restores the flag to its previous value, which is still true here,
            // so it has to be cleared explicitly afterwards.
            _loading = false;
            ApplyToPreview();

            // Only the preview's time is refreshed each tick; face, accent and seconds change only
            // through ApplyToPreview.
            _previewTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _previewTimer.Tick += (_, _) => RefreshPreview();
            _previewTimer.Start();
            Closed += (_, _) => _previewTimer?.Stop();
        }

        /// <summary>
        /// Shows the registration message either way; on failure, the checkbox is reset to the real
        /// registration state under _loading, so the reset does not call SetEnabled again.
        /// </summary>
        private void ToggleStartup()
        {
            bool ok = StartupRegistration.SetEnabled(StartupBox.IsChecked == true, out string message);
            StartupHint.Text = message;
            if (!ok)
            {
                _loading = true;
                StartupBox.IsChecked = StartupRegistration.IsEnabled();
                _loading = false;
            }
        }

        /// <summary>
        /// Saves and restores the previous _loading value, so it keeps the flag raised during
        /// construction and returns it to false when called later from RestoreDefaultsAsync.
        /// </summary>
        private void LoadFromSettings()
        {
            var wasLoading = _loading;
            _loading = true;
            SecondsBox.IsChecked = _settings.ShowSeconds;
            Hour24Box.IsChecked = _settings.Use24Hour;
            HijriBox.IsChecked = _settings.ShowHijri;
            StartupBox.IsChecked = StartupRegistration.IsEnabled();
            // Where registration is unsupported, the checkbox is disabled and the hint is
            // replaced.
            StartupBox.IsEnabled = StartupRegistration.Supported;
            if (!StartupRegistration.Supported) StartupHint.Text = "التشغيل مع ويندوز يعمل على ويندوز فقط.";
            AccentBox.Text = _settings.Accent;
            AccentHint.Text = "";
            ScaleSlider.Value = _settings.ClockScale;
            ScaleLabel.Text = $"حجم الساعة: {(int)Math.Round(_settings.ClockScale * 100)}%";
            UpdateThemeChecks();
            UpdateFaceChecks();
            ApplyToPreview();
            _loading = wasLoading;
        }

        /// <summary>
        /// Clicking a ToggleButton flips its own check, so clicking the active theme would uncheck
        /// it; UpdateThemeChecks re-asserts the correct state after every click.
        /// </summary>
        private void BuildThemeButtons()
        {
            foreach (var (id, name) in AppSettings.Themes)
            {
                var button = new ToggleButton
                {
                    Content = name,
                    Classes = { "option" },
                    Margin = new Thickness(0, 0, 8, 8),
                };
                button.IsChecked = _settings.Theme == id;
                button.Click += (_, _) => { _settings.Theme = id; UpdateThemeChecks(); Commit(); };
                _themeButtons[id] = button;
                ThemePanel.Children.Add(button);
            }
        }

        private void UpdateThemeChecks()
        {
            foreach (var (id, button) in _themeButtons) button.IsChecked = id == _settings.Theme;
        }

        /// <summary>
        /// Same pattern as the theme buttons, but a face click also re-marks the face grid through
        /// UpdateFaceChecks.
        /// </summary>
        private void BuildFaceButtons()
        {
            foreach (var (id, name) in AppSettings.ClockFaces)
            {
                var button = new ToggleButton
                {
                    Content = name,
                    Classes = { "option" },
                    Margin = new Thickness(0, 0, 8, 8),
                };
                button.IsChecked = _settings.ClockFace == id;
                button.Click += (_, _) => { _settings.ClockFace = id; UpdateFaceChecks(); ApplyToPreview(); Commit(); };
                _faceButtons[id] = button;
                FacePanel.Children.Add(button);
            }
        }

        /// <summary>
        /// Selected grid cells get an accent-coloured border, and all others a fixed dark one, so
        /// changing the accent only recolours the selection after this runs again.
        /// </summary>
        private void UpdateFaceChecks()
        {
            foreach (var (id, button) in _faceButtons) button.IsChecked = id == _settings.ClockFace;
            // Mark the selected cell in the face grid too.
            foreach (var (id, button) in _faceCells)
            {
                bool selected = string.Equals(id, _settings.ClockFace, StringComparison.OrdinalIgnoreCase);
                button.IsChecked = selected;
                button.BorderBrush = selected
                    ? new SolidColorBrush(ThemeService.SafeColor(_settings.Accent, "#17BFA3"), 1)
                    : new SolidColorBrush(Color.Parse("#25334A"), 1);
            }
        }

        /// <summary>
        /// Rebuilds the whole grid in a fixed order: the drawn faces, then the shipped pictures,
        /// then the user's own. If two sources share an id, the later cell replaces the earlier one
        /// in _faceCells while both stay in the grid.
        /// </summary>
        private void BuildFaceGrid()
        {
            FaceGrid.Children.Clear();

            var shipped = FaceLibrary.Shipped;
            var mine = FaceLibrary.Custom();
            FacesHint.Text = $"الأوجه المرفقة: {shipped.Count} وجهًا داخل مجلد Faces، " +
                             $"وأي صورة تضيفها تصبح وجهًا جديدًا. صورك المضافة: {mine.Count} صورة.";

            // Built-in drawn faces first.
            foreach (var (id, name) in AppSettings.ClockFaces)
                AddFaceCell(id, name, DrawnThumb(id, ThemeService.SafeColor(_settings.Accent, "#17BFA3")));

            foreach (var face in shipped)
                AddFaceCell(face.Id, face.Name, LoadThumb(face.Id));

            foreach (var face in mine)
                AddFaceCell(face.Id, face.Name, LoadThumb(face.Id));
        }

        /// <summary>
        /// Decodes the picture at ThumbSize and shows it at 62×62 inside a 72-unit cell, leaving 64
        /// units after the 2-unit border and 2-unit padding on each side.
        /// </summary>
        private static Control LoadThumb(string id)
        {
            var bitmap = FaceLibrary.LoadBitmap(id, ThumbSize);
            return new Image { Source = bitmap, Width = 62, Height = 62, Stretch = Stretch.Uniform };
        }

        /// <summary>The built-in faces are drawn in code, so their thumbnail is drawn the same way.</summary>
        private static Control DrawnThumb(string id, Color accent)
        {
            // The clock is not in the visual tree, so it is measured and arranged by hand before
            // rendering at 160 px and 96 DPI. The picture is a snapshot of the time when the grid
            // was built. Any failure is logged and the face id is shown as text instead.
            try
            {
                var clock = new AnalogClock
                {
                    Width = 160, Height = 160, ClockFaceId = id,
                    ShowSeconds = false, Time = DateTime.Now, AccentColor = accent,
                };
                clock.Measure(new Size(160, 160));
                clock.Arrange(new Rect(0, 0, 160, 160));
                var bitmap = new RenderTargetBitmap(new PixelSize(160, 160), new Vector(96, 96));
                bitmap.Render(clock);
                return new Image { Source = bitmap, Width = 62, Height = 62, Stretch = Stretch.Uniform };
            }
            catch (Exception ex)
            {
                AppRuntime.Log("drawn thumb: " + ex.Message);
                return new TextBlock { Text = id, Classes = { "muted" }, FontSize = 9 };
            }
        }

        /// <summary>
        /// The cell keeps its face id in Tag and shows the face name as a tooltip; its checked
        /// state and border are computed here the same way UpdateFaceChecks does, but with exact
        /// equality.
        /// </summary>
        private void AddFaceCell(string id, string name, Control preview)
        {
            var cell = new ToggleButton
            {
                Width = 72,
                Height = 72,
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(2),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(2),
                Background = new SolidColorBrush(Color.Parse("#101A26"), 1),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Content = preview,
                Tag = id,
                IsChecked = _settings.ClockFace == id,
            };
            cell.Classes.Add("faceCell");
            cell.BorderBrush = _settings.ClockFace == id
                ? new SolidColorBrush(ThemeService.SafeColor(_settings.Accent, "#17BFA3"), 1)
                : new SolidColorBrush(Color.Parse("#25334A"), 1);
            ToolTip.SetTip(cell, name);
            // Mirrors the face-name buttons: select, re-sync both button sets, refresh the preview
            // and commit.
            cell.Click += (_, _) =>
            {
                _settings.ClockFace = id;
                UpdateFaceChecks();
                ApplyToPreview();
                Commit();
            };
            _faceCells[id] = cell;
            FaceGrid.Children.Add(cell);
        }

        /// <summary>
        /// Presets go through ApplyAccent, so they are normalised and validated like typed input.
        /// </summary>
        private void BuildAccentSwatches()
        {
            foreach (var hex in AppSettings.AccentPresets)
            {
                var swatch = new Button
                {
                    Classes = { "swatch" },
                    Background = new SolidColorBrush(ThemeService.SafeColor(hex, "#17BFA3"), 1),
                    Margin = new Thickness(0, 0, 8, 8),
                    Tag = hex,
                };
                swatch.Click += (_, _) => ApplyAccent(hex);
                _accentSwatches.Add(swatch);
                AccentPanel.Children.Add(swatch);
            }
        }

        /// <summary>
        /// Null or blank input is ignored silently; other invalid input only sets the hint and
        /// leaves _settings unchanged. Example: " 17bfa3" is trimmed, prefixed to "#17bfa3", passes
        /// the seven-character hex check and is stored as "#17BFA3".
        /// </summary>
        private void ApplyAccent(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            var value = text.Trim();
            if (!value.StartsWith("#")) value = "#" + value;
            // With a leading alpha pair, e.g. "#FF17BFA3", characters from index 3 are kept,
            // giving "#17BFA3".
            if (value.Length == 9) value = "#" + value[3..]; // drop alpha hex
            if (value.Length != 7 || !value.Skip(1).All(Uri.IsHexDigit))
            {
                AccentHint.Text = "استخدم صيغة #RRGGBB";
                return;
            }
            _settings.Accent = value.ToUpperInvariant();
            AccentBox.Text = _settings.Accent;
            AccentHint.Text = "تم تطبيق اللون";
            ApplyToPreview();
            Commit();
        }

        /// <summary>
        /// A null dialog result leaves the accent untouched; a chosen colour is formatted as hex
        /// and validated by ApplyAccent like any typed value.
        /// </summary>
        private async Task PickAccentColorAsync()
        {
            var startColor = ThemeService.SafeColor(_settings.Accent, "#17BFA3");
            var picker = new ColorPickerWindow(startColor) { Icon = Icon };
            var chosen = await picker.ShowDialog<Color?>(this);
            if (chosen is { } color) ApplyAccent(ColorPickerWindow.Hex(color));
        }

        /// <summary>
        /// Scrolls the settings list to its end.
        /// </summary>
        public void ScrollToBottom()
        {
            try
            {
                // The offset is the content height minus the visible height, floored at zero, e.g.
                // an extent of 1400 and a viewport of 600 give 800.
                SettingsScroll.Offset = new Vector(0, Math.Max(0, SettingsScroll.Extent.Height - SettingsScroll.Viewport.Height));
            }
            catch (Exception ex)
            {
                AppRuntime.Log("scroll settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only after confirmation. Seven fields are copied one by one from a fresh default
        /// instance, so other settings, such as the clock layout and startup registration, are not
        /// reset. LoadFromSettings then syncs the controls under _loading, followed by a single
        /// commit.
        /// </summary>
        private async Task RestoreDefaultsAsync()
        {
            if (!await ConfirmAsync("استعادة الإعدادات الافتراضية",
                    "هل تريد إعادة كل الإعدادات إلى حالتها الافتراضية؟ سيتم الرجوع عن التغييرات التي أجريتها.",
                    "نعم، استعادة"))
                return;

            var defaults = AppSettings.CreateDefault();
            _settings.Theme = defaults.Theme;
            _settings.Accent = defaults.Accent;
            _settings.ClockFace = defaults.ClockFace;
            _settings.ShowSeconds = defaults.ShowSeconds;
            _settings.Use24Hour = defaults.Use24Hour;
            _settings.ShowHijri = defaults.ShowHijri;
            _settings.ClockScale = defaults.ClockScale;
            LoadFromSettings();
            Commit();
            StatusText.Text = "تمت استعادة الإعدادات الافتراضية";
        }

        /// <summary>A small confirmation dialog.</summary>
        private async Task<bool> ConfirmAsync(string title, string message, string confirmText)
        {
            var dialog = new Window
            {
                Title = title,
                Width = 440,
                SizeToContent = SizeToContent.Height,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FlowDirection = FlowDirection.RightToLeft,
                Background = new SolidColorBrush(Color.Parse("#0B1220"), 1),
            };
            var confirmButton = new Button { Content = confirmText, Classes = { "primary" } };
            var cancelButton = new Button { Content = "إلغاء", Classes = { "ghost" } };
            // The confirm button closes with true and the cancel button with false, and that
            // result becomes the awaited value.
            confirmButton.Click += (_, _) => dialog.Close(true);
            cancelButton.Click += (_, _) => dialog.Close(false);
            dialog.Content = new StackPanel
            {
                Margin = new Thickness(18),
                Spacing = 14,
                Children =
                {
                    new TextBlock { Text = title, FontSize = 17, FontWeight = FontWeight.Bold,
                        Foreground = new SolidColorBrush(Color.Parse("#EAF2FB"), 1) },
                    new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap,
                        Foreground = new SolidColorBrush(Color.Parse("#C6D4E4"), 1) },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal, Spacing = 10,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Children = { cancelButton, confirmButton },
                    },
                },
            };
            return await dialog.ShowDialog<bool>(this);
        }

        /// <summary>
        /// Returns without any message when there is no storage provider, nothing was picked, or
        /// the pick has no local path.
        /// </summary>
        private async Task ImportFaceAsync()
        {
            var provider = GetTopLevel(this)?.StorageProvider;
            if (provider is null) return;
            var picked = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "اختر صورة لتصبح وجه ساعة",
                AllowMultiple = false,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType("صور") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg", "*.bmp", "*.webp" }, MimeTypes = new[] { "image/png", "image/jpeg", "image/bmp", "image/webp" } },
                },
            });
            if (picked.Count == 0) return;
            var path = picked[0].TryGetLocalPath();
            if (string.IsNullOrWhiteSpace(path)) return;

            var result = FaceLibrary.Import(path);
            if (result.File is null)
            {
                // Falls back to a generic message when the import reports no problem text.
                StatusText.Text = result.Problem ?? "تعذّر استيراد الصورة.";
                return;
            }

            // Selects the imported file before rebuilding the grid, so the new cell is created
            // already checked.
            _settings.ClockFace = FaceEntry.IdFor(result.File);
            BuildFaceGrid();
            ApplyToPreview();
            Commit();
            // The Copied flag decides whether the message says the picture was copied into the
            // Faces folder or only selected.
            StatusText.Text = result.Copied
                ? "تم نسخ الصورة إلى مجلد Faces واختيارها كوجه الساعة."
                : "تم اختيار الصورة.";
        }

        private void OpenFacesFolder()
        {
            var folder = FaceLibrary.Folder;
            try
            {
                // On Windows the path is quoted for Explorer so that spaces do not split it;
                // elsewhere the folder path itself is shell-executed.
                if (OperatingSystem.IsWindows())
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any launch failure is shown in the status line together with the folder path.
                StatusText.Text = "تعذّر فتح المجلد: " + ex.Message + " — " + folder;
            }
        }

        /// <summary>
        /// Reports the change first, then refreshes the preview, then marks the status as saved.
        /// </summary>
        private void Commit()
        {
            _onChanged(_settings);
            ApplyToPreview();
            StatusText.Text = "تم الحفظ";
        }

        /// <summary>
        /// The theme only decides whether the preview is drawn as a light face; the accent colour
        /// goes through SafeColor.
        /// </summary>
        private void ApplyToPreview()
        {
            Preview.LoadFace(_settings.ClockFace);
            Preview.ShowSeconds = _settings.ShowSeconds;
            Preview.AccentColor = ThemeService.SafeColor(_settings.Accent, "#17BFA3");
            Preview.IsLightFace = ThemeService.IsLight(_settings.Theme);
            RefreshPreview();
        }

        private void RefreshPreview() => Preview.Time = DateTime.Now;

        private void ApplyUiScale()
        {
            // Prefers the set Width and falls back to the laid-out bounds; without a positive
            // width nothing changes.
            double width = Width > 0 ? Width : Bounds.Width;
            if (width <= 0) return;
            // The 980 divisor equals the window's initial width, so the default size gives 1.0.
            // The 700 minimum gives 0.71, clamped to 0.85, and 1200 gives about 1.22.
            double scale = Math.Clamp(width / 980.0, 0.85, 1.25);
            if (UiScale.LayoutTransform is not ScaleTransform transform) return;
            // Changes under 0.01 are skipped, so small resizes do not trigger another layout pass.
            if (Math.Abs(transform.ScaleX - scale) < 0.01) return;
            transform.ScaleX = scale;
            transform.ScaleY = scale;
        }
    }
}
