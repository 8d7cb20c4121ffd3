/*
 * The user's settings as kept in settings.json: look (theme, accent, clock face, scale), clock
 * text options, where each clock sits on the clock tab, and the main window's last size and place.
 * The static lists are the choices the settings window offers; their ids are the ones ThemeService
 * and AnalogClock understand.
 */
using SolteBex.Services;

namespace SolteBex.Models;

public class AppSettings
{
    /// <summary>Theme ids with their Arabic names, in the order the settings window shows them.</summary>
    public static readonly IReadOnlyList<(string Id, string Name)> Themes =
    [
        ("night", "ليلي"),
        ("graphite", "رمادي داكن"),
        ("ocean", "محيطي"),
        ("day", "نهاري"),
    ];

    /// <summary>The faces AnalogClock draws itself.</summary>
    public static readonly IReadOnlyList<(string Id, string Name)> ClockFaces =
    [
        ("classic", "كلاسيكي"),
        ("minimal", "بسيط"),
        ("roman", "روماني"),
        ("modern", "عصري"),
    ];

    public static readonly IReadOnlyList<string> AccentPresets =
    [
        "#17BFA3", "#4C8DFF", "#8B5CF6", "#F59E0B", "#EF4444", "#EC4899", "#22C55E",
    ];

    public string Theme { get; set; } = "night";
    public string Accent { get; set; } = "#17BFA3";
    /// <summary>A drawn face id, or the id FaceLibrary gives a picture.</summary>
    public string ClockFace { get; set; } = "classic";
    public bool ShowSeconds { get; set; } = true;
    public bool Use24Hour { get; set; }
    public bool ShowHijri { get; set; } = true;
    public double ClockScale { get; set; } = 1.0;

    /// <summary>Clock centres as fractions of the clock tab (see ClockLayout).</summary>
    public double ClockAnalogX { get; set; } = ClockLayout.DefaultAnalogX;
    public double ClockAnalogY { get; set; } = ClockLayout.DefaultAnalogY;
    public double ClockDigitalX { get; set; } = ClockLayout.DefaultDigitalX;
    public double ClockDigitalY { get; set; } = ClockLayout.DefaultDigitalY;

    /// <summary>Zero until the window has been closed once.</summary>
    public double WindowWidth { get; set; }
    public double WindowHeight { get; set; }
    public int? WindowX { get; set; }
    public int? WindowY { get; set; }
    public bool WindowMaximized { get; set; }

    /// <summary>Set once the notice about closing to the tray has been shown.</summary>
    public bool TrayNoticeShown { get; set; }

    public static AppSettings CreateDefault() => new();

    /// <summary>Puts both clocks back where they start.</summary>
    public void ResetClockLayout()
    {
        ClockAnalogX = ClockLayout.DefaultAnalogX;
        ClockAnalogY = ClockLayout.DefaultAnalogY;
        ClockDigitalX = ClockLayout.DefaultDigitalX;
        ClockDigitalY = ClockLayout.DefaultDigitalY;
    }
}
