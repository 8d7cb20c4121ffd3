/*
 * Keeps an analog clock and a digital time block on a canvas, sizes them from the canvas bounds
 * and a scale setting, and lets the user drag either one with the left button. ApplySettings
 * stores the settings and re-lays out; LayoutStage places both controls from the stored positions
 * through ClockLayout. The three pointer handlers share the drag fields. On release the final spot
 * is written back into the settings and LayoutChanged is raised. Update refills the time and date
 * texts on each call.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using SolteBex.Controls;
using SolteBex.Models;
using SolteBex.Services;
using AvPoint = Avalonia.Point;

namespace SolteBex.Views;

public partial class ClockView : UserControl
{
    private static readonly System.Globalization.UmAlQuraCalendar Hijri = new();
    /// <summary>
    /// Defaults until ApplySettings runs; SavePosition writes drag results into whatever object is
    /// held here.
    /// </summary>
    private AppSettings _settings = new();

    public event EventHandler? LayoutChanged;

    private bool _dragging;
    private Control? _dragTarget;
    private AvPoint _dragStart;
    private double _startLeft;
    private double _startTop;

    public ClockView()
    {
        InitializeComponent();
        ClockFace.PointerPressed += OnPointerPressed;
        ClockFace.PointerMoved += OnPointerMoved;
        ClockFace.PointerReleased += OnPointerReleased;
        DigitalHost.PointerPressed += OnPointerPressed;
        DigitalHost.PointerMoved += OnPointerMoved;
        DigitalHost.PointerReleased += OnPointerReleased;
        var cursor = new Cursor(StandardCursorType.SizeAll);
        ClockFace.Cursor = cursor;
        DigitalHost.Cursor = cursor;
        // Layout is skipped during a drag because LayoutStage would reset the control to its
        // stored spot, which only changes on release.
        StageCanvas.SizeChanged += (_, _) => { if (!_dragging) LayoutStage(); };
        DigitalHost.SizeChanged += (_, _) => { if (!_dragging) LayoutStage(); };
    }

    public void ApplySettings(AppSettings settings)
    {
        _settings = settings;
        ClockFace.LoadFace(settings.ClockFace);
        ClockFace.ShowSeconds = settings.ShowSeconds;
        ClockFace.AccentColor = ThemeService.SafeColor(settings.Accent, "#17BFA3");
        ClockFace.IsLightFace = ThemeService.IsLight(settings.Theme);
        ApplyClockSize();
        HijriText.IsVisible = settings.ShowHijri;
        LayoutStage();
    }

    private void ApplyClockSize()
    {
        var b = StageCanvas.Bounds;
        // The shorter canvas side times 0.62 and the scale, clamped to 170–720. For a 1000x600
        // canvas at scale 1: 600*0.62 = 372. Before the first layout, bounds are zero and 1120x620
        // is used instead, giving 384.4.
        var size = Math.Clamp(Math.Min(b.Width > 0 ? b.Width : 1120, b.Height > 0 ? b.Height : 620) * 0.62 * _settings.ClockScale, 170, 720);
        ClockFace.Width = Math.Round(size);
        ClockFace.Height = Math.Round(size);
        DigitalText.FontSize = Math.Clamp(size * 0.17, 24, 110);
        DateText.FontSize = Math.Clamp(size * 0.055, 12, 30);
        HijriText.FontSize = Math.Clamp(size * 0.040, 10, 22);
    }

    public void LayoutStage()
    {
        var stage = StageCanvas.Bounds;
        // A stage with no size yet would place both clocks against zero bounds, so nothing is
        // placed until it has one.
        if (stage.Width <= 0 || stage.Height <= 0) return;

        ApplyClockSize();

        var analogSize = SizeOf(ClockFace);
        // The same margin is passed to ClampTopLeft during drags, so resting and dragged positions use
        // one bound.
        var (ax, ay) = ClockLayout.Place(_settings.ClockAnalogX, _settings.ClockAnalogY, stage.Width, stage.Height, analogSize.Width, analogSize.Height, ClockLayout.Margin);
        Canvas.SetLeft(ClockFace, ax);
        Canvas.SetTop(ClockFace, ay);

        var digitalSize = SizeOf(DigitalHost);
        var (dx, dy) = ClockLayout.Place(_settings.ClockDigitalX, _settings.ClockDigitalY, stage.Width, stage.Height, digitalSize.Width, digitalSize.Height, ClockLayout.Margin);
        Canvas.SetLeft(DigitalHost, dx);
        Canvas.SetTop(DigitalHost, dy);
    }

    public void Update(DateTime now)
    {
        ClockFace.Time = now;
        DigitalText.Text = FormatTime(now);
        DateText.Text = $"{ArabicText.DayName(now.DayOfWeek)} {now.Day} {ArabicText.MonthName(now.Month)} {now.Year}";
        // Cleared when hidden, so stale Hijri text never shows if the setting is turned back on
        // before the next update.
        HijriText.Text = _settings.ShowHijri ? BuildHijri(now) : "";
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control target) return;
        var pt = e.GetCurrentPoint(StageCanvas);
        if (!pt.Properties.IsLeftButtonPressed) return;
        _dragTarget = target;
        _dragging = true;
        _dragStart = pt.Position;
        // Canvas.GetLeft gives NaN for a control never placed, so NaN is treated as 0.
        _startLeft = Canvas.GetLeft(target);
        _startTop = Canvas.GetTop(target);
        if (double.IsNaN(_startLeft)) _startLeft = 0;
        if (double.IsNaN(_startTop)) _startTop = 0;
        // Capture keeps move and release events coming to this control even if the pointer leaves
        // it.
        e.Pointer.Capture(target);
        e.Handled = true;
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // The sender check keeps the other clock from moving the dragged one.
        if (!_dragging || _dragTarget == null || sender != _dragTarget) return;
        var pos = e.GetPosition(StageCanvas);
        var size = SizeOf(_dragTarget);
        // New spot is the start offset plus the pointer's travel since the press: left 100,
        // pressed at x 300, now at x 350 gives 150 before clamping.
        var (clampedL, clampedT) = ClockLayout.ClampTopLeft(
            _startLeft + (pos.X - _dragStart.X),
            _startTop + (pos.Y - _dragStart.Y),
            StageCanvas.Bounds.Width, StageCanvas.Bounds.Height,
            size.Width, size.Height, ClockLayout.Margin);
        Canvas.SetLeft(_dragTarget, clampedL);
        Canvas.SetTop(_dragTarget, clampedT);
        e.Handled = true;
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (!_dragging || _dragTarget == null) return;
        // Kept before the fields are cleared so the finished control can still be saved.
        var finished = _dragTarget;
        _dragging = false;
        _dragTarget = null;
        e.Pointer.Capture(null);
        e.Handled = true;
        SavePosition(finished);
        // Raised even when SavePosition returned early on a zero-size stage.
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SavePosition(Control target)
    {
        var stage = StageCanvas.Bounds;
        if (stage.Width <= 0 || stage.Height <= 0) return;
        var size = SizeOf(target);
        var (nx, ny) = ClockLayout.Normalize(Canvas.GetLeft(target), Canvas.GetTop(target), stage.Width, stage.Height, size.Width, size.Height);
        // Any control other than ClockFace is stored as the digital position; only the two
        // controls are wired to these handlers.
        if (target == ClockFace)
        {
            _settings.ClockAnalogX = nx;
            _settings.ClockAnalogY = ny;
        }
        else
        {
            _settings.ClockDigitalX = nx;
            _settings.ClockDigitalY = ny;
        }
    }

    private static Avalonia.Size SizeOf(Control control)
    {
        // Fallback order: laid-out bounds, explicit Width/Height, measured size, then 240x110.
        if (control.Bounds.Width > 0 && control.Bounds.Height > 0) return control.Bounds.Size;
        if (!double.IsNaN(control.Width) && !double.IsNaN(control.Height)) return new Avalonia.Size(control.Width, control.Height);
        var desired = control.DesiredSize;
        return new Avalonia.Size(desired.Width > 0 ? desired.Width : 240, desired.Height > 0 ? desired.Height : 110);
    }

    private string FormatTime(DateTime now)
    {
        if (_settings.Use24Hour)
            return now.ToString(_settings.ShowSeconds ? "HH:mm:ss" : "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        // Hours 0–11 take the first suffix, 12–23 the second.
        var suffix = now.Hour < 12 ? " ص" : " م";
        var h = now.Hour % 12;
        // Hour 0 shows as 12 and 13 as 1.
        if (h == 0) h = 12;
        return _settings.ShowSeconds ? $"{h}:{now.Minute:00}:{now.Second:00}{suffix}" : $"{h}:{now.Minute:00}{suffix}";
    }

    private static string BuildHijri(DateTime now)
    {
        try
        {
            // UmAlQuraCalendar throws for dates outside its supported range; the catch then leaves
            // the line empty.
            var year = Hijri.GetYear(now);
            var month = Hijri.GetMonth(now);
            var day = Hijri.GetDayOfMonth(now);
            // Month is clamped to a 0–11 index into the name list.
            return $"التاريخ الهجري: {day} {ArabicText.HijriMonths[Math.Clamp(month - 1, 0, 11)]} {year} هـ";
        }
        catch { return ""; }
    }
}
