/*
 * Clock tab and settings: what the settings window changes is kept across a restart, a dragged
 * clock keeps its place, a broken accent or theme is repaired on load, and defaults restore; the
 * main window keeps its size through the tray and its size and place across a restart; an
 * imported face reuses a file with the same bytes, else is copied under a free name, and a
 * missing or unsupported file is refused.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using SolteBex.Models;
using SolteBex.Services;
using Xunit;

namespace SolteBex.Tests;

public class SettingsTests
{
    [AvaloniaFact]
    public void Settings_survive_a_restart_and_bad_look_values_are_repaired()
    {
        var settings = SettingsService.Load();
        settings.Theme = "day";
        settings.Accent = "#4C8DFF";
        settings.ClockFace = "roman";
        settings.Use24Hour = true;
        settings.ClockScale = 1.15;
        settings.ClockAnalogX = 0.2;
        App.SaveAndApply(settings);

        var again = SettingsService.Load();
        Assert.Equal(("day", "#4C8DFF", "roman", true, 1.15, 0.2),
            (again.Theme, again.Accent, again.ClockFace, again.Use24Hour, again.ClockScale, again.ClockAnalogX));
        Assert.True(TimeFormat.Use24Hour);

        again.ResetClockLayout();
        Assert.Equal(ClockLayout.DefaultAnalogX, again.ClockAnalogX);

        again.Accent = "17BFA3";
        again.Theme = " ";
        SettingsService.Save(again);
        var repaired = SettingsService.Load();
        Assert.Equal(("#17BFA3", "night", "roman"), (repaired.Accent, repaired.Theme, repaired.ClockFace));

        var defaults = AppSettings.CreateDefault();
        SettingsService.Save(defaults);
        App.SaveAndApply(defaults);
    }

    [AvaloniaFact]
    public void Window_keeps_its_size_through_the_tray_and_its_size_and_place_across_a_restart()
    {
        var window = new MainWindow();
        var tray = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items;
        window.Show();
        window.Width = 1000;
        window.Height = 700;
        window.Position = new PixelPoint(120, 80);
        Dispatcher.UIThread.RunJobs();
        window.Close(); // hides to the tray
        ((INativeMenuItemExporterEventsImplBridge)tray[0]).RaiseClicked();
        Assert.Equal((true, 1000.0), (window.IsVisible, window.Width));
        ((INativeMenuItemExporterEventsImplBridge)tray[1]).RaiseClicked();

        var again = new MainWindow();
        var againTray = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items;
        again.Show();
        Assert.Equal((1000.0, 700.0, new PixelPoint(120, 80)), (again.Width, again.Height, again.Position));
        // Maximized, hidden to the tray, then exited from there: it starts maximized.
        again.WindowState = WindowState.Maximized;
        again.Close();
        ((INativeMenuItemExporterEventsImplBridge)againTray[1]).RaiseClicked();

        var third = new MainWindow();
        var thirdTray = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items;
        third.Show();
        Assert.Equal(WindowState.Maximized, third.WindowState);
        ((INativeMenuItemExporterEventsImplBridge)thirdTray[1]).RaiseClicked();
    }

    [AvaloniaFact]
    public void Face_import_copies_under_a_free_name_and_refuses_bad_files()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var picture = Path.Combine(dir, "sun.png");
        File.WriteAllBytes(picture, [1, 2, 3]);
        var first = FaceLibrary.Import(picture);
        Assert.Equal(("sun.png", true), (first.File, first.Copied));
        Assert.Equal("sun.png", FaceLibrary.Import(picture).File);

        File.WriteAllBytes(picture, [4, 5]);
        Assert.Equal("sun (2).png", FaceLibrary.Import(picture).File);

        var text = Path.Combine(dir, "notes.txt");
        File.WriteAllText(text, "x");
        Assert.Equal("صيغة الصورة غير مدعومة. استخدم PNG أو JPG أو BMP.", FaceLibrary.Import(text).Problem);
        Assert.Equal("الصورة غير موجودة.", FaceLibrary.Import(Path.Combine(dir, "gone.png")).Problem);
    }
}
