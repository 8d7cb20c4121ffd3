/*
 * Loads settings.json through StorageService, with a new AppSettings as the fallback, and repairs
 * the look fields before returning it. Save writes the object as it is.
 */
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Persists user settings to settings.json.
/// </summary>
public static class SettingsService
{
    public const string FileName = "settings.json";

    public static AppSettings Load()
    {
        // Besides an empty accent, one such as "17BFA3" without the leading # is also replaced by
        // the default.
        var settings = StorageService.Load(FileName, () => new AppSettings());

        // Hand-edited or older configs may have an empty/invalid colour.
        if (string.IsNullOrWhiteSpace(settings.Accent) || !settings.Accent.StartsWith("#"))
            settings.Accent = "#17BFA3";

        // Same for the other look settings: never fall back to a null theme.
        if (string.IsNullOrWhiteSpace(settings.Theme)) settings.Theme = "night";
        // Each repair touches only its own field, so a valid value in one field is kept when
        // another is reset.
        if (string.IsNullOrWhiteSpace(settings.ClockFace)) settings.ClockFace = "classic";

        return settings;
    }

    /// <summary>
    /// Writes the settings to disk.
    /// </summary>
    public static void Save(AppSettings settings)
    {
        StorageService.Save(FileName, settings);
    }
}
