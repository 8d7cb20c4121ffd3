/*
 * Lets the user pick a date from three combo boxes for day, Arabic month name and year, and reads
 * them back as a DateTime. The getter assembles and clamps the selections on every read. The
 * SelectedDate setter loads all three while _loading is set, so their selection events are
 * ignored, and then raises a single DateChanged. User changes go through OnChanged, which lowers
 * the day when it is past the end of the month and then raises DateChanged.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Layout;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Controls;

/// <summary>
/// Arabic date picker: day, Arabic month name, and a year (this year and the 20 years after).
/// The displayed text reads weekday, day, month name, year.
/// </summary>
public class ArabicDatePicker : UserControl
{
    private readonly ComboBox _day;
    private readonly ComboBox _month;
    private readonly ComboBox _year;
    /// <summary>
    /// True while the control itself changes selections, so OnChanged skips those events.
    /// </summary>
    private bool _loading;

    public event EventHandler? DateChanged;

    public ArabicDatePicker()
    {
        // The day list is always 1–31, and days past a month's end are corrected in OnChanged and
        // in the getter. The month index is the month minus 1 into ArabicText.MonthNames, and the
        // years run from this year through 20 years ahead.
        _day = new ComboBox { Width = 78, ItemsSource = Enumerable.Range(1, 31).ToList(), SelectedItem = DateTime.Today.Day };
        _month = new ComboBox { Width = 116, ItemsSource = ArabicText.MonthNames.ToList(), SelectedIndex = DateTime.Today.Month - 1 };
        _year = new ComboBox { Width = 92, ItemsSource = Enumerable.Range(DateTime.Today.Year, 21).ToList(), SelectedItem = DateTime.Today.Year };

        _day.SelectionChanged += OnChanged;
        _month.SelectionChanged += OnChanged;
        _year.SelectionChanged += OnChanged;

        ToolTip.SetTip(_day, "يوم الشهر.");
        ToolTip.SetTip(_month, "شهر التاريخ.");
        ToolTip.SetTip(_year, "سنة التاريخ.");

        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children = { _day, _month, _year }
        };
    }

    public DateTime SelectedDate
    {
        get
        {
            // Missing selections fall back to this year, to January (a SelectedIndex of -1 clamps
            // to month 1) and to day 1. The day is then clamped to the month's length, so 31 in
            // February gives 28 or 29.
            int year = _year.SelectedItem is int y ? y : DateTime.Today.Year;
            int month = Math.Clamp(_month.SelectedIndex + 1, 1, 12);
            int day = _day.SelectedItem is int d ? d : 1;
            int dim = DateTime.DaysInMonth(year, month);
            return new DateTime(year, month, Math.Clamp(day, 1, dim));
        }
        set
        {
            _loading = true;
            try
            {
                var years = _year.ItemsSource as List<int> ?? [];
                if (!years.Contains(value.Year))
                {
                    // A year missing from the list rebuilds it, starting at the earlier of that
                    // year and this year, with at least 21 entries. A year 30 years ahead gives 32
                    // entries, from this year to one past the chosen year. A year 5 back gives 21
                    // entries starting 5 years back.
                    years = Enumerable.Range(Math.Min(value.Year, DateTime.Today.Year), Math.Max(21, value.Year - DateTime.Today.Year + 2)).ToList();
                    _year.ItemsSource = years;
                }
                _year.SelectedItem = value.Year;
                _month.SelectedIndex = Math.Clamp(value.Month - 1, 0, 11);
                int dim = DateTime.DaysInMonth(value.Year, Math.Clamp(value.Month, 1, 12));
                _day.SelectedItem = Math.Clamp(value.Day, 1, dim);
            }
            finally { _loading = false; }
            // DateChanged is raised once after loading, even when the date did not change.
            DateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public string ArabicDisplay
    {
        get
        {
            DateTime d = SelectedDate;
            return $"{ArabicText.DayName(d.DayOfWeek)} {d.Day} {ArabicText.MonthName(d.Month)} {d.Year}";
        }
    }

    private void OnChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // Keep the day valid for the new month/year.
        int dim = DateTime.DaysInMonth(SelectedDate.Year, SelectedDate.Month);
        if (_day.SelectedItem is int d && d > dim)
        {
            // The flag stops the day combo's own SelectionChanged from re-entering this handler.
            _loading = true;
            _day.SelectedItem = dim;
            _loading = false;
        }
        DateChanged?.Invoke(this, EventArgs.Empty);
    }
}
