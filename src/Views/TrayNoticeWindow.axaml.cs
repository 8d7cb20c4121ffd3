/*
 * Shows a borderless tray notice, moves it near the bottom-right of the working area once it
 * opens, and closes it after six seconds.
 */
using System;
using Avalonia.Controls;
using Avalonia.Threading;

namespace SolteBex.Views;

/// <summary>
/// The small notice explaining that the program keeps running in the tray and
/// how to bring it back / quit. Sits just above the bottom-right corner of the
/// working area and closes itself after a few seconds.
/// </summary>
public partial class TrayNoticeWindow : Window
{
    public TrayNoticeWindow()
    {
        InitializeComponent();
        Opened += OnOpened;
    }
    private void OnOpened(object? sender, EventArgs e)
    {
        // Positioning errors are ignored so the close timer below still starts.
        try
        {
            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen != null)
            {
                var wa = screen.WorkingArea;
                // Width and height are scaled to pixels (380 at 1.25 scaling gives 475, so x =
                // right − 475 − 24); height falls back to 150 while Bounds is still empty.
                Position = new Avalonia.PixelPoint(wa.Right - (int)(Width * screen.Scaling) - 24, wa.Bottom - (int)((Bounds.Height > 0 ? Bounds.Height : 150) * screen.Scaling) - 24);
            }
        }
        catch { }
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
        timer.Tick += (_, _) => { timer.Stop(); Close(); };
        timer.Start();
    }
}
