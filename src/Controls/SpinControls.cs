/*
 * Two numeric entry controls built in code from Avalonia primitives: a clamped single-number
 * spinner and an hour-and-minute spinner. Both keep their numbers in private fields and treat the
 * TextBox as a view. Typed text is filtered per keystroke, then parsed and clamped on commit,
 * which happens on Enter and before any step. Render then rewrites the text from the fields. Steps
 * wrap at the range ends instead of stopping, and ValueChanged fires only when a stored value
 * actually changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System.Linq;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Controls;

/// <summary>
/// Single-value control: the value sits in a dark display with large numerals, a caption above it
/// and ▲/▼ arrow buttons below it (▲ raises, ▼ lowers, wrapping at the range ends). The entry is
/// editable for typed digits (Arabic and Latin) and commits on Enter or focus loss; values outside
/// the range are clamped.
/// </summary>
public class NumberSpinner : UserControl
{
    /// <summary>
    /// The TextBox only shows _value; Render overwrites its text whenever a value is set or a
    /// commit fails to parse.
    /// </summary>
    private readonly TextBox _entry;
    private readonly TextBlock _caption;
    private int _value;
    private int _minimum;
    /// <summary>
    /// Until the properties are set, the range is 0–999 with a step of 1.
    /// </summary>
    private int _maximum = 999;
    private int _step = 1;

    /// <summary>Raised when the value changes through any route (buttons, keys, or typing).</summary>
    public event EventHandler? ValueChanged;

    public NumberSpinner()
    {
        // MaxLength 4 limits typed digits to four, which fits the default maximum of 999;
        // left-to-right flow keeps multi-digit numbers in order.
        _entry = new TextBox
        {
            Text = "0",
            FontSize = 32,
            FontWeight = FontWeight.Bold,
            Width = 116,
            Height = 50,
            MaxLength = 4,
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            TextAlignment = TextAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight
        };
        _caption = new TextBlock { FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center };
        _caption.Classes.Add("muted");
        ScrollViewer.SetHorizontalScrollBarVisibility(_entry, Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(_entry, Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled);
        _entry.MinHeight = 0;

        // Dark display well, kept left-to-right so digits always read in order regardless of the
        // RTL shell.
        var readout = new Border
        {
            MinWidth = 130,
            Height = 52,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        readout.Classes.Add("timeDisplay");
        readout.Child = _entry;

        var arrows = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight,
            Margin = new Thickness(0, 4, 0, 0),
            Children =
            {
                ArrowButton("▲", () => StepBy(1)),
                ArrowButton("▼", () => StepBy(-1))
            }
        };

        Content = new StackPanel
        {
            Spacing = 2,
            Children = { _caption, readout, arrows }
        };

        // Losing focus commits typed text. Gaining focus selects all, so a typed number replaces
        // the current one instead of being appended to it.
        _entry.TextInput += OnTextInput;
        _entry.KeyDown += OnEntryKeyDown;
        _entry.LostFocus += (_, _) => CommitTypedText();
        _entry.GotFocus += (_, _) => _entry.SelectAll();
        // Shows the initial value 0.
        Render();
    }

    public string Caption
    {
        get => _caption.Text ?? "";
        set => _caption.Text = value;
    }

    public int Minimum
    {
        get => _minimum;
        // Negative minimums are raised to 0, and a minimum above the maximum raises the maximum
        // with it. Reassigning Value clamps the current value into the new bounds and raises
        // ValueChanged if it moves.
        set { _minimum = System.Math.Max(0, value); _maximum = System.Math.Max(_maximum, _minimum); Value = _value; }
    }

    public int Maximum
    {
        get => _maximum;
        // The maximum cannot drop below the current minimum, so when raising both, Minimum has to
        // be set first.
        set { _maximum = System.Math.Max(_minimum, value); Value = _value; }
    }

    /// <summary>The amount each arrow tap or Up/Down key moves the value.</summary>
    public int Step
    {
        get => _step;
        // Values below 1 become 1, so the arrows always move the value.
        set => _step = System.Math.Max(1, value);
    }

    public int Value
    {
        get => _value;
        set
        {
            // The text is re-rendered even when the value is unchanged, so an edit that parses to
            // the same number is shown in canonical form again: typing 007 while the value is 7
            // shows 7. The event fires only after a real change.
            int clamped = System.Math.Clamp(value, _minimum, _maximum);
            if (_value == clamped)
            {
                Render();
                return;
            }
            _value = clamped;
            Render();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Puts keyboard focus on the number entry.</summary>
    public void FocusEntry() => _entry.Focus();

    private static Button ArrowButton(string glyph, Action onClick)
    {
        // Compact arrow button under the display.
        var button = new Button
        {
            Content = glyph,
            Width = 58,
            Height = 32,
            FontSize = 15,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        button.Classes.Add("spinBtn");
        button.Click += (_, _) => onClick();
        return button;
    }

    private void StepBy(int direction)
    {
        // Uncommitted typed text is committed first, so the step starts from the number the user
        // sees.
        CommitTypedText();
        int next = _value + direction * _step;
        // Wrapping jumps to the opposite end rather than carrying the remainder: with a range of
        // 0–10, a step of 3 and a value of 9, next is 12, which becomes 0.
        if (next < _minimum) next = _maximum;
        if (next > _maximum) next = _minimum;
        Value = next;
    }

    /// <summary>
    /// Plain ToString, with no padding.
    /// </summary>
    private void Render() => _entry.Text = _value.ToString();

    // Digits only, Arabic-Indic accepted too; normalisation and clamping happen on commit.
    private void OnTextInput(object? sender, TextInputEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Text)) return;
        foreach (char c in e.Text)
        {
            // Accepts ASCII, Arabic-Indic (U+0660–U+0669) and Extended Arabic-Indic
            // (U+06F0–U+06F9) digits. If any character in the input chunk is not a digit, the
            // whole chunk is marked handled.
            bool digit = (c >= '0' && c <= '9') || (c >= '٠' && c <= '٩') || (c >= '۰' && c <= '۹');
            if (!digit) { e.Handled = true; return; }
        }
    }

    private void OnEntryKeyDown(object? sender, KeyEventArgs e)
    {
        // Enter commits, Up and Down step like the arrow buttons, and all other keys pass through
        // to the TextBox.
        switch (e.Key)
        {
            case Key.Enter:
                CommitTypedText();
                e.Handled = true;
                break;
            case Key.Up:
                StepBy(1);
                e.Handled = true;
                break;
            case Key.Down:
                StepBy(-1);
                e.Handled = true;
                break;
        }
    }

    // Commits typed text: parse, clamp into [Minimum, Maximum]; unparseable text is discarded.
    private void CommitTypedText()
    {
        // The entry text goes through TimeEntry.NormalizeDigits, is trimmed and then parsed. On
        // success the Value setter clamps it, so typing 5000 with a maximum of 999 gives 999. On
        // failure, for example an empty box, Render restores the current value.
        if (int.TryParse(TimeEntry.NormalizeDigits(_entry.Text).Trim(), out int parsed))
            Value = parsed;
        else
            Render();
    }
}

/// <summary>
/// Hour and minute entry with up/down steppers. Hours may run past 24 when MaxHour allows, and
/// stepping the minutes past 59 rolls into the next hour. When the app shows 12-hour time and
/// hours cannot pass 23, a ص/م button toggles between the two halves of the day.
/// </summary>
public class TimeSpinner : UserControl
{
    private readonly TextBox _entry;
    private readonly Button _suffixBtn;
    private readonly TextBlock _hourLabel;
    private readonly TextBlock _minuteLabel;
    /// <summary>
    /// _hour stays within 0.._maxHour and _minute within 0–59, and the entry text is derived from
    /// these two fields.
    /// </summary>
    private int _hour;
    private int _minute;
    /// <summary>
    /// The default of 24 allows hour 24 itself, because the limit is inclusive.
    /// </summary>
    private int _maxHour = 24;

    public TimeSpinner()
    {
        // One left-to-right entry for "h:mm" with the ص/م button beside it, between the hour and
        // minute steppers.
        _entry = new TextBox
        {
            FontSize = 20,
            FontWeight = FontWeight.Bold,
            Width = 54,
            Height = 50,
            MaxLength = 6,
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            TextAlignment = TextAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight,
            MinWidth = 0,
            MinHeight = 0
        };
        _entry.AddHandler(TextInputEvent, OnTextInput, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        _entry.KeyDown += OnEntryKeyDown;
        _entry.LostFocus += (_, _) => CommitTypedText();
        _suffixBtn = new Button { Content = "ص", FontSize = 14, Padding = new Thickness(4, 2), VerticalAlignment = VerticalAlignment.Center };
        _suffixBtn.Click += (_, _) => ToggleSuffix();
        _hourLabel = new TextBlock { Text = "ساعة", FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center };
        _minuteLabel = new TextBlock { Text = "دقيقة", FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center };
        _hourLabel.Classes.Add("muted");
        _minuteLabel.Classes.Add("muted");

        var readout = new Border { Height = 52, VerticalAlignment = VerticalAlignment.Center };
        readout.Classes.Add("timeDisplay");
        readout.Child = new StackPanel { Orientation = Orientation.Horizontal, FlowDirection = FlowDirection.LeftToRight, Children = { _entry, _suffixBtn } };

        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            FlowDirection = FlowDirection.LeftToRight,
            Children =
            {
                BuildGroup(_hourLabel, Up(() => StepHour(1), "ساعة أكثر"), Down(() => StepHour(-1), "ساعة أقل")),
                readout,
                BuildGroup(_minuteLabel, Up(() => StepMinute(1), "دقيقة أكثر"), Down(() => StepMinute(-1), "دقيقة أقل")),
            }
        };
        Render();
    }

    /// <summary>Raised when the value changes through buttons, keys, typing, or the Hour/Minute setters.</summary>
    public event EventHandler? ValueChanged;

    /// <summary>Largest hour the display accepts (inclusive).</summary>
    public int MaxHour
    {
        get => _maxHour;
        // Reassigning Hour clamps the hour to the new limit and re-renders. Moving MaxHour across
        // 23 also switches ShowTwelveHour on or off.
        set { _maxHour = System.Math.Clamp(value, 1, 999); Hour = _hour; }
    }

    /// <summary>Minute step for the minute stepper; 1 allows every minute.</summary>
    public int MinuteStep { get; set; } = 1;

    // 12-hour display applies only when the app uses 12-hour time and hours cannot pass 23.
    private bool ShowTwelveHour => !TimeFormat.Use24Hour && _maxHour <= 23;

    public int Hour
    {
        get => _hour;
        set
        {
            // Same pattern as the minute setter: clamp, re-render even when unchanged, and raise
            // ValueChanged only on a real change.
            int clamped = System.Math.Clamp(value, 0, _maxHour);
            if (_hour == clamped)
            {
                Render();
                return;
            }
            _hour = clamped;
            Render();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public int Minute
    {
        get => _minute;
        set
        {
            // Out-of-range minutes are clamped, so 75 becomes 59 rather than rolling into the next
            // hour; only StepMinute carries into the hour.
            int clamped = System.Math.Clamp(value, 0, 59);
            if (_minute == clamped)
            {
                Render();
                return;
            }
            _minute = clamped;
            Render();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Sets both fields at once, clamping each to its valid range.</summary>
    public void SetValue(int hour, int minute)
    {
        // The fields are written directly, so unlike the Hour and Minute setters this raises no
        // ValueChanged.
        _hour = System.Math.Clamp(hour, 0, _maxHour);
        _minute = System.Math.Clamp(minute, 0, 59);
        Render();
    }

    /// <summary>Puts keyboard focus on the time entry.</summary>
    public void FocusEntry() => _entry.Focus();

    // Accepts digits (Latin and Arabic-Indic) and time separators; parsing and clamping happen on
    // commit, and anything that is not a valid time reverts to the current value.
    private void OnTextInput(object? sender, TextInputEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Text)) return;
        foreach (char c in e.Text)
        {
            // Uses the same digit set as NumberSpinner, plus ':', '.' and the Arabic comma '،' as
            // hour–minute separators.
            bool digit = (c >= '0' && c <= '9') || (c >= '٠' && c <= '٩') || (c >= '۰' && c <= '۹');
            bool separator = c == ':' || c == '.' || c == '،';
            if (!digit && !separator) { e.Handled = true; return; }
        }
    }

    private void OnEntryKeyDown(object? sender, KeyEventArgs e)
    {
        // Up and Down step the hour, while PageUp and PageDown step the minute.
        switch (e.Key)
        {
            case Key.Enter:
                CommitTypedText();
                e.Handled = true;
                break;
            case Key.Up:
                StepHour(1);
                e.Handled = true;
                break;
            case Key.Down:
                StepHour(-1);
                e.Handled = true;
                break;
            case Key.PageUp:
                StepMinute(1);
                e.Handled = true;
                break;
            case Key.PageDown:
                StepMinute(-1);
                e.Handled = true;
                break;
        }
    }

    private void CommitTypedText()
    {
        // TimeEntry.TryParse receives _maxHour as the hour limit.
        if (TimeEntry.TryParse(_entry.Text, _maxHour, out int hour, out int minute))
        {
            // In 12-hour mode, a typed hour up to 12 is placed in the half of the day already
            // shown. With the value at 14:00, typing 3:15 stores 15:15 and typing 12:00 stores 12.
            // Before noon, 12:00 stores 0. Typed hours of 13 and above are kept as 24-hour values.
            if (ShowTwelveHour && hour <= 12)
            {
                bool isPm = _hour >= 12;
                hour = hour == 12 ? (isPm ? 12 : 0) : (isPm ? hour + 12 : hour);
            }
            // Both fields are written together, so one commit raises at most one ValueChanged even
            // when hour and minute both change.
            bool changed = hour != _hour || minute != _minute;
            _hour = hour;
            _minute = minute;
            Render();
            if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            Render(); // revert to the current value
        }
    }

    private void StepHour(int delta)
    {
        CommitTypedText();
        // Hours wrap between 0 and MaxHour: with MaxHour 24, stepping up from 24 gives 0 and
        // stepping down from 0 gives 24.
        int next = _hour + delta;
        if (next < 0) next = _maxHour;
        if (next > _maxHour) next = 0;
        Hour = next;
    }

    private void StepMinute(int delta)
    {
        CommitTypedText();
        // A MinuteStep below 1 counts as 1.
        int next = _minute + delta * System.Math.Max(1, MinuteStep);
        // The downward wrap stays in the same hour: at minute 0 with a step of 5, next is -5 and
        // becomes 60 - 65 % 60 = 55.
        if (next < 0) { next = 60 - (60 - next) % 60; }
        // The upward wrap carries into the hour. At 10:55 with a step of 10, next is 65 and
        // becomes 5. StepHour moves the hour to 11 before the minute is set, giving 11:05, and
        // ValueChanged is raised once for each part.
        if (next > 59) { next %= 60; StepHour(1); }
        Minute = next;
    }

    private static Button Up(Action action, string tip) => SpinButton("▲", action, tip);
    private static Button Down(Action action, string tip) => SpinButton("▼", action, tip);

    /// <summary>
    /// Shared builder for the ▲ and ▼ buttons; the Up and Down callers supply the tooltip and the
    /// click action.
    /// </summary>
    private static Button SpinButton(string glyph, Action action, string tip)
    {
        var button = new Button
        {
            Content = glyph,
            Width = 26,
            Height = 30,
            Padding = new Thickness(0),
            FontSize = 14
        };
        button.Classes.Add("spinBtn");
        ToolTip.SetTip(button, tip);
        button.Click += (_, _) => action();
        return button;
    }

    /// <summary>
    /// The label sits above a left-to-right row of the up and down buttons, so the arrows keep
    /// their order inside an RTL layout.
    /// </summary>
    private static Control BuildGroup(TextBlock label, Button up, Button down)
    {
        var half = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight,
            Spacing = 6,
            Children = { up, down }
        };
        return new StackPanel { Orientation = Orientation.Vertical, Spacing = 3, HorizontalAlignment = HorizontalAlignment.Center, Children = { label, half } };
    }

    private void Render()
    {
        // ShowTwelveHour is read again on each render, so a change to TimeFormat.Use24Hour appears
        // on the next render. The suffix button is hidden outside 12-hour mode.
        bool twelve = ShowTwelveHour;
        _suffixBtn.IsVisible = twelve;
        if (twelve)
        {
            // Hours map to 1–12, with ص before noon and م from noon on: hour 0 at minute 5 shows
            // 12:05 ص, and hour 13 shows 1 with م.
            int display = _hour % 12;
            if (display == 0) display = 12;
            _suffixBtn.Content = _hour < 12 ? "ص" : "م";
            string twelveHourText = $"{display}:{_minute:00}";
            // The text is replaced only when it differs from the expected string.
            if (_entry.Text != twelveHourText) _entry.Text = twelveHourText;
            return;
        }
        // All other cases, including hours past 23, use TimeEntry.Format.
        string expected = TimeEntry.Format(_hour, _minute);
        if (_entry.Text != expected) _entry.Text = expected;
    }

    private void ToggleSuffix()
    {
        CommitTypedText();
        // Adds 12 hours modulo 24, so 9 becomes 21, 21 becomes 9 and 12 becomes 0. Pending typed
        // text is committed first.
        Hour = (_hour + 12) % 24;
    }
}
