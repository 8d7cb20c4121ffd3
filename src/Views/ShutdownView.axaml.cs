/*
 * Code-behind for the shutdown schedules screen: it fills the editor controls, turns them into
 * ShutdownSchedule objects, and passes those to ShutdownService, which holds the list. The
 * service's Changed event rebuilds the ListBox. Picking a row loads that schedule into the editor.
 * SaveCurrent sends the editor's values to Add or Update, depending on whether _editing is null.
 * The _loading flag blocks selection events while the code itself changes the editor or the
 * selection. Row menu actions work out their schedule from the sender and confirm before an
 * immediate shutdown. Export and import go through file pickers and ShutdownXlsx, and
 * ApplyResponsiveLayout switches between two columns and a stacked layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using SolteBex.Models;
using SolteBex.Services;
using ShutdownMode = SolteBex.Models.ShutdownMode;

namespace SolteBex.Views;

/// <summary>Manage multiple timed computer shutdown schedules.</summary>
public partial class ShutdownView : UserControl
{
    /// <summary>
    /// Shared schedule store; the constructor subscribes to its Changed and Fired events, and every
    /// add, update, cancel, restart and remove goes through it.
    /// </summary>
    private readonly ShutdownService _service;
    /// <summary>
    /// Null means the editor is building a new schedule. SaveCurrent uses this to choose Add or
    /// Update, RefreshList uses its Id to restore the selection, and Delete and Cancel do nothing
    /// while it is null.
    /// </summary>
    private ShutdownSchedule? _editing;
    /// <summary>
    /// Row captured when a row's menu button is clicked; the menu item handlers fall back to it
    /// when their sender yields no schedule.
    /// </summary>
    private ShutdownSchedule? _menuSchedule;

    /// <summary>Days in Arabic-friendly order (Saturday first).</summary>
    private static readonly DayOfWeek[] DayOrder =
    {
        DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday,
        DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
    };

    /// <summary>
    /// Indexed by the numeric DayOfWeek value (Sunday 0 to Saturday 6), not by display position, so
    /// Saturday's button is shown first but stored at index 6.
    /// </summary>
    private readonly ToggleButton[] _dayButtons = new ToggleButton[7];
    /// <summary>
    /// Starts true so selection changes raised while the constructor runs RefreshList and StartNew
    /// don't load a schedule into the editor; it is cleared as the constructor's last step.
    /// </summary>
    private bool _loading = true;

    public ShutdownView(ShutdownService service)
    {
        _service = service;
        InitializeComponent();

        // The selected index is cast to and from ShutdownMode in LoadIntoEditor and ApplyEditor,
        // so these entries must keep the enum's order.
        ModeCombo.ItemsSource = new[] { "إغلاق عادي", "إغلاق إجباري", "سكون (Sleep)", "إسبات (Hibernate)" };
        ModeCombo.SelectedIndex = 0;
        // Also cast to and from ShutdownRepeat; index 2, specific days, is the only one that shows
        // the day toggles in UpdatePanels.
        RepeatCombo.ItemsSource = new[] { "مرة واحدة", "يوميًا", "أيام محددة" };
        RepeatCombo.SelectedIndex = 0;

        // Build the day toggle buttons.
        foreach (var day in DayOrder)
        {
            // The Tag keeps the DayOfWeek on each toggle; reads and writes elsewhere go through
            // _dayButtons instead.
            var button = new ToggleButton
            {
                Content = ArabicText.DayName(day),
                Margin = new Avalonia.Thickness(0, 0, 6, 6),
                MinWidth = 78,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Tag = day
            };
            _dayButtons[(int)day] = button;
            DaysPanel.Children.Add(button);
        }

        // Checking one radio unchecks another, so a single switch can run UpdatePanels twice; it
        // only sets visibility, so the repeat does no harm.
        DurationRadio.IsCheckedChanged += (_, _) => UpdatePanels();
        AtTimeRadio.IsCheckedChanged += (_, _) => UpdatePanels();
        DateRadio.IsCheckedChanged += (_, _) => UpdatePanels();
        ShutdownDatePicker.DateChanged += (_, _) => UpdateShutdownDateHint();
        RepeatCombo.SelectionChanged += (_, _) => UpdatePanels();
        SchedulesList.SelectionChanged += OnSelectionChanged;

        SaveBtn.Click += (_, _) => SaveCurrent();
        NewBtn.Click += (_, _) => StartNew();
        DeleteBtn.Click += (_, _) => DeleteCurrent();
        CancelBtn.Click += (_, _) => CancelCurrent();
        CheckPrivilegeBtn.Click += (_, _) => CheckPrivilege();
        ExportBtn.Click += async (_, _) => await ExportAsync();
        ImportBtn.Click += async (_, _) => await ImportAsync();

        // Any change in the service rebuilds the list, and a fired schedule shows the service's
        // last result in the hint line.
        _service.Changed += RefreshList;
        _service.Fired += OnFired;

        // The list is filled before StartNew, which then clears any selection and resets the
        // editor to defaults.
        RefreshList();
        SizeChanged += (_, _) => ApplyResponsiveLayout();
        ApplyResponsiveLayout();
        StartNew();
        _loading = false;
    }

    /// <summary>Runs the shutdown privilege check and shows its message.</summary>
    private void CheckPrivilege()
    {
        // The privilege check is Windows-only, so other platforms get a message and never call
        // WindowsPrivilege.
        if (!OperatingSystem.IsWindows())
        {
            HintText.Text = "فحص الصلاحية يعمل على ويندوز فقط.";
            return;
        }
        var result = WindowsPrivilege.CheckShutdownPrivilege();
        HintText.Text = result.Message;
        AppRuntime.Log($"privilege check: {result.Available} {result.Message}");
    }

    /// <summary>
    /// The schedule argument is not used; the text comes from the service's LastResult, and nothing
    /// changes when that is null.
    /// </summary>
    private void OnFired(ShutdownSchedule schedule)
    {
        var result = _service.LastResult;
        if (result == null) return;
        HintText.Text = result.Message;
    }

    /// <summary>The first per-row menu button in the list.</summary>
    public Button? FirstRowMenuButton()
        => SchedulesList.GetVisualDescendants().OfType<Button>().FirstOrDefault();

    /// <summary>Remembers which row the opened menu belongs to.</summary>
    private void OnRowMenuOpening(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => _menuSchedule = ScheduleOf(sender);

    /// <summary>
    /// A MenuItem's Tag is tried first, then any control's DataContext; the row button gets its
    /// schedule through the DataContext the item template gives it.
    /// </summary>
    private static ShutdownSchedule? ScheduleOf(object? sender)
        => ((sender as MenuItem)?.Tag as ShutdownSchedule)
           ?? ((sender as Control)?.DataContext as ShutdownSchedule);

    private void OnRowStop(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // When the menu item gives no schedule, the row stored by OnRowMenuOpening is used; with
        // neither, nothing happens.
        var schedule = ScheduleOf(sender) ?? _menuSchedule;
        if (schedule == null) return;
        // Cancel keeps the schedule in the list in a stopped state, unlike Remove.
        _service.Cancel(schedule);
        HintText.Text = "تم إيقاف الجدولة: بقيت في القائمة موقوفة، ولن تُنفَّذ حتى تعيد تشغيلها.";
    }

    private void OnRowRestart(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var schedule = ScheduleOf(sender) ?? _menuSchedule;
        if (schedule == null) return;
        // Restart reschedules from the current time, and the service's message is shown whether or
        // not it succeeded.
        _service.Restart(schedule, DateTime.Now, out var message);
        HintText.Text = message;
    }

    /// <summary>
    /// Written as async void because it is an event handler. Execute runs only after the dialog
    /// returns true.
    /// </summary>
    private async void OnRowFireNow(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var schedule = ScheduleOf(sender) ?? _menuSchedule;
        if (schedule == null) return;
        // Immediate shutdown — always confirm first.
        var confirmed = await ConfirmAsync("تنفيذ الإغلاق الآن",
            $"سيتم {schedule.ActionPhrase} فورًا. هل تريد المتابعة؟", "نعم، نفّذ الآن");
        if (!confirmed) return;
        var result = _service.Execute(schedule);
        HintText.Text = result.Message;
    }

    /// <summary>Themed confirmation dialog.</summary>
    private async Task<bool> ConfirmAsync(string title, string message, string confirmText)
    {
        // Without an owning Window no dialog can be shown, so the result is false and the
        // immediate shutdown is skipped.
        if (TopLevel.GetTopLevel(this) is not Window owner) return false;
        var dialog = new Window
        {
            Title = title,
            Width = 440,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            FlowDirection = FlowDirection.RightToLeft,
            Background = new SolidColorBrush(Color.Parse("#0B1220"))
        };
        var confirm = new Button { Content = confirmText };
        confirm.Classes.Add("primary");
        var cancel = new Button { Content = "إلغاء" };
        cancel.Classes.Add("ghost");
        // Each button closes the dialog with its own value, and that value becomes the ShowDialog
        // result.
        confirm.Click += (_, _) => dialog.Close(true);
        cancel.Click += (_, _) => dialog.Close(false);

        // In the right-to-left window the button row is left-aligned, with Cancel added before
        // Confirm.
        dialog.Content = new StackPanel
        {
            Margin = new Avalonia.Thickness(18),
            Spacing = 14,
            Children =
            {
                new TextBlock
                {
                    Text = title, FontSize = 17, FontWeight = FontWeight.Bold,
                    Foreground = new SolidColorBrush(Color.Parse("#EAF2FB")),
                    TextWrapping = TextWrapping.Wrap
                },
                new TextBlock
                {
                    Text = message, TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Color.Parse("#C6D4E4"))
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal, Spacing = 10,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Children = { cancel, confirm }
                }
            }
        };
        return await dialog.ShowDialog<bool>(owner);
    }

    /// <summary>
    /// Setting ItemsSource to null and then to a fresh copy makes the ListBox rebuild every row, so
    /// the row texts update. The selection is restored by Id, and restoring it raises
    /// SelectionChanged, which reloads the editor unless _loading is set.
    /// </summary>
    private void RefreshList()
    {
        var selectedId = _editing?.Id;
        SchedulesList.ItemsSource = null;
        SchedulesList.ItemsSource = _service.Schedules.ToList();
        if (selectedId != null)
            SchedulesList.SelectedItem = _service.Schedules.FirstOrDefault(s => s.Id == selectedId);
        // An empty list always replaces the hint with instructions, even right after a delete.
        if (_service.Schedules.Count == 0)
            HintText.Text = "لا توجد جداول بعد. اضبط الوقت والتكرار ثم اضغط «حفظ».";
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Changes made while the code is filling the editor or the list are ignored here.
        if (_loading) return;
        if (SchedulesList.SelectedItem is ShutdownSchedule schedule)
            LoadIntoEditor(schedule);
    }

    /// <summary>Fills the editor with an existing schedule's values.</summary>
    private void LoadIntoEditor(ShutdownSchedule schedule)
    {
        // Set for the whole fill so the selection change made inside it can't re-enter this
        // method.
        _loading = true;
        _editing = schedule;
        EditorTitle.Text = "تعديل جدولة";
        ModeCombo.SelectedIndex = (int)schedule.Mode;
        DurationRadio.IsChecked = schedule.Trigger == ShutdownTrigger.Duration;
        AtTimeRadio.IsChecked = schedule.Trigger == ShutdownTrigger.AtTime;
        DateRadio.IsChecked = schedule.Trigger == ShutdownTrigger.OnDate;
        // A schedule with no Date shows today. Both time spinners get the same hour and minute, so
        // switching the trigger radio keeps the time.
        ShutdownDatePicker.SelectedDate = schedule.Date ?? DateTime.Today;
        DateTimeBox.SetValue(schedule.Hour, schedule.Minute);
        HoursField.Value = schedule.DurationHours;
        MinutesField.Value = schedule.DurationMinutes;
        TimeBox.SetValue(schedule.Hour, schedule.Minute);
        RepeatCombo.SelectedIndex = (int)schedule.Repeat;
        // Each toggle is found by its DayOfWeek value, which matches how _dayButtons was filled.
        foreach (var day in DayOrder)
            _dayButtons[(int)day].IsChecked = schedule.IsDaySelected(day);
        NoteBox.Text = schedule.Note;
        EnabledBox.IsChecked = schedule.Enabled;
        DeleteBtn.IsEnabled = true;
        CancelBtn.IsEnabled = true;
        // Runs after the radios and the repeat combo are set, so the visible panels match the
        // loaded schedule.
        UpdatePanels();
        // The next run time is shown only for an enabled schedule with a NextFireAt value, for
        // example a day name, a clock time and then Describe(); otherwise only Describe() is
        // shown.
        HintText.Text = schedule.Enabled && schedule.NextFireAt is { } next
            ? $"الموعد القادم: {ArabicText.DayName(next.DayOfWeek)} {TimeFormat.Clock(next.Hour, next.Minute)} — {schedule.Describe()}"
            : schedule.Describe();
        _loading = false;
    }

    /// <summary>Clears the editor for a brand-new schedule.</summary>
    private void StartNew()
    {
        _loading = true;
        _editing = null;
        EditorTitle.Text = "جدولة جديدة";
        ModeCombo.SelectedIndex = 0;
        DurationRadio.IsChecked = true;
        ShutdownDatePicker.SelectedDate = DateTime.Today;
        HoursField.Value = 1;
        MinutesField.Value = 0;
        var now = DateTime.Now;
        DateTimeBox.SetValue(now.Hour, Math.Min(59, now.Minute));
        TimeBox.SetValue(now.Hour, Math.Min(59, now.Minute));
        RepeatCombo.SelectedIndex = 0;
        foreach (var day in DayOrder)
            _dayButtons[(int)day].IsChecked = false;
        NoteBox.Text = "";
        EnabledBox.IsChecked = true;
        DeleteBtn.IsEnabled = false;
        CancelBtn.IsEnabled = false;
        // Clears the row highlight; _loading is still true, so this doesn't load anything into the
        // editor.
        SchedulesList.SelectedItem = null;
        UpdatePanels();
        HintText.Text = "اضبط الوضع والمشغّل ثم اضغط «حفظ».";
        _loading = false;
    }

    /// <summary>Selects the first existing schedule with the given trigger.</summary>
    public void SelectByTrigger(ShutdownTrigger trigger)
    {
        // The position is counted over ItemsSource, the same list the ListBox shows, so index
        // matches the row. If no schedule has the trigger, the selection stays as it is.
        var items = SchedulesList.ItemsSource;
        if (items == null) return;
        int index = 0;
        foreach (var item in items)
        {
            if (item is ShutdownSchedule schedule && schedule.Trigger == trigger)
            {
                SchedulesList.SelectedIndex = index;
                return;
            }
            index++;
        }
    }

    /// <summary>Selects the last schedule in the list.</summary>
    public void SelectLast()
    {
        // With an empty list nothing is selected, which avoids setting the index to -1.
        if (SchedulesList.ItemCount == 0) return;
        SchedulesList.SelectedIndex = SchedulesList.ItemCount - 1;
    }

    /// <summary>Shows only the panels relevant to the chosen trigger and repeat mode.</summary>
    private void UpdatePanels()
    {
        // When neither Duration nor Date is checked, the at-time panel is shown.
        bool isDuration = DurationRadio.IsChecked == true;
        bool isDate = DateRadio.IsChecked == true;
        DurationPanel.IsVisible = isDuration;
        AtTimePanel.IsVisible = !isDuration && !isDate;
        DatePanel.IsVisible = isDate;
        // Date schedules hide the repeat options, matching the date label's note that they run
        // once on that day.
        RepeatBlock.IsVisible = !isDate;
        DaysPanel.IsVisible = !isDate && RepeatCombo.SelectedIndex == (int)ShutdownRepeat.SelectedDays;
        UpdateShutdownDateHint();
    }

    /// <summary>
    /// Only the calendar day is kept; the time of day comes from DateTimeBox in ApplyEditor.
    /// </summary>
    private DateTime ReadShutdownDate() => ShutdownDatePicker.SelectedDate.Date;

    private void UpdateShutdownDateHint()
    {
        ShutdownDateHint.Text = ShutdownDatePicker.ArabicDisplay;
    }

    /// <summary>Writes the controls back into a schedule and normalizes it.</summary>
    private void ApplyEditor(ShutdownSchedule schedule)
    {
        // Math.Max maps an empty selection (-1) to the first enum value.
        schedule.Mode = (ShutdownMode)Math.Max(0, ModeCombo.SelectedIndex);
        schedule.Trigger = DurationRadio.IsChecked == true ? ShutdownTrigger.Duration
            : DateRadio.IsChecked == true ? ShutdownTrigger.OnDate
            : ShutdownTrigger.AtTime;
        // Date is stored only for date triggers and cleared for the others.
        schedule.Date = DateRadio.IsChecked == true ? ReadShutdownDate() : null;
        // The duration fields are copied for every trigger, not only Duration.
        schedule.DurationHours = HoursField.Value;
        schedule.DurationMinutes = MinutesField.Value;
        // The hour and minute come from the spinner of the trigger in use: DateTimeBox for a date,
        // TimeBox otherwise.
        var timePicker = DateRadio.IsChecked == true ? DateTimeBox : TimeBox;
        schedule.Hour = timePicker.Hour;
        schedule.Minute = timePicker.Minute;
        schedule.Repeat = (ShutdownRepeat)Math.Max(0, RepeatCombo.SelectedIndex);
        schedule.Note = NoteBox.Text ?? "";
        schedule.Enabled = EnabledBox.IsChecked == true;
        foreach (var day in DayOrder)
            schedule.SetDay(day, _dayButtons[(int)day].IsChecked == true);
        // Normalize runs after every field has been written.
        schedule.Normalize();
    }

    private void SaveCurrent()
    {
        var now = DateTime.Now;
        // Decided before ApplyEditor; a new object goes to Add, while an existing one is changed
        // in place and goes to Update.
        bool isNew = _editing == null;
        // An edit is first checked on a scratch copy, so values the service would refuse never
        // reach the live schedule.
        if (!isNew)
        {
            var trial = new ShutdownSchedule();
            ApplyEditor(trial);
            if (ShutdownService.Validate(trial) is { } problem)
            {
                HintText.Text = problem;
                return;
            }
        }
        var schedule = _editing ?? new ShutdownSchedule();
        ApplyEditor(schedule);
        bool ok;
        string message;
        if (isNew)
            ok = _service.Add(schedule, now, out message);
        else
            ok = _service.Update(schedule, now, out message);
        HintText.Text = message;
        // When the service rejects the schedule, its message is shown and the editor stays as it
        // is.
        if (!ok) return;
        // After a successful save the schedule becomes the one being edited, so the next Save
        // calls Update instead of adding a copy.
        _editing = schedule;
        EditorTitle.Text = "تعديل جدولة";
        DeleteBtn.IsEnabled = true;
        CancelBtn.IsEnabled = true;
        RefreshList();
    }

    private void DeleteCurrent()
    {
        if (_editing == null) return;
        _service.Remove(_editing);
        // StartNew resets the editor and its hint, so the deletion message is written after it.
        StartNew();
        HintText.Text = "تم حذف الجدولة.";
    }

    private void CancelCurrent()
    {
        if (_editing == null) return;
        // The schedule stays in the list; the checkbox is unchecked to show that it is stopped.
        _service.Cancel(_editing);
        EnabledBox.IsChecked = false;
        // Written after RefreshList, whose reselection reloads the editor and its hint.
        RefreshList();
        HintText.Text = "تم إيقاف الجدولة: لن يتم الإغلاق ولن تظهر تحذيراته.";
    }

    /// <summary>Asks for a save location and writes every schedule as an Excel workbook.</summary>
    private async Task ExportAsync()
    {
        // With no top level or storage provider, export does nothing.
        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
        var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "حفظ جداول الإغلاق في ملف Excel",
            SuggestedFileName = "جداول إغلاق الكمبيوتر.xlsx",
            DefaultExtension = "xlsx",
            FileTypeChoices = new[] { new FilePickerFileType("ملف Excel") { Patterns = new[] { "*.xlsx" } } }
        });
        // A cancelled picker returns null, and a file with no local path is skipped without a
        // message.
        if (file == null) return;
        var path = file.TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path)) return;
        try
        {
            // Any exception from writing the workbook ends up in the hint line instead of being
            // thrown.
            ShutdownXlsx.Export(path, _service.Schedules);
            HintText.Text = $"تم تصدير {_service.Schedules.Count} جدولة إلى: {System.IO.Path.GetFileName(path)}";
        }
        catch (Exception ex) { HintText.Text = "تعذر التصدير: " + ex.Message; }
    }

    /// <summary>Reads schedules from an .xlsx file and adds them to the current list.</summary>
    private async Task ImportAsync()
    {
        if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر ملف Excel لجداول الإغلاق",
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("ملف Excel") { Patterns = new[] { "*.xlsx" } } }
        });
        // An empty result means the picker was cancelled.
        if (files.Count == 0) return;
        var path = files[0].TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(path)) return;
        // A FatalError stops the import before anything is added.
        var result = ShutdownXlsx.Import(path, _service.Schedules);
        if (result.FatalError != null)
        {
            HintText.Text = "لم يتم الاستيراد: " + result.FatalError;
            return;
        }
        var now = DateTime.Now;
        // Each imported schedule goes through Add with the same time; one that Add refuses leaves
        // the added count and is reported with the invalid rows, with its reason.
        foreach (var schedule in result.NewSchedules.ToList())
        {
            if (_service.Add(schedule, now, out var refused)) continue;
            result.NewSchedules.Remove(schedule);
            result.Invalid++;
            result.Problems.Add(refused);
        }
        string summary = result.Summary();
        // Per-row problems are joined with an Arabic semicolon and added after the summary.
        if (result.Problems.Count > 0)
            summary += " — " + string.Join("؛ ", result.Problems);
        HintText.Text = summary;
        RefreshList();
    }

    /// <summary>Stacks the editor below the schedules list when the window is too narrow for two columns.</summary>
    private void ApplyResponsiveLayout()
    {
        // A width of 0, before the first layout, counts as wide. For example, at 900 wide the
        // editor moves below the list and is capped at 360 high.
        bool narrow = Bounds.Width > 0 && Bounds.Width < 980;

        if (RootGrid == null || EditorCard == null) return;

        if (narrow)
        {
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
            // The column definitions are rebuilt, so a width set by dragging the splitter goes
            // back to 430.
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
