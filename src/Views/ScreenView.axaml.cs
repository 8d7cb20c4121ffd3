/*
 * Drives a screen settings page: it reads the display state through ScreenService, shows it, and
 * applies rotation or resolution changes the user picks. A rotation change goes SelectRotation,
 * then ApplySelectedRotation, which starts _guard. A 500 ms timer then calls OnTimer, which counts
 * down and calls Revert when the guard reports the time is up, unless Confirm or the revert button
 * ends it first. After each change RefreshState re-reads the real state into _state and _modes,
 * which the other methods then act on. While _guard.IsPending is true, the rotation choice and its
 * apply button are locked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using SolteBex.Services;

namespace SolteBex.Views;

public partial class ScreenView : UserControl
{
    /// <summary>مدة انتظار تأكيد تغيير الاتجاه قبل الرجوع التلقائي إلى الاتجاه السابق.</summary>
    private static readonly TimeSpan ConfirmWindow = TimeSpan.FromSeconds(15);

    /// <summary>نافذة تأكيد تغيير الاتجاه.</summary>
    private readonly RotationGuard _guard = new(ConfirmWindow);

    /// <summary>
    /// Runs for the whole life of the view; OnTimer does nothing unless a confirmation is pending.
    /// </summary>
    private readonly DispatcherTimer _timer;

    /// <summary>أزرار اختيار الاتجاه، مفهرسة بالاتجاه.</summary>
    private readonly Dictionary<ScreenRotation, Button> _rotateButtons = [];

    /// <summary>حالة الشاشة التي عُرضت آخر مرة، وهي التي تُطبَّق عليها التغييرات.</summary>
    private ScreenState? _state;

    /// <summary>خيار الاتجاه الذي اختاره المستخدم ولم يُطبَّق بعد.</summary>
    private ScreenRotation _selected;

    /// <summary>الدقات التي يدعمها جهاز المستخدم فعلًا، بنفس ترتيب القائمة.</summary>
    private List<DisplayMode> _modes = [];

    public ScreenView()
    {
        InitializeComponent();

        // Each foreach iteration has its own rotation variable, so every button's lambda selects
        // its own rotation.
        foreach (var rotation in ScreenRotations.All)
        {
            var button = new Button
            {
                Classes = { "ghost" },
                Content = ScreenRotations.Label(rotation),
                Margin = new Avalonia.Thickness(0, 0, 8, 8),
                MinWidth = 130,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            };
            button.Click += (_, _) => SelectRotation(rotation);
            // Kept so UpdateRotationSelection can restyle and relabel every button later.
            _rotateButtons[rotation] = button;
            RotatePanel.Children.Add(button);
        }

        RefreshBtn.Click += (_, _) => RefreshState();
        ApplyRotationBtn.Click += (_, _) => ApplySelectedRotation();
        ConfirmBtn.Click += (_, _) => Confirm();
        RevertBtn.Click += (_, _) => Revert(manual: true);
        ApplyModeBtn.Click += (_, _) => ApplyMode();
        OpenDisplaySettingsBtn.Click += (_, _) => OpenWindowsDisplaySettings();

        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _timer.Tick += (_, _) => OnTimer();
        _timer.Start();

        RefreshState();
    }

    /// <summary>يقرأ حالة الشاشة من ويندوز ويحدّث ما تعرضه الصفحة من اتجاه ودقة والدقات المدعومة.</summary>
    public void RefreshState()
    {
        // A null state means the read failed; error may carry the reason shown below.
        var state = ScreenService.Read(out var error);
        _state = state;

        if (state is null)
        {
            _modes = [];
            ShowNoModes(ScreenService.Supported ? "لا توجد دقات متاحة" : "غير متاح على هذا النظام");
            CurrentStateText.Text = error ?? "تعذّر قراءة إعدادات الشاشة.";
            ResultText.Text = "";
            ScreenHint.Text = ScreenService.Supported
                ? "سيظهر هنا ما يحدث عند كل تغيير."
                : ScreenService.UnsupportedMessage;
            SetEnabled(false);
            // Still run with _state null so no button keeps the "(current)" suffix.
            UpdateRotationSelection();
            return;
        }

        // The mode controls enabled here still use the previous _modes; the branch below sets them
        // again from the new list.
        SetEnabled(true);
        // The frequency part is left out when it is 0 or less: 1920×1080 at 60 gives "... — 60 Hz
        // ...", and at 0 it gives only the size and rotation.
        CurrentStateText.Text = $"الدقة الحالية: {state.Width} × {state.Height}"
            + (state.Frequency > 0 ? $" — {state.Frequency} هرتز" : "")
            + $" — الاتجاه: {ScreenRotations.Label(state.Rotation)}";

        // The combo shows the same list in the same order, so ModesCombo.SelectedIndex indexes
        // straight into _modes in ApplyMode.
        _modes = [.. state.Modes];
        if (_modes.Count == 0)
        {
            ShowNoModes("لا توجد دقات متاحة");
        }
        else
        {
            ModesCombo.ItemsSource = _modes.Select(m => m.FullLabel).ToList();
            // تُحدَّد الدقة الحالية في القائمة.
            var current = _modes.FindIndex(m => m.Width == state.Width && m.Height == state.Height);
            ModesCombo.SelectedIndex = current >= 0 ? current : 0;
            ModesCombo.IsEnabled = true;
            ApplyModeBtn.IsEnabled = true;
        }

        // لا نعيد الاختيار إلى الحالي أثناء نافذة التأكيد.
        if (!_guard.IsPending)
        {
            _selected = state.Rotation;
        }
        UpdateRotationSelection();
        ScreenHint.Text = _modes.Count == 0
            ? "لم تُرجع الشاشة أي دقة مدعومة."
            : $"عدد الدقات المدعومة من الشاشة: {_modes.Count}.";
    }

    /// <summary>
    /// The display settings button stays usable even when the state cannot be read.
    /// </summary>
    private void SetEnabled(bool enabled)
    {
        ApplyModeBtn.IsEnabled = enabled && _modes.Count > 0;
        ModesCombo.IsEnabled = enabled && _modes.Count > 0;
        ApplyRotationBtn.IsEnabled = enabled && !_guard.IsPending;
        OpenDisplaySettingsBtn.IsEnabled = true;
    }

    /// <summary>يعرض رسالة مكان القائمة عندما لا تتوفر أي دقة، ويبقيها غير قابلة للاختيار.</summary>
    private void ShowNoModes(string message)
    {
        // A one-item list holding the message; with _modes empty, ApplyMode's index check rejects
        // index 0.
        ModesCombo.ItemsSource = new List<string> { message };
        ModesCombo.SelectedIndex = 0;
        ModesCombo.IsEnabled = false;
        ApplyModeBtn.IsEnabled = false;
    }

    private void SelectRotation(ScreenRotation rotation)
    {
        // لا يتغيّر الاختيار أثناء نافذة التأكيد.
        if (_guard.IsPending)
        {
            return;
        }
        _selected = rotation;
        UpdateRotationSelection();
    }

    /// <summary>يبرز خيار الاتجاه المختار ويبيّن الاتجاه الحالي للشاشة بالإضافة إليه.</summary>
    private void UpdateRotationSelection()
    {
        // The selected rotation gets "primary" instead of "ghost", and the current one gets a
        // suffix; both can be the same button.
        foreach (var (rotation, button) in _rotateButtons)
        {
            var chosen = rotation == _selected;
            var current = _state is not null && rotation == _state.Rotation;
            button.Classes.Set("primary", chosen);
            button.Classes.Set("ghost", !chosen);
            button.IsEnabled = !_guard.IsPending;
            button.Content = ScreenRotations.Label(rotation) + (current ? " (الحالي)" : "");
        }
        SelectedRotationText.Text = $"المحدد: {ScreenRotations.Label(_selected)}";
    }

    private void ApplySelectedRotation()
    {
        // Tries one fresh read before giving up.
        if (_state is null)
        {
            RefreshState();
            if (_state is null)
            {
                ResultText.Text = "تعذّر قراءة إعدادات الشاشة، فلا يمكن تغيير الاتجاه الآن.";
                return;
            }
        }

        var rotation = _selected;
        // Captured before the apply, because RefreshState below overwrites _state.
        var previous = _state.Rotation;
        var result = ScreenService.ApplyRotation(_state, rotation);
        ResultText.Text = result.Message;

        if (!result.Ok)
        {
            // فشل: لا نغيّر شيئًا ولا نشتغل نافذة التأكيد، ونعرض الحالة الحقيقية.
            ConfirmPanel.IsVisible = false;
            RefreshState();
            return;
        }

        // Applying the rotation already in use succeeds without starting a countdown.
        if (previous == rotation)
        {
            // الاتجاه لم يتغيّر، فلا تأكيد مطلوب.
            ConfirmPanel.IsVisible = false;
            RefreshState();
            return;
        }

        // The guard times the confirmation window from this moment; OnTimer checks against it.
        _guard.Begin(previous, rotation, DateTime.Now);
        ConfirmPanel.IsVisible = true;
        ConfirmTitle.Text = $"تم تغيير الاتجاه إلى {ScreenRotations.Label(rotation)}";
        ConfirmCountdown.Text = $"أكّد خلال {(int)ConfirmWindow.TotalSeconds} ثانية وإلا يرجع تلقائيًا.";
        RefreshState();
        // The guard is now pending, so ApplyRotationBtn stays disabled, and the mode controls
        // follow _modes.
        SetEnabled(true);
    }

    private void Confirm()
    {
        _guard.Confirm();
        ConfirmPanel.IsVisible = false;
        ResultText.Text = "تم تثبيت الاتجاه الجديد.";
        // نعيد قراءة الحالة لتأخذ الاتجاه الجديد بوصفه الحالي.
        RefreshState();
    }

    private void Revert(bool manual)
    {
        // The target is taken from the guard before the guard is cleared.
        var back = _guard.Previous;
        _guard.Clear();
        ConfirmPanel.IsVisible = false;

        // نطبّق الاتجاه السابق على الحالة الحالية، لا على الحالة المحفوظة قديمًا.
        var state = ScreenService.Read(out _) ?? _state;
        // Reached only when both the fresh read and the stored state are null; nothing is applied.
        if (state is null)
        {
            ResultText.Text = "تعذّر الرجوع إلى الاتجاه السابق.";
            return;
        }

        var result = ScreenService.ApplyRotation(state, back);
        // On success the text tells a manual revert from a timeout revert; on failure the service
        // message is shown as is.
        ResultText.Text = result.Ok
            ? (manual ? "تم الرجوع إلى " : "لم يتم التأكيد، فرجع البرنامج تلقائيًا إلى ")
              + $"{ScreenRotations.Label(back)}."
            : result.Message;
        RefreshState();
    }

    private void OnTimer()
    {
        if (!_guard.IsPending)
        {
            return;
        }

        // Rounded up, so 14.2 s left shows 15 and 0.3 s shows 1; at zero or below it switches to
        // the reverting text.
        var seconds = (int)Math.Ceiling(_guard.Remaining(DateTime.Now).TotalSeconds);
        ConfirmCountdown.Text = seconds > 0
            ? $"أكّد خلال {seconds} ثانية وإلا يرجع تلقائيًا."
            : "جارٍ الرجوع...";

        if (_guard.ShouldRevert(DateTime.Now))
        {
            Revert(manual: false);
        }
    }

    private void ApplyMode()
    {
        if (_state is null)
        {
            RefreshState();
            if (_state is null)
            {
                return;
            }
        }
        // Rejects -1 and any index past _modes, such as the single message item from ShowNoModes.
        if (ModesCombo.SelectedIndex < 0 || ModesCombo.SelectedIndex >= _modes.Count)
        {
            ResultText.Text = "اختر دقة من القائمة أولًا.";
            return;
        }

        var mode = _modes[ModesCombo.SelectedIndex];
        var result = ScreenService.ApplyMode(_state, mode);
        ResultText.Text = result.Message;
        // On failure, no re-read is done, and the combo keeps the user's choice.
        if (result.Ok)
        {
            // نعيد قراءة الحالة ليظهر أثر التغيير من ويندوز نفسه لا من ردّ البرنامج.
            RefreshState();
        }
    }

    private void OpenWindowsDisplaySettings()
    {
        if (ScreenService.OpenDisplaySettings(out var error))
        {
            ResultText.Text = "تم فتح صفحة العرض في إعدادات ويندوز.";
        }
        else
        {
            // Falls back to a fixed message when the service gives no error text.
            ResultText.Text = error ?? "تعذّر فتح إعدادات العرض.";
        }
    }
}
