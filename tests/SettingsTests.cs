/*
 * Clock tab and settings: what the settings window changes is kept across a restart, a dragged
 * clock keeps its place, a broken accent or theme is repaired on load, and defaults restore; an
 * imported face reuses a file with the same bytes, else is copied under a free name, and a
 * missing or unsupported file is refused.
 */
using Avalonia.Headless.XUnit;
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
