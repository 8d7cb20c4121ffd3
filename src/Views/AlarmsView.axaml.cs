/*
 * Pairs a list bound directly to the service's alarm collection with an editor whose fields are
 * filled from the selected alarm and written back to it on save. The _editing field decides
 * whether saving updates the open alarm or adds a new one: selection sets it and StartNew clears
 * it. The dated checkbox and repeat combo decide which option panels show, and each visibility
 * change refreshes the date and interval hints. Excel export and import run through the platform
 * file pickers and AlarmXlsx, and imported alarms are added to the service one by one. When the
 * view is narrower than 980 pixels, the editor moves below the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using SolteBex.Controls;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Views;

/// <summary>
/// شاشة التنبيهات: قائمة التنبيهات على اليسار، ومحرّر التنبيه المختار على اليمين.
///
/// كل التنبيهات مخزّنة في AlarmService؛ هذه الشاشة مجرد واجهة لإضافتها وتعديلها
/// وحذفها.
/// </summary>
public partial class AlarmsView : UserControl
{
    /// <summary>مصدر الخدمة المشتركة لكل التنبيهات في البرنامج.</summary>
    private readonly AlarmService _service;

    /// <summary>التنبيه المعروض في المحرر الآن، أو null عند كتابة تنبيه جديد.</summary>
    private AlarmItem? _editing;

    /// <summary>مسار ملف الصوت المختار، أو فارغ إذا بقيت النغمة مدمجة.</summary>
    private string _pickedSoundFile = "";

    public AlarmsView(AlarmService service)
    {
        _service = service;
        InitializeComponent();

        // ── تعبئة القوائم ثم افتح تنبيهًا جديدًا ──
        RepeatCombo.ItemsSource = new[] { "مرة واحدة", "يوميًا", "كل عدد أيام محدد", "كل مدة" };
        IntervalUnit.ItemsSource = new[] { "دقيقة", "ساعة" };
        IntervalUnit.SelectedIndex = 0;
        SoundCombo.ItemsSource = SoundService.Builtins.Select(b => b.Name).ToList();
        // The combo index is cast to and from AlarmRepeat in LoadIntoEditor and SaveCurrent, so
        // the four entries must stay in the enum's order. The EveryNDays and Interval indexes are
        // also tested directly to show the every-N-days and interval panels.
        RepeatCombo.SelectedIndex = (int)AlarmRepeat.Daily;
        DatedBox.IsChecked = false;
        AlarmDatePicker.SelectedDate = DateTime.Today;
        // The change handlers are not attached yet, so the panels are synced by hand here.
        UpdateRepeatVisibility();
        SoundCombo.SelectedIndex = 0;

        // ربط القائمة بالمجموعة الحيّة في الخدمة.
        AlarmsList.ItemsSource = _service.Alarms;
        // The list shares the service collection itself, so adds and removes through the service
        // appear without copying.
        AlarmsList.SelectionChanged += OnSelectionChanged;

        RepeatCombo.SelectionChanged += (_, _) => UpdateRepeatVisibility();
        IntervalValue.ValueChanged += (_, _) => UpdateIntervalHint();
        IntervalUnit.SelectionChanged += (_, _) => UpdateIntervalHint();
        // Toggling the date option hides the whole repeat block, so it goes through the same
        // visibility update as the combo.
        DatedBox.IsCheckedChanged += (_, _) => UpdateRepeatVisibility();
        AlarmDatePicker.DateChanged += (_, _) => UpdateDateHint();

        SaveBtn.Click += (_, _) => SaveCurrent();
        NewBtn.Click += (_, _) => StartNew();
        DeleteBtn.Click += (_, _) => DeleteCurrent();
        // Only the editor field is reset here; a saved alarm keeps its file until Save writes the
        // editor back.
        ClearSoundBtn.Click += (_, _) => { _pickedSoundFile = ""; UpdateSoundLabel(); };
        PreviewSoundBtn.Click += (_, _) => PreviewSound();
        PickSoundBtn.Click += async (_, _) => await PickSoundAsync();
        ExportBtn.Click += async (_, _) => await ExportAsync();
        ImportBtn.Click += async (_, _) => await ImportAsync();

        // Runs after the handlers are attached and leaves the editor in the new-alarm state.
        StartNew();

        // تحرّك التصميم بتغيّر عرض مساحة العمل.
        SizeChanged += (_, _) => ApplyResponsiveLayout();
        // Before the first layout Bounds.Width is 0, which ApplyResponsiveLayout treats as wide,
        // so the two-column layout holds until SizeChanged reports a real width.
        ApplyResponsiveLayout();
    }

    /// <summary>يختار آخر عنصر في القائمة — يُستدعى بعد إضافة تنبيه من نافذة منبثقة.</summary>
    public void SelectLast()
    {
        // On an empty list there is nothing to select. Otherwise the new selection raises
        // SelectionChanged, which loads that alarm into the editor.
        if (AlarmsList.ItemCount == 0) return;
        AlarmsList.SelectedIndex = AlarmsList.ItemCount - 1;
    }

    /// <summary>
    /// يختار أول تنبيه من نوع "بتاريخ محدد" في القائمة — يُستخدم بعد إنشاء
    /// تنبيه ذي تاريخ من نافذة الإضافة، حتى يُعرض محرّر التاريخ نفسه مباشرة.
    /// </summary>
    public void SelectDated()
    {
        // Walks the items in enumeration order, counting positions, and selects the first dated
        // alarm. If none is dated, the selection is left as it was.
        if (AlarmsList.ItemsSource is not System.Collections.IEnumerable items) return;
        int index = 0;
        foreach (var obj in items)
        {
            if (obj is AlarmItem a && a.IsDated)
            {
                AlarmsList.SelectedIndex = index;
                return;
            }
            index++;
        }
    }

    /// <summary>يختار أول تنبيه من نوع تكرار معيّن في القائمة (مثل "مرة واحدة").</summary>
    public void SelectByRepeat(AlarmRepeat repeat)
    {
        // Same walk as SelectDated, but matches on the repeat type and stops at the first hit.
        if (AlarmsList.ItemsSource is not System.Collections.IEnumerable items) return;
        int index = 0;
        foreach (var obj in items)
        {
            if (obj is AlarmItem a && a.Repeat == repeat)
            {
                AlarmsList.SelectedIndex = index;
                return;
            }
            index++;
        }
    }

    /// <summary>
    /// يُظهر خيارات التكرار المناسبة فقط: بتاريخ محدد، مرة واحدة، كل N أيام، أو كل مدة.
    /// </summary>
    private void UpdateRepeatVisibility()
    {
        // A checked date overrides the repeat choice. For example, with combo index 3 and the date
        // checked, interval is false and the interval panel stays hidden.
        bool dated = DatedBox.IsChecked == true;
        bool interval = !dated && RepeatCombo.SelectedIndex == (int)AlarmRepeat.Interval;
        bool everyNDaysShown = !dated && RepeatCombo.SelectedIndex == (int)AlarmRepeat.EveryNDays;
        EveryNDaysPanel.IsVisible = everyNDaysShown;
        IntervalPanel.IsVisible = interval;
        RepeatBlock.IsVisible = !dated;
        DatedPanel.IsVisible = dated;
        TimeLabel.Text = interval ? "أول تنبيه الساعة" : "وقت التنبيه";
        // Called after the visibility is set because UpdateIntervalHint reads
        // IntervalPanel.IsVisible.
        UpdateDateHint();
        UpdateIntervalHint();
    }

    /// <summary>مدة "كل مدة" بالدقائق، محسوبة من الرقم والوحدة المختارين.</summary>
    private int IntervalMinutes =>
        Math.Max(1, (int)(IntervalValue.Value ?? 15))
        * (IntervalUnit.SelectedIndex == 1 ? 60 : 1);

    /// <summary>يذكر المدة كلمةً واحدةً تحت حقل "كل مدة" مثل: كل دقيقتين.</summary>
    private void UpdateIntervalHint()
    {
        // The hint is blank while the panel is hidden. Otherwise it gets the minute total: value 2
        // with the hour unit gives 2 × 60 = 120, and an empty value falls back to 15.
        if (!IntervalPanel.IsVisible) { IntervalHint.Text = ""; return; }
        IntervalHint.Text = ArabicText.EveryDuration(IntervalMinutes);
    }

    /// <summary>عند اختيار تنبيه من القائمة يُنسخ إلى المحرر.</summary>
    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A null selection is ignored, so clearing the list selection in StartNew does not undo
        // the cleared editor.
        if (AlarmsList.SelectedItem is AlarmItem alarm) LoadIntoEditor(alarm);
    }

    /// <summary>ينسخ بيانات التنبيه إلى حقول المحرر لتعديلها.</summary>
    private void LoadIntoEditor(AlarmItem alarm)
    {
        // Non-interval alarms still get a value in the interval fields, so switching the combo to
        // interval shows 15 minutes.
        const int defaultMinutes = 15;
        // Set first so that a later Save updates this same instance.
        _editing = alarm;
        EditorTitle.Text = "تعديل تنبيه";
        TimeBox.SetValue(alarm.Hour, alarm.Minute);
        RepeatCombo.SelectedIndex = (int)alarm.Repeat;
        if (alarm.Repeat == AlarmRepeat.Interval)
        {
            // أعد الرقم إلى أكبر وحدة تقسم المدة تمامًا، ليظهر "كل ساعة" لا "كل 60 دقيقة".
            bool inHours = alarm.IntervalMinutes % 60 == 0 && alarm.IntervalMinutes >= 60;
            // Uses hours only for whole hours of at least 60. For example, 120 shows as 2 hours,
            // 90 as 90 minutes, and 0 as minutes clamped to 1 by the Max below.
            IntervalUnit.SelectedIndex = inHours ? 1 : 0;
            IntervalValue.Value = Math.Max(1, inHours ? alarm.IntervalMinutes / 60 : alarm.IntervalMinutes);
        }
        else { IntervalUnit.SelectedIndex = 0; IntervalValue.Value = defaultMinutes; }
        // This raises IsCheckedChanged, but the date is set after it, so the explicit visibility
        // update that follows picks up the final state.
        DatedBox.IsChecked = alarm.IsDated;
        AlarmDatePicker.SelectedDate = alarm.Date ?? DateTime.Today;
        UpdateRepeatVisibility();
        EveryDaysBox.Value = alarm.EveryNDays;

        // An id that is not among the built-in sounds falls back to the first built-in.
        int sound = Array.FindIndex(SoundService.Builtins, b => b.Id == alarm.SoundId);
        SoundCombo.SelectedIndex = sound < 0 ? 0 : sound;
        _pickedSoundFile = alarm.SoundFile;
        NoteBox.Text = alarm.Note;
        // Clamped to the snooze field's 1–120 range.
        SnoozeField.Value = Math.Clamp(alarm.SnoozeMinutes, 1, 120);
        EnabledBox.IsChecked = alarm.Enabled;
        UpdateSoundLabel();
        UpdateRepeatVisibility();
        DeleteBtn.IsEnabled = true;
        // A null NextFireAt is shown as the alarm not currently active.
        HintText.Text = alarm.NextFireAt is { } next
            ? "التنبيه القادم: " + TimeFormat.DayAndClock(next)
            : "التنبيه غير مُفعّل حاليًا";
    }

    /// <summary>يمسح المحرر لكتابة تنبيه جديد.</summary>
    private void StartNew()
    {
        const int defaultEveryDays = 2, defaultSnooze = 5;
        _editing = null;
        EditorTitle.Text = "تنبيه جديد";
        // A new alarm starts at the current hour and minute.
        TimeBox.SetValue(DateTime.Now.Hour, DateTime.Now.Minute);
        RepeatCombo.SelectedIndex = (int)AlarmRepeat.Daily; // الافتراضي: يوميًا
        // A new alarm is not dated, whatever the alarm shown before it was.
        DatedBox.IsChecked = false;
        EveryDaysBox.Value = defaultEveryDays;
        SoundCombo.SelectedIndex = 0;
        _pickedSoundFile = "";
        NoteBox.Text = "";
        SnoozeField.Value = defaultSnooze;
        EnabledBox.IsChecked = true;
        UpdateSoundLabel();
        UpdateRepeatVisibility();
        DeleteBtn.IsEnabled = false;
        // Clearing the selection raises SelectionChanged, which OnSelectionChanged ignores for
        // null.
        AlarmsList.SelectedItem = null;
        HintText.Text = "اختر الوقت والتكرار ثم اضغط حفظ.";
    }

    /// <summary>يحفظ المحرر: يعدّل التنبيه المفتوح، أو ينشئ تنبيهًا جديدًا.</summary>
    private void SaveCurrent()
    {
        // One timestamp is passed to the service for this save.
        var t = DateTime.Now;
        // Max(0) turns an unselected combo (-1) into the first repeat value. The sound index below
        // is guarded the same way.
        var repeat = (AlarmRepeat)Math.Max(0, RepeatCombo.SelectedIndex);
        string soundId = SoundService.Builtins[Math.Max(0, SoundCombo.SelectedIndex)].Id;

        // A new alarm is added, then selected. The selection reloads it into the editor, which is
        // why the hint is written after this block so the save message wins.
        if (_editing is null)
        {
            var item = new AlarmItem();
            ApplyEditor(item, repeat, soundId);
            _service.Add(item, t);
            _editing = item;
            AlarmsList.SelectedItem = item;
            EditorTitle.Text = "تعديل تنبيه";
            DeleteBtn.IsEnabled = true;
        }
        else
        {
            ApplyEditor(_editing, repeat, soundId);
            _service.Update(_editing, t);
        }

        // Three outcomes: the next fire time is known; a dated alarm whose date and time have
        // already passed; or any other alarm with no next time, reported as stopped.
        HintText.Text = _editing.NextFireAt is { } next
            ? "تم الحفظ. التنبيه القادم: " + TimeFormat.DayAndClock(next)
            : (_editing.IsDated
                ? "التاريخ والوقت المختاران مضيا بالفعل. اختر تاريخًا قادمًا."
                : "تم الحفظ، لكن التنبيه متوقف.");
        // Called last, after the service has seen the changes.
        _editing.Refresh();
    }

    /// <summary>ينسخ حقول المحرر إلى كائن التنبيه.</summary>
    private void ApplyEditor(AlarmItem item, AlarmRepeat repeat, string soundId)
    {
        item.Hour = TimeBox.Hour;
        item.Minute = TimeBox.Minute;
        item.Repeat = repeat;
        if (repeat == AlarmRepeat.Interval)
        {
            item.IntervalMinutes = IntervalMinutes;
            // The first interval fire is the editor time today, moved to tomorrow if it is not in
            // the future. At 14:30, a time of 09:00 gives 09:00 tomorrow; a time equal to the
            // current minute also moves, since <= includes it.
            var first = DateTime.Today.AddHours(TimeBox.Hour).AddMinutes(TimeBox.Minute);
            if (first <= DateTime.Now) first = first.AddDays(1);
            item.StartAt = first;
        }
        else item.StartAt = null;
        // The date is stored only while the date box is checked, and cleared otherwise.
        item.Date = DatedBox.IsChecked == true ? ReadDate() : null;
        // Stored for every repeat type, not only every-N-days.
        item.EveryNDays = (int)(EveryDaysBox.Value ?? 2);
        item.SoundId = soundId;
        // Runs the picked or loaded path through ImportCustomSound again on each save. An empty
        // path stays empty, meaning a built-in sound.
        item.SoundFile = NormalizeSoundFile(_pickedSoundFile);
        item.Note = NoteBox.Text ?? "";
        // An empty snooze field falls back to 5, and values below 1 are raised to 1.
        item.SnoozeMinutes = Math.Max(1, (int)(SnoozeField.Value ?? 5));
        item.Enabled = EnabledBox.IsChecked == true;
    }

    /// <summary>
    /// .Date drops any time part from the picker value.
    /// </summary>
    private DateTime ReadDate() => AlarmDatePicker.SelectedDate.Date;

    /// <summary>يعرض التاريخ المختار في تلميح لوحة التاريخ.</summary>
    private void UpdateDateHint()
    {
        // The tooltip is updated only while a date is active; otherwise it keeps its last text.
        if (DatedBox.IsChecked == true)
            ToolTip.SetTip(DatedPanel, "التاريخ المختار: " + AlarmDatePicker.ArabicDisplay);
    }

    /// <summary>يحذف التنبيه المفتوح في المحرر.</summary>
    private void DeleteCurrent()
    {
        // With no open alarm, Delete does nothing.
        if (_editing is null) return;
        _service.Remove(_editing);
        // StartNew writes its own hint, so the delete message must be set after it.
        StartNew();
        HintText.Text = "تم حذف التنبيه.";
    }

    /// <summary>
    /// Blank or whitespace paths become the empty string used for built-in sounds.
    /// </summary>
    private static string NormalizeSoundFile(string path) =>
        string.IsNullOrWhiteSpace(path) ? "" : SoundService.ImportCustomSound(path).Path;

    // ── الصوت: نغماته الخاصة، والرجوع إلى المدمجة ──

    private void UpdateSoundLabel()
    {
        // The label shows only when an external file is chosen, and then only the file name.
        bool custom = !string.IsNullOrWhiteSpace(_pickedSoundFile);
        SoundFileLabel.IsVisible = custom;
        SoundFileLabel.Text = custom
            ? "الصوت: ملف خارجي — " + System.IO.Path.GetFileName(_pickedSoundFile)
            : "";
    }

    /// <summary>اختيار ملف صوت (WAV أو MP3 أو WMA أو AIFF) من جهاز المستخدم.</summary>
    private async Task PickSoundAsync()
    {
        // With no top-level window or storage provider, the picker cannot open, so the method
        // returns silently.
        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
        var picked = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر ملف صوت للتنبيه",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("ملفات صوتية")
                {
                    Patterns = new[] { "*.wav", "*.mp3", "*.wma", "*.aiff" },
                    MimeTypes = new[] { "audio/wav", "audio/mpeg", "audio/x-ms-wma" },
                },
            },
        });
        // Cancelling the picker or picking a file with no local path leaves the current sound
        // unchanged.
        if (picked.Count == 0) return;
        string? path = picked[0].TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path)) return;
        var import = SoundService.ImportCustomSound(path);
        _pickedSoundFile = import.Path;
        UpdateSoundLabel();
        // The returned path is stored even when Problem is set; a reported problem takes
        // precedence over the copy message.
        if (import.Problem is not null) HintText.Text = import.Problem;
        else if (import.Copied) HintText.Text = "تم نسخ ملف الصوت إلى مجلد Sounds داخل مجلد البرنامج.";
    }

    // ── التصدير/الاستيراد/المعاينة ──

    /// <summary>تصدير كل التنبيهات إلى ملف Excel تختار مكانه.</summary>
    private async Task ExportAsync()
    {
        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "حفظ التنبيهات في ملف Excel",
            SuggestedFileName = "التنبيهات.xlsx",
            DefaultExtension = "xlsx",
            FileTypeChoices = new[] { new FilePickerFileType("ملف Excel") { Patterns = new[] { "*.xlsx" } } },
        });
        if (file is null) return;
        string? path = file.TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path)) return;
        try
        {
            // Any exception from writing is caught and shown in the hint instead of the count.
            AlarmXlsx.Export(path, _service.Alarms);
            HintText.Text = $"تم تصدير {_service.Alarms.Count} تنبيهًا إلى: {System.IO.Path.GetFileName(path)}";
        }
        catch (Exception ex)
        {
            HintText.Text = "تعذر التصدير: " + ex.Message;
        }
    }

    /// <summary>استيراد تنبيهات من ملف Excel تختاره وإضافتها إلى القائمة.</summary>
    private async Task ImportAsync()
    {
        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
        var picked = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر ملف Excel للتنبيهات",
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("ملف Excel") { Patterns = new[] { "*.xlsx" } } },
        });
        if (picked.Count == 0) return;
        string? path = picked[0].TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path)) return;
        // The current collection is passed to the importer along with the path. A fatal error
        // stops the import before any alarm is added.
        var result = AlarmXlsx.Import(path, _service.Alarms);
        if (result.FatalError is not null)
        {
            HintText.Text = "لم يتم الاستيراد: " + result.FatalError;
            return;
        }
        var now = DateTime.Now;
        // All imported alarms are added with the same timestamp.
        foreach (var a in result.NewAlarms) _service.Add(a, now);
        string summary = result.Summary();
        // Row problems are appended to the summary, separated by Arabic semicolons.
        if (result.Problems.Count > 0) summary += " — " + string.Join("؛ ", result.Problems);
        HintText.Text = summary;
    }

    private void PreviewSound()
    {
        // A picked file takes part in resolving which file plays; otherwise the selected built-in
        // id is used.
        string builtin = SoundService.Builtins[Math.Max(0, SoundCombo.SelectedIndex)].Id;
        SoundService.Play(SoundService.ResolveFile(_pickedSoundFile, builtin), false);
    }

    /// <summary>يحوّل التصميم إلى طبقة واحدة عند ضيق المساحة.</summary>
    private void ApplyResponsiveLayout()
    {
        // A width of 0, before layout, counts as wide.
        bool compact = Bounds.Width > 0 && Bounds.Width < 980;
        // Guards against the named controls not being available yet.
        if (RootGrid is null || EditorCard is null) return;

        if (compact)
        {
            // Compact layout uses a single column with the editor in a second row, capped at 360
            // pixels high, and hides the splitter.
            RootGrid.ColumnDefinitions = new ColumnDefinitions("*");
            RootGrid.RowDefinitions = new RowDefinitions("*,Auto");
            Splitter.IsVisible = false;
            Grid.SetColumn(EditorCard, 0);
            Grid.SetRow(EditorCard, 1);
            EditorCard.Margin = new Avalonia.Thickness(0, 10, 0, 0);
            EditorCard.MaxHeight = 360;
        }
        else
        {
            // Restores the three columns and the editor in the third column, with no height cap.
            RootGrid.ColumnDefinitions = new ColumnDefinitions("*,10,430");
            RootGrid.RowDefinitions = new RowDefinitions("*");
            Splitter.IsVisible = true;
            Grid.SetColumn(EditorCard, 2);
            Grid.SetRow(EditorCard, 0);
            EditorCard.Margin = new Avalonia.Thickness(0);
            EditorCard.MaxHeight = double.PositiveInfinity;
        }
    }
}
