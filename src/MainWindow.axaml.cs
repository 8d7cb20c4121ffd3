/*
 * Runs the main clock window. It wires the clock, alarm, shutdown, links, update and info tabs
 * together, drives them from one 200 ms dispatcher timer, and answers service events by opening
 * alarm and shutdown warning windows. The constructor loads both services from saved data, hosts a
 * view in each tab and subscribes to events; OnOpened then restores the window geometry and starts
 * the timers and the first update check. A close request hides the window to the notification area
 * unless _closingForReal was set by the tray exit item or a started install. CheckForUpdatesAsync
 * stores a newer version in _availableUpdate, and InstallUpdateAsync reads it from there. When
 * AppRuntime.CaptureDir is set, the window seeds demo data, saves screenshots of every tab and
 * dialog, then ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SolteBex.Controls;
using SolteBex.Models;
using SolteBex.Services;
using SolteBex.Views;
using ShutdownMode = SolteBex.Models.ShutdownMode;

namespace SolteBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both services are built from their loaded data in the constructor, and the window
        /// subscribes to their events there.
        /// </summary>
        private readonly AlarmService _alarms;
        private readonly ShutdownService _shutdown;
        private readonly ClockView _clockView;
        private readonly AlarmsView _alarmsView;
        private readonly ShutdownView _shutdownView;
        private readonly LinksView _linksView;
        private readonly ScreenView _screenView;
        private readonly AiView _aiView;
        private readonly AboutFenvanexView _aboutFenvanexView;
        private readonly AboutView _aboutView;
        private readonly UpdatesView _updatesView;
        /// <summary>
        /// Drives periodic background update checks every AppInfo.UpdateInterval. It is created in
        /// the constructor but only started in OnOpened.
        /// </summary>
        private readonly DispatcherTimer _updateTimer;
        /// <summary>
        /// Set only by CheckForUpdatesAsync when the manifest has a newer version, and cleared when
        /// the app is current. InstallUpdateAsync returns at once while it is null.
        /// </summary>
        private VersionInfo _availableUpdate;
        /// <summary>
        /// Replaced for each install attempt after the previous one is cancelled. OnClosed also
        /// cancels it so a running download stops.
        /// </summary>
        private CancellationTokenSource _updateCts;
        /// <summary>
        /// Guards against overlapping checks from the timer, the startup call and the two view
        /// buttons. A check that arrives while another is running is dropped, not queued.
        /// </summary>
        private bool _checkingUpdate;
        /// <summary>
        /// Open alarm windows. Each window removes itself on Closed, and OnSessionEnding closes
        /// whatever is left.
        /// </summary>
        private readonly List<AlarmWindow> _ringing = new();
        /// <summary>
        /// Keyed by schedule Id, so a schedule has at most one warning window here and later
        /// warnings update that window instead of opening another.
        /// </summary>
        private readonly Dictionary<string, ShutdownWarningWindow> _shutdownWarnings = new();
        private readonly AppSettings _settings;
        /// <summary>
        /// Null while no settings window is open. It is reset on Closed, so the next OpenSettings
        /// creates a fresh window.
        /// </summary>
        private SettingsWindow _settingsWindow;
        /// <summary>
        /// Created in OnOpened, not here, so no tick runs before the window is shown.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Stops a second capture run from starting while one is in progress.
        /// </summary>
        private bool _capturing;
        /// <summary>
        /// Stays null if SetupTray failed. MinimizeToTray and UpdateTrayTip check it before using
        /// the tray.
        /// </summary>
        private TrayIcon _tray;
        /// <summary>
        /// While false, OnClosing cancels any close and hides the window to the tray instead.
        /// </summary>
        private bool _closingForReal;
        /// <summary>
        /// The last tooltip text set on the tray. UpdateTrayTip compares against it so unchanged
        /// text is not reassigned five times a second.
        /// </summary>
        private string _trayTip = "";

        public MainWindow()
        {
            InitializeComponent();
            Icon = LogoService.Icon();
            Title = "ساعة مسار الاحترافية";
            AppTitleText.Text = "ساعة مسار الاحترافية";
            HeaderVersionText.Text = AppInfo.VersionLabel;
            // Built-in sound and face files are ensured before any view is constructed.
            SoundService.EnsureBuiltinFiles();
            FaceLibrary.EnsureShippedFiles();

            // This is the same object as App.Settings, so edits here and in the settings window
            // change the shared instance that App.SaveAndApply receives.
            _settings = App.Settings;
            _alarms = new AlarmService(AlarmService.Load());
            _shutdown = new ShutdownService(ShutdownService.Load());

            _clockView = new ClockView();
            _alarmsView = new AlarmsView(_alarms);
            _shutdownView = new ShutdownView(_shutdown);
            _linksView = new LinksView();
            _updatesView = new UpdatesView();
            // The updates tab and the about tab raise the same two requests. Both are routed to
            // the same methods, so the two views are updated from one shared state.
            _updatesView.CheckRequested += async (_, _) => await CheckForUpdatesAsync(userInitiated: true);
            _updatesView.InstallRequested += async (_, _) => await InstallUpdateAsync();
            _screenView = new ScreenView();
            _aiView = new AiView();
            _aboutFenvanexView = new AboutFenvanexView();
            _aboutView = new AboutView();
            _aboutView.CheckRequested += async (_, _) => await CheckForUpdatesAsync(userInitiated: true);
            _aboutView.InstallRequested += async (_, _) => await InstallUpdateAsync();

            TabClock.Content = _clockView;
            TabAlarms.Content = _alarmsView;
            TabShutdown.Content = _shutdownView;
            TabLinks.Content = _linksView;
            TabUpdates.Content = _updatesView;
            TabScreen.Content = _screenView;
            TabAi.Content = _aiView;
            TabFenvanex.Content = _aboutFenvanexView;
            TabAbout.Content = _aboutView;

            // The screen tab re-reads its state every time it becomes the selected tab.
            Tabs.SelectionChanged += (_, _) =>
            {
                if (Tabs.SelectedItem == TabScreen)
                {
                    _screenView.RefreshState();
                }
            };

            StatusRight.Text = AppInfo.VersionLabel + " — شركة مسار";

            _clockView.ApplySettings(_settings);
            // Layout changes made inside the clock view are written through the shared settings at
            // once.
            _clockView.LayoutChanged += (_, _) => App.SaveAndApply(_settings);
            ApplyLogo();
            _aboutFenvanexView.ApplyLogo();

            SettingsBtn.Click += (_, _) => OpenSettings();
            TrayBtn.Click += (_, _) => MinimizeToTray();
            // SetupTray must run after _alarms exists, because it calls UpdateTrayTip, which reads
            // the alarm list.
            SetupTray();

            UpdateInstallBtn.Click += async (_, _) => await InstallUpdateAsync();
            UpdateLaterBtn.Click += (_, _) => HideUpdateBanner();

            // Created here so the handler is attached once. Starting it is left to OnOpened.
            _updateTimer = new DispatcherTimer { Interval = AppInfo.UpdateInterval };
            _updateTimer.Tick += async (_, _) => await CheckForUpdatesAsync(userInitiated: false);
            UpdateService.CleanupTempFiles();

            _alarms.AlarmFired += OnAlarmFired;
            _shutdown.WarningDue += OnShutdownWarning;
            _shutdown.AboutToFire += OnShutdownAboutToFire;
            SubscribeSessionEnding();

            // F11 toggles full screen both ways. Escape is handled only in full screen, so in
            // other states it reaches the focused control as usual.
            KeyDown += (_, e) =>
            {
                if (e.Key == Key.F11)
                {
                    ToggleFullScreen();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape && WindowState == WindowState.FullScreen)
                {
                    WindowState = WindowState.Normal;
                    e.Handled = true;
                }
            };

            // Geometry, scaling and timers are deferred to Opened, where Screens.ScreenFromWindow
            // can resolve the window's screen.
            Opened += OnOpened;
            Closing += OnClosing;
            // Every resize recomputes the layout scale from the new width.
            SizeChanged += (_, _) => ApplyUiScale();
            Closed += OnClosed;
        }

        /// <summary>
        /// Creates one tray icon with an open item and an exit item and registers it on the
        /// application. If anything throws, _tray stays null and the tray button is hidden, so
        /// MinimizeToTray falls back to a plain minimize.
        /// </summary>
        private void SetupTray()
        {
            try
            {
                var tray = new TrayIcon { IsVisible = true };
                // Falls back to the embedded app.ico when LogoService returns no icon.
                tray.Icon = LogoService.Icon()
                            ?? new WindowIcon(AssetLoader.Open(new Uri("avares://AldaRix/Assets/app.ico")));
                tray.ToolTipText = "ساعة مسار الاحترافية — 01000000000";
                tray.Clicked += (_, _) => RestoreFromTray();
                var openItem = new NativeMenuItem("فتح البرنامج");
                openItem.Click += (_, _) => RestoreFromTray();
                var exitItem = new NativeMenuItem("خروج");
                exitItem.Click += (_, _) =>
                {
                    // The exit item is the tray's route to a real close, so it sets the flag that
                    // lets OnClosing allow it.
                    _closingForReal = true;
                    Close();
                };
                tray.Menu = new NativeMenu { Items = { openItem, exitItem } };
                var trayIcons = new TrayIcons();
                trayIcons.Add(tray);
                TrayIcon.SetIcons(Application.Current, trayIcons);
                _tray = tray;
                // Sets the first tooltip right away. _trayTip starts empty, so this text always
                // differs from it and is applied.
                UpdateTrayTip(DateTime.Now);
            }
            catch (Exception ex)
            {
                AppRuntime.Log("tray setup failed: " + ex.Message);
                TrayBtn.IsVisible = false;
            }
        }

        /// <summary>
        /// Turns every close that is not marked as real, such as the title-bar button, into hiding
        /// to the tray.
        /// </summary>
        private void OnClosing(object sender, WindowClosingEventArgs e)
        {
            // Geometry is saved here, while the platform window still reports its position.
            if (_closingForReal) { SaveWindowGeometry(); return; }
            e.Cancel = true;
            MinimizeToTray();
            ShowTrayNoticeOnce();
        }

        private void ShowTrayNoticeOnce()
        {
            // The flag is saved before the window opens, so a failure while showing it still
            // counts and the notice is not offered again.
            if (_settings.TrayNoticeShown) return;
            _settings.TrayNoticeShown = true;
            App.SaveAndApply(_settings);
            try { new TrayNoticeWindow().Show(); }
            catch (Exception ex) { AppRuntime.Log("tray notice failed: " + ex.Message); }
        }

        /// <summary>
        /// Hides the window and drops its taskbar entry, so the tray icon's click or its open item
        /// is the way back. Without a tray the window is only minimized and the status bar says so.
        /// </summary>
        private void MinimizeToTray()
        {
            if (_tray == null)
            {
                WindowState = WindowState.Minimized;
                StatusText.Text = "أيقونة الصندوق غير متاحة على هذا الجهاز، فتم تصغير النافذة.";
                AppRuntime.Log("tray missing: minimized instead");
                return;
            }
            ShowInTaskbar = false;
            // Taken before minimizing, for the geometry saved when the program exits from the tray.
            if (WindowState != WindowState.Minimized) _settings.WindowMaximized = WindowState == WindowState.Maximized;
            WindowState = WindowState.Minimized;
            Hide();
            AppRuntime.Log($"minimized to tray (visible={IsVisible}, state={WindowState})");
        }

        /// <summary>
        /// Undoes MinimizeToTray in reverse order. Taskbar entry first, then show, normal state and
        /// activation.
        /// </summary>
        private void RestoreFromTray()
        {
            ShowInTaskbar = true;
            Show();
            WindowState = WindowState.Normal;
            Activate();
            // Setting Topmost on and straight off raises the window above others once without
            // leaving it always on top.
            Topmost = true;
            Topmost = false;
            AppRuntime.Log("restored from tray");
        }

        private void UpdateTrayTip(DateTime now)
        {
            if (_tray == null) return;
            // Takes the enabled alarm with the earliest NextFireAt. Alarms without a fire time are
            // skipped.
            var next = _alarms.Alarms.Where(a => a.Enabled && a.NextFireAt != null)
                .OrderBy(a => a.NextFireAt).FirstOrDefault();
            string text;
            if (next == null) text = "ساعة مسار الاحترافية — لا توجد تنبيهات مفعّلة";
            else
            {
                var left = next.NextFireAt!.Value - now;
                // An overdue alarm shows a zero countdown instead of a negative one.
                if (left < TimeSpan.Zero) left = TimeSpan.Zero;
                // TotalHours keeps hours past 24 from wrapping. For example, 27 h 5 min 9 s left
                // gives 27:05:09, and 1 h 24 min 30 s gives 01:24:30.
                string countdown = $"{(int)left.TotalHours:00}:{left.Minutes:00}:{left.Seconds:00}";
                string note = string.IsNullOrWhiteSpace(next.Note) ? "" : " — " + next.Note.Trim();
                text = $"التنبيه القادم {next.TimeText}{note} (بعد {countdown})";
                // The tooltip is cut to its first 120 characters, so a long note cannot make it
                // grow without limit.
                if (text.Length > 120) text = text[..120];
            }
            if (text == _trayTip) return;
            _trayTip = text;
            _tray.ToolTipText = text;
            // Tooltip text is logged only in capture mode.
            if (AppRuntime.CaptureDir != null) AppRuntime.Log("tray tooltip: " + text);
        }

        /// <summary>
        /// Scales the whole layout from the window width against the 1120-unit design width used in
        /// the XAML. Examples: 1400 gives 1.25, 720 gives 0.64 raised to the 0.85 floor, and 1600
        /// gives 1.43 capped at 1.30.
        /// </summary>
        private void ApplyUiScale()
        {
            // Prefers the Width property and falls back to the laid-out bounds. The method does
            // nothing until one of them is positive.
            double width = Width > 0 ? Width : Bounds.Width;
            if (width <= 0) return;
            double scale = Math.Clamp(width / 1120.0, 0.85, 1.30);
            if (UiScale.LayoutTransform is not ScaleTransform transform) return;
            // Changes under 0.01 are ignored, so small drags do not set off a re-layout and a log
            // line each time.
            if (Math.Abs(transform.ScaleX - scale) < 0.01) return;
            transform.ScaleX = scale;
            transform.ScaleY = scale;
            AppRuntime.Log($"ui scale {scale:0.00} at width {width:0}");
        }

        private void OnOpened(object sender, EventArgs e)
        {
            // Opened is raised again at each restore from the tray; start-up runs only once.
            Opened -= OnOpened;
            // Geometry comes first so ApplyUiScale uses the restored width. The immediate Tick
            // replaces the 00:00:00 placeholder before the first timer interval passes.
            RestoreWindowGeometry();
            ApplyUiScale();
            Tick();
            // A 200 ms interval keeps the seconds display at most a fifth of a second behind the
            // real time. The same tick also drives alarms and shutdowns.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _timer.Tick += (_, _) => Tick();
            _timer.Start();
            _updateTimer.Start();
            // Starts the first background check without awaiting it, so opening the window is not
            // delayed by the network.
            _ = CheckForUpdatesAsync(userInitiated: false);

            var captureDir = AppRuntime.CaptureDir;
            if (captureDir != null)
            {
                _ = CaptureAllTabsAsync(captureDir);
            }
        }

        /// <summary>
        /// Runs only after a real close, because OnClosing cancels every other close (and saves
        /// geometry before a real one). It stops timers, the download, sound and the session hook.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            _timer?.Stop();
            _updateTimer?.Stop();
            _updateCts?.Cancel();
            SoundService.Stop();
            UnsubscribeSessionEnding();
        }

        private void OnSessionEnding(object? sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Session ending is only hooked on Windows. This check repeats that guard inside the
            // handler.
            if (!OperatingSystem.IsWindows()) return;
            try
            {
                AppRuntime.Log($"session ending: {e.Reason}");
                // The tick timer stops first, so no alarm or shutdown fires while state is being
                // saved and windows are closing.
                _timer?.Stop();
                _shutdown.Save();
                _alarms.Save();
                // Both loops walk copies, because each window's Closed handler removes it from the
                // collection that is being enumerated.
                foreach (var w in _shutdownWarnings.Values.ToList()) w.Close();
                _shutdownWarnings.Clear();
                foreach (var w in _ringing.ToList()) w.Close();
                _ringing.Clear();
                SoundService.Stop();
            }
            catch (Exception ex) { AppRuntime.Log("session ending failed: " + ex.Message); }
        }

        /// <summary>
        /// Microsoft.Win32.SystemEvents is used only on Windows. A failure to hook is logged and
        /// startup goes on.
        /// </summary>
        private void SubscribeSessionEnding()
        {
            if (!OperatingSystem.IsWindows()) return;
            try { Microsoft.Win32.SystemEvents.SessionEnding += OnSessionEnding; }
            catch (Exception ex) { AppRuntime.Log("session ending hook failed: " + ex.Message); }
        }

        private void UnsubscribeSessionEnding()
        {
            if (!OperatingSystem.IsWindows()) return;
            try { Microsoft.Win32.SystemEvents.SessionEnding -= OnSessionEnding; }
            catch { /* ignore */ }
        }

        /// <summary>
        /// Runs every 200 ms and after each settings change. It updates the header, advances both
        /// services with one shared timestamp, then refreshes the tray, the warnings and the status
        /// bar.
        /// </summary>
        private void Tick()
        {
            var now = DateTime.Now;
            _clockView.Update(now);
            // Converts to 12-hour form. Hour 0 becomes 12 and 13 becomes 1, so 00:05 shows as
            // 12:05 with the morning suffix and 13:07:09 shows as 1:07:09 with the evening suffix.
            int hour12 = now.Hour % 12;
            if (hour12 == 0) hour12 = 12;

            // In 24-hour mode the invariant culture keeps the digits and separators fixed whatever
            // the system culture is.
            HeaderClock.Text = !_settings.Use24Hour
                ? (_settings.ShowSeconds
                    ? $"{hour12}:{now.Minute:00}:{now.Second:00}{(now.Hour < 12 ? " ص" : " م")}"
                    : $"{hour12}:{now.Minute:00}{(now.Hour < 12 ? " ص" : " م")}")
                : now.ToString(_settings.ShowSeconds ? "HH:mm:ss" : "HH:mm",
                    System.Globalization.CultureInfo.InvariantCulture);
            HeaderDate.Text = $"{ArabicText.DayName(now.DayOfWeek)} {now.Day} {ArabicText.MonthName(now.Month)} {now.Year}";

            _alarms.Tick(now);
            _shutdown.Tick(now);
            UpdateTrayTip(now);
            // Runs after _shutdown.Tick, so a warning for a schedule that this tick left inactive
            // closes in the same tick.
            UpdateShutdownWarnings();
            UpdateStatusBar(now);
        }

        private void RestoreWindowGeometry()
        {
            try
            {
                var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
                if (screen != null)
                {
                    // Stay clear of the taskbar/dock, and cap the default size so the window never
                    // opens larger than ~85 % of the usable screen area.
                    PixelRect wa = screen.WorkingArea;
                    // The working area is in device pixels, so dividing by Scaling gives window
                    // units. Example: 1920 px wide at scaling 1.25 gives 1920 × 0.85 / 1.25 =
                    // 1305.6, which lies inside the 900–1600 range.
                    double maxW = Math.Clamp(wa.Width * 0.85 / screen.Scaling, 900, 1600);
                    double maxH = Math.Clamp(wa.Height * 0.85 / screen.Scaling, 600, 1000);
                    // A saved size is used only when positive, and is still capped by the
                    // screen-derived maximum. Without a saved size the window opens at the
                    // maximum.
                    Width = Math.Min(_settings.WindowWidth > 0 ? _settings.WindowWidth : maxW, maxW);
                    Height = Math.Min(_settings.WindowHeight > 0 ? _settings.WindowHeight : maxH, maxH);
                }
                if (_settings.WindowX is { } x && _settings.WindowY is { } y && screen != null)
                {
                    PixelRect wa = screen.WorkingArea;
                    // The saved position is clamped so a strip of the window stays on the working
                    // area. The left and top edges may sit up to 40 and 20 units outside it, and
                    // at least 200 units of width and 120 of height remain inside.
                    int clampedX = Math.Clamp(x, wa.X - 40, wa.Right - 200);
                    int clampedY = Math.Clamp(y, wa.Y - 20, wa.Bottom - 120);
                    Position = new PixelPoint(clampedX, clampedY);
                }
                // Maximize is applied last, so the size and position set above become the
                // normal-state bounds beneath it.
                if (_settings.WindowMaximized)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                AppRuntime.Log("restore window geometry failed: " + ex.Message);
            }
        }

        private void SaveWindowGeometry()
        {
            try
            {
                // The maximized flag is saved unless minimized, when it keeps the state taken as
                // the window went to the tray. Size and position are saved only in the normal
                // state, so minimized, maximized or full-screen bounds never overwrite the restore
                // geometry.
                if (WindowState != WindowState.Minimized) _settings.WindowMaximized = WindowState == WindowState.Maximized;
                if (WindowState == WindowState.Normal)
                {
                    _settings.WindowWidth = Bounds.Width;
                    _settings.WindowHeight = Bounds.Height;
                    _settings.WindowX = Position.X;
                    _settings.WindowY = Position.Y;
                }
                App.SaveAndApply(_settings);
            }
            catch (Exception ex)
            {
                AppRuntime.Log("save window geometry failed: " + ex.Message);
            }
        }

        private void ToggleFullScreen()
        {
            WindowState = WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen;
            AppRuntime.Log($"fullscreen: {WindowState}");
        }

        /// <summary>
        /// Fetches the manifest and updates the banner and both views. Progress and error text go
        /// to the updates tab only when the user asked. A background failure is shown only on the
        /// about view.
        /// </summary>
        public async Task CheckForUpdatesAsync(bool userInitiated)
        {
            if (_checkingUpdate) return;
            // With an empty manifest URL, or one that does not start with http, the check ends
            // silently.
            if (string.IsNullOrWhiteSpace(AppInfo.UpdateManifestUrl) ||
                !AppInfo.UpdateManifestUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _checkingUpdate = true;
            try
            {
                if (userInitiated) _updatesView.SetStatus("جارٍ التحقق من التحديثات...");
                var (info, error) = await UpdateService.CheckAsync(AppInfo.UpdateManifestUrl, CancellationToken.None);
                if (info == null)
                {
                    if (userInitiated) _updatesView.SetStatus(error ?? "تعذّر التحقق من التحديثات.");
                    _aboutView.SetUpdateState(error ?? "تعذّر التحقق من التحديثات.", false);
                    return;
                }
                // No newer version means a stale offer from an earlier check is cleared and the
                // banner hidden.
                if (!UpdateService.IsNewer(info, AppInfo.Version))
                {
                    _availableUpdate = null;
                    HideUpdateBanner();
                    _updatesView.SetInfo(null);
                    _aboutView.SetUpdateState("أنت على أحدث إصدار.", false);
                    if (userInitiated) _updatesView.SetStatus("أنت على أحدث إصدار (" + AppInfo.Version + ").");
                    return;
                }
                // Storing the version is what makes InstallUpdateAsync possible from the banner
                // and from both views.
                _availableUpdate = info;
                ShowUpdateBanner(info);
                _updatesView.SetInfo(info);
                _aboutView.SetUpdateState("إصدار أحدث متاح: " + info.Version, true);
            }
            finally
            {
                _checkingUpdate = false;
            }
        }

        /// <summary>
        /// Resets progress, status and buttons each time, so the banner starts clean even after a
        /// failed install attempt left it changed.
        /// </summary>
        private void ShowUpdateBanner(VersionInfo info)
        {
            UpdateTitle.Text = "تحديث جديد " + info.Version + " متاح";
            UpdateNotes.Text = string.IsNullOrWhiteSpace(info.Notes) ? "" : info.Notes;
            UpdateNotes.IsVisible = !string.IsNullOrWhiteSpace(info.Notes);
            UpdateStatus.Text = "";
            UpdateProgress.IsVisible = false;
            UpdateProgress.Value = 0;
            UpdateInstallBtn.IsEnabled = true;
            UpdateLaterBtn.IsEnabled = true;
            UpdateBanner.IsVisible = true;
        }

        /// <summary>
        /// Re-enables the buttons as well, so a later ShowUpdateBanner or install starts from a
        /// usable state.
        /// </summary>
        private void HideUpdateBanner()
        {
            UpdateBanner.IsVisible = false;
            UpdateProgress.IsVisible = false;
            UpdateStatus.Text = "";
            UpdateInstallBtn.IsEnabled = true;
            UpdateLaterBtn.IsEnabled = true;
        }

        /// <summary>
        /// Downloads the offered version with progress on the banner, then hands the file to
        /// SelfUpdater. On any failure the error is shown and the buttons are enabled again for
        /// another try.
        /// </summary>
        private async Task InstallUpdateAsync()
        {
            var info = _availableUpdate;
            if (info == null) return;
            if (!UpdateService.IsDownloadable(info))
            {
                UpdateStatus.Text = "رابط التحديث غير صالح في ملف التحديثات.";
                return;
            }
            // The banner buttons stay disabled while a download runs, so an install asked for from
            // the updates or about tab meanwhile leaves that download alone.
            if (!UpdateInstallBtn.IsEnabled) return;
            // Any earlier token source is cancelled before a new one replaces it.
            _updateCts?.Cancel();
            _updateCts = new CancellationTokenSource();
            // Both buttons stay disabled for the whole download, so a second click cannot start
            // another one.
            UpdateInstallBtn.IsEnabled = false;
            UpdateLaterBtn.IsEnabled = false;
            UpdateProgress.IsVisible = true;
            UpdateProgress.Value = 0;
            UpdateStatus.Text = "جارٍ التنزيل...";

            // Progress<double> is created on the UI thread, so its callback runs there and may
            // touch controls. Values run 0–1 to match the bar's Maximum; 0.374 shows as 37%.
            var progress = new Progress<double>(value =>
            {
                // A report that arrives after the download ended (the buttons are enabled again)
                // would hide the final message.
                if (UpdateInstallBtn.IsEnabled) return;
                UpdateProgress.Value = value;
                UpdateStatus.Text = $"جارٍ التنزيل... {value * 100:F0}%";
            });
            string path = UpdateService.DownloadPath(info.Version);
            var (ok, error) = await UpdateService.DownloadAsync(info, path, progress, _updateCts.Token);
            if (!ok)
            {
                UpdateStatus.Text = error;
                UpdateInstallBtn.IsEnabled = true;
                UpdateLaterBtn.IsEnabled = true;
                UpdateProgress.IsVisible = false;
                return;
            }

            UpdateStatus.Text = "تم التحقق من الملف. جارٍ التثبيت...";
            // ProcessPath can be null. An empty string is passed in that case.
            string exe = Environment.ProcessPath ?? "";
            if (SelfUpdater.StartInstall(path, exe, out string installError))
            {
                // Once the installer has started, the window closes for real instead of hiding to
                // the tray.
                _closingForReal = true;
                Close();
                return;
            }
            UpdateStatus.Text = installError;
            UpdateInstallBtn.IsEnabled = true;
            UpdateLaterBtn.IsEnabled = true;
            UpdateProgress.IsVisible = false;
        }

        private void UpdateStatusBar(DateTime now)
        {
            // Shows the next alarm's time and weekday, and the remaining time until the next
            // shutdown. Both are recomputed from the same now on every tick.
            string alarmText = _alarms.NextAlarm(now) is { NextFireAt: { } next }
                ? $"التنبيه القادم {TimeFormat.Clock(next.Hour, next.Minute)} ({ArabicText.DayName(next.DayOfWeek)})"
                : "لا توجد تنبيهات مفعّلة";
            string shutdownText = _shutdown.NextSchedule(now) is { NextFireAt: { } next2 }
                ? $"إغلاق الكمبيوتر بعد {ArabicText.Duration(next2 - now)}"
                : "لا توجد جدولة إغلاق";
            StatusText.Text = alarmText + "   |   " + shutdownText;
        }

        /// <summary>
        /// Keeps a single settings window. A visible one is only activated. Otherwise a new one is
        /// opened, owned by this window, with ApplySettings as its callback.
        /// </summary>
        private void OpenSettings()
        {
            if (_settingsWindow != null && _settingsWindow.IsVisible)
            {
                _settingsWindow.Activate();
                return;
            }
            _settingsWindow = new SettingsWindow(_settings, ApplySettings);
            _settingsWindow.Closed += (_, _) => _settingsWindow = null;
            _settingsWindow.Show(this);
        }

        /// <summary>
        /// Saves first, then reapplies the clock view, the logo and the header. The direct Tick
        /// makes a change such as the 24-hour toggle show at once.
        /// </summary>
        private void ApplySettings(AppSettings settings)
        {
            App.SaveAndApply(settings);
            _clockView.ApplySettings(settings);
            ApplyLogo();
            Tick();
        }

        /// <summary>
        /// Exactly one of the logo image and the text placeholder is visible, depending on whether
        /// LogoService returned an image.
        /// </summary>
        public void ApplyLogo()
        {
            var logo = LogoService.Header();
            HeaderLogo.Source = logo;
            HeaderLogo.IsVisible = logo != null;
            LogoPlaceholder.IsVisible = logo == null;
        }

        /// <summary>
        /// Every firing opens its own window, so several alarms can ring at once. Each one is
        /// tracked until it closes.
        /// </summary>
        private void OnAlarmFired(AlarmItem alarm)
        {
            var window = new AlarmWindow(alarm, _alarms);
            _ringing.Add(window);
            window.Closed += (_, _) => _ringing.Remove(window);
            window.Show();
        }

        private void OnShutdownWarning(ShutdownSchedule schedule, int minutesLeft)
        {
            // A visible warning for the same schedule is updated with the new minute count and
            // brought forward instead of being duplicated. A hidden one is replaced.
            if (_shutdownWarnings.TryGetValue(schedule.Id, out var existing) && existing.IsVisible)
            {
                existing.Update(minutesLeft);
                existing.Activate();
                return;
            }
            var window = new ShutdownWarningWindow(schedule, minutesLeft);
            // Cancelling from the warning cancels the schedule in the service and closes this
            // window.
            window.CancelRequested += cancelled =>
            {
                _shutdown.Cancel(cancelled);
                CloseShutdownWarning(cancelled.Id);
            };
            window.Closed += (_, _) => _shutdownWarnings.Remove(schedule.Id);
            _shutdownWarnings[schedule.Id] = window;
            window.Show();
        }

        /// <summary>
        /// The warning is closed just before the shutdown fires.
        /// </summary>
        private void OnShutdownAboutToFire(ShutdownSchedule schedule)
        {
            CloseShutdownWarning(schedule.Id);
        }

        /// <summary>
        /// Closes warnings whose schedule was removed or is no longer active, for example after it
        /// was cancelled from the shutdown tab. The keys are copied because closing removes
        /// entries.
        /// </summary>
        private void UpdateShutdownWarnings()
        {
            foreach (var id in _shutdownWarnings.Keys.ToList())
            {
                var schedule = _shutdown.Schedules.FirstOrDefault(s => s.Id == id);
                if (schedule == null || !schedule.IsActive)
                {
                    CloseShutdownWarning(id);
                }
            }
        }

        private void CloseShutdownWarning(string scheduleId)
        {
            if (!_shutdownWarnings.TryGetValue(scheduleId, out var window)) return;
            // The entry is removed before Close, so the dictionary is already correct even if
            // Close throws. The Closed handler's own Remove then finds nothing.
            _shutdownWarnings.Remove(scheduleId);
            try { window.Close(); }
            catch (Exception ex) { AppRuntime.Log("close warning: " + ex.Message); }
        }

        /// <summary>
        /// Demo capture mode. It seeds data, then walks tabs, window sizes, dialogs and themes,
        /// waiting a fixed delay after each change so layout and rendering settle before the shot
        /// is saved. Errors are logged and the process still exits.
        /// </summary>
        private async Task CaptureAllTabsAsync(string directory)
        {
            if (_capturing) return;
            _capturing = true;
            Directory.CreateDirectory(directory);
            try
            {
                SeedDemoData();
                await Task.Delay(700);
                // Each index must match the tab order in MainWindow.axaml, index 5 being the
                // screen tab. File names carry their own numbering, apart from the index.
                var tabs = new (int Index, string Name)[]
                {
                    (0, "1-clock"), (1, "2-alarms"), (2, "3-shutdown"), (3, "4-links"), (4, "5-updates"), (5, "12-screen"), (6, "16-ai"), (7, "28-about-fenvanex"), (8, "6-about")
                };
                foreach (var tab in tabs)
                {
                    Tabs.SelectedIndex = tab.Index;
                    await Task.Delay(650);
                    SaveShot(Path.Combine(directory, tab.Name + ".png"));
                    if (tab.Name == "6-about")
                    {
                        _aboutView.ScrollToBottom();
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "6b-about-bottom.png"));
                        _aboutView.ScrollToTop();
                    }
                    if (tab.Name == "2-alarms")
                    {
                        _alarmsView.SelectDated();
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "2b-alarms-dated.png"));
                        // Repeat every N minutes, shot in a larger window.
                        _alarmsView.SelectByRepeat(AlarmRepeat.Interval);
                        // The window is enlarged for this one shot and then returned to its
                        // earlier size.
                        double wSave = Width, hSave = Height;
                        Width = 1280; Height = 980;
                        await Task.Delay(700);
                        SaveShot(Path.Combine(directory, "2c-alarms-interval.png"));
                        Width = wSave; Height = hSave;
                        await Task.Delay(300);
                    }
                    if (tab.Name == "3-shutdown")
                    {
                        _shutdownView.SelectLast();
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "3b-shutdown-dated.png"));
                        _shutdownView.SelectByTrigger(ShutdownTrigger.Duration);
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "26-shutdown-duration.png"));
                        _shutdownView.SelectByTrigger(ShutdownTrigger.AtTime);
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "27-shutdown-attime.png"));
                    }
                    if (tab.Name == "16-ai")
                    {
                        _aiView.ScrollToBottom();
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "17-ai-bottom.png"));
                        _aiView.ScrollToFraction(0.45);
                        await Task.Delay(600);
                        SaveShot(Path.Combine(directory, "18-ai-middle.png"));
                        _aiView.ScrollToTop();
                        await Task.Delay(200);
                    }
                }

                // Update state (normal window size).
                ShowUpdateBanner(new VersionInfo
                {
                    Version = "1.0.0.13",
                    VersionCode = 10013,
                    Url = "https://example.com/AldaRix_V1.0.0.13.exe",
                    Size = 49_300_000,
                    Sha256 = "abc",
                    Notes = "تنبيهات متكررة كل مدة، تحديث ذاتي من داخل البرنامج، ونوافذ مرنة."
                });
                Tabs.SelectedIndex = 0;
                await Task.Delay(700);
                SaveShot(Path.Combine(directory, "23-update-banner.png"));
                HideUpdateBanner();

                // Large 16:9 state (1600x900).
                double w0 = Width, h0 = Height;
                Width = 1600; Height = 900;
                Tabs.SelectedIndex = 0;
                await Task.Delay(800);
                SaveShot(Path.Combine(directory, "24-clock-large.png"));

                Tabs.SelectedIndex = 1;
                await Task.Delay(600);
                SaveShot(Path.Combine(directory, "25-alarms-large.png"));
                Width = w0; Height = h0;
                await Task.Delay(400);

                // Small window state.
                double wide = Width, high = Height;
                Width = 900; Height = 620;
                await Task.Delay(700);
                Tabs.SelectedIndex = 2;
                await Task.Delay(600);
                SaveShot(Path.Combine(directory, "20-small-shutdown.png"));
                Tabs.SelectedIndex = 0;
                await Task.Delay(400);
                SaveShot(Path.Combine(directory, "21-small-clock.png"));
                Width = wide; Height = high;
                await Task.Delay(500);

                Width = 1000; Height = 700;
                await Task.Delay(400);
                // This settings window gets a no-op callback, so nothing it shows is applied.
                var settingsWindow = new SettingsWindow(_settings, _ => { });
                settingsWindow.Show(this);
                await Task.Delay(900);
                SaveShotOf(settingsWindow, Path.Combine(directory, "8-settings.png"));
                settingsWindow.ScrollToBottom();
                await Task.Delay(700);
                SaveShotOf(settingsWindow, Path.Combine(directory, "13-settings-faces.png"));

                var picker = new ColorPickerWindow(Color.Parse(_settings.Accent));
                picker.Show(this);
                await Task.Delay(800);
                SaveShotOf(picker, Path.Combine(directory, "14-color-picker.png"));
                picker.Close();
                settingsWindow.Close();
                await Task.Delay(200);

                Tabs.SelectedIndex = 1;
                await Task.Delay(500);
                SaveShot(Path.Combine(directory, "9-alarm-time.png"));

                var facesRow = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8 };
                foreach (var id in new[] { "classic", "minimal", "roman", "modern" })
                {
                    facesRow.Children.Add(new AnalogClock
                    {
                        Width = 215, Height = 215,
                        ClockFaceId = id,
                        AccentColor = ThemeService.SafeColor(_settings.Accent, "#17BFA3"),
                        Time = DateTime.Now
                    });
                }
                var facesWindow = new Window { Content = facesRow, Width = 900, Height = 245,
                    Background = new SolidColorBrush(Color.Parse(ThemeService.For(_settings.Theme).Bg)) };
                facesWindow.Show(this);
                await Task.Delay(700);
                SaveShotOf(facesWindow, Path.Combine(directory, "11-clock-faces.png"));
                facesWindow.Close();
                await Task.Delay(200);

                // ApplySettings saves these values, so the stored settings end with the night
                // theme and the second accent set below.
                _settings.Theme = "day";
                _settings.Accent = "#4C8DFF";
                ApplySettings(_settings);
                await Task.Delay(800);
                SaveShot(Path.Combine(directory, "10-theme-day.png"));

                _settings.Theme = "night";
                _settings.Accent = "#17BFA3";
                ApplySettings(_settings);
                await Task.Delay(500);

                Tabs.SelectedIndex = 2;
                await Task.Delay(500);
                var menuButton = _shutdownView.FirstRowMenuButton();
                var rowFlyout = menuButton?.Flyout;
                if (rowFlyout != null)
                {
                    rowFlyout.ShowAt(menuButton!);
                    await Task.Delay(4000);
                    rowFlyout.Hide();
                    await Task.Delay(200);
                }

                // This sample alarm is only displayed. It is never added to the alarm service.
                var sample = new AlarmItem { Hour = 6, Minute = 30, Note = "قم لصلاة الفجر", Repeat = AlarmRepeat.Daily };
                var popup = new AlarmWindow(sample, _alarms);
                popup.Show();
                await Task.Delay(700);
                SaveShotOf(popup, Path.Combine(directory, "7-alarm-popup.png"));
                popup.Close();

                // Uses the first real schedule when one exists, or else a new one that is never
                // added to the service.
                var schedule = _shutdown.Schedules.FirstOrDefault() ?? new ShutdownSchedule { Note = "إغلاق تلقائي" };
                var warnWindow = new ShutdownWarningWindow(schedule, 15);
                warnWindow.Show(this);
                await Task.Delay(700);
                SaveShotOf(warnWindow, Path.Combine(directory, "15-shutdown-warning.png"));
                warnWindow.Close();
                await Task.Delay(200);
                AppRuntime.Log("capture finished");
            }
            catch (Exception ex)
            {
                AppRuntime.Log("capture failed: " + ex);
            }
            await Task.Delay(300);
            // Environment.Exit ends the process whether or not Close went through.
            Close();
            Environment.Exit(0);
        }

        /// <summary>
        /// Adds demo alarms and shutdown schedules only when the matching list is empty, so
        /// existing data is left as it is.
        /// </summary>
        private void SeedDemoData()
        {
            if (_alarms.Alarms.Count == 0)
            {
                var anchor = DateTime.Now;
                // The alarms share one anchor time and cover daily, every-N-days, one-time, dated
                // and interval repeats.
                _alarms.Add(new AlarmItem { Hour = 6, Minute = 30, Repeat = AlarmRepeat.Daily, Note = "قم لصلاة الفجر", SoundId = "classic", SnoozeMinutes = 5 }, anchor);
                _alarms.Add(new AlarmItem { Hour = 14, Minute = 0, Repeat = AlarmRepeat.EveryNDays, EveryNDays = 3, Note = "متابعة صيانة أجهزة العملاء", SoundId = "bell" }, anchor);
                _alarms.Add(new AlarmItem { Hour = 22, Minute = 15, Repeat = AlarmRepeat.Once, Note = "إغلاق المحل وتجميع الفواتير", SoundId = "chime" }, anchor);
                _alarms.Add(new AlarmItem { Hour = 7, Minute = 30, Date = DateTime.Today.AddDays(6), Note = "موعد اجتماع الموردين", SoundId = "pulse" }, anchor);
                _alarms.Add(new AlarmItem { Hour = 9, Minute = 0, Repeat = AlarmRepeat.Interval, IntervalMinutes = 120, StartAt = DateTime.Today.AddHours(9), Note = "شرب الماء والوقوف قليلًا", SoundId = "classic" }, anchor);
            }
            if (_shutdown.Schedules.Count == 0)
            {
                // The three schedules cover the Duration, AtTime and OnDate triggers that the
                // shutdown-tab shots select. The daily one is added disabled.
                var demo = new ShutdownSchedule
                {
                    Mode = ShutdownMode.Normal,
                    Trigger = ShutdownTrigger.Duration,
                    DurationHours = 1,
                    DurationMinutes = 30,
                    Repeat = ShutdownRepeat.Once,
                    Note = "إغلاق تلقائي بعد انتهاء العمل"
                };
                _shutdown.Add(demo, DateTime.Now, out _);
                var daily = new ShutdownSchedule
                {
                    Mode = ShutdownMode.Force,
                    Trigger = ShutdownTrigger.AtTime,
                    Hour = 23,
                    Minute = 0,
                    Repeat = ShutdownRepeat.Daily,
                    Note = "إغلاق نهاية اليوم",
                    Enabled = false
                };
                _shutdown.Add(daily, DateTime.Now, out _);
                var dated = new ShutdownSchedule
                {
                    Mode = ShutdownMode.Normal,
                    Trigger = ShutdownTrigger.OnDate,
                    Date = DateTime.Today.AddDays(4),
                    Hour = 18,
                    Minute = 0,
                    Repeat = ShutdownRepeat.Once,
                    Note = "إغلاق يوم الجرد"
                };
                _shutdown.Add(dated, DateTime.Now, out _);
            }
        }

        /// <summary>
        /// Renders the whole window at 96 DPI, so one layout unit is one pixel. The size is rounded
        /// up, so 1119.4 becomes 1120. A zero-sized window saves nothing.
        /// </summary>
        private void SaveShot(string path)
        {
            int width = (int)Math.Ceiling(Bounds.Width);
            int height = (int)Math.Ceiling(Bounds.Height);
            if (width <= 0 || height <= 0) return;
            try
            {
                using var bitmap = new RenderTargetBitmap(new PixelSize(width, height), new Vector(96, 96));
                bitmap.Render(this);
                bitmap.Save(path);
                AppRuntime.Log("saved " + path);
            }
            catch (Exception ex)
            {
                // If rendering the window fails, the window's root control is rendered instead.
                AppRuntime.Log("RenderTargetBitmap(window) failed: " + ex.Message);
                // Fallback: render just the window content.
                if (Content is Control root)
                {
                    SaveShotOf(root, path);
                }
            }
        }

        private void SaveShotOf(Control control, string path)
        {
            try
            {
                int width = (int)Math.Ceiling(control.Bounds.Width);
                int height = (int)Math.Ceiling(control.Bounds.Height);
                // A control that has no laid-out size yet is rendered at 460 × 320, so a file is
                // still written.
                if (width <= 0 || height <= 0) { width = 460; height = 320; }
                using var bitmap = new RenderTargetBitmap(new PixelSize(width, height), new Vector(96, 96));
                bitmap.Render(control);
                bitmap.Save(path);
                AppRuntime.Log("saved " + path);
            }
            catch (Exception ex)
            {
                AppRuntime.Log("SaveShotOf failed: " + ex.Message);
            }
        }
    }
}
