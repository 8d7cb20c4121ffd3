/*
 * Maps a theme name to a fixed palette and writes brushes and colours into the running
 * application's resource dictionary under fixed keys, then switches Avalonia's light/dark variant
 * to match. Apply reads the theme and accent from AppSettings. The accent is parsed leniently and
 * tinted darker on the light palette and lighter on dark ones. Every resource write is skipped
 * when no Application is running, and Darken and Lighten are the shared channel-mixing helpers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Centralised visual theme. The palette is applied through the application's
/// resource dictionary, so every <c>DynamicResource</c> in the views updates the
/// moment a theme is chosen.
/// </summary>
public static class ThemeService
{
    /// <summary>
    /// IsLight is held as the string "1" or "0", not a bool, and IsLight(theme) compares it against
    /// "1".
    /// </summary>
    public record Palette(
        string Bg,
        string Card,
        string Border,
        string Panel,
        string Text,
        string Muted,
        string AccentInk,
        string IsLight);

    /// <summary>
    /// Any name other than the three listed, null included, gets the last palette, so an unknown
    /// saved theme still yields a full set of colours.
    /// </summary>
    public static Palette For(string theme) => theme switch
    {
        "graphite" => new Palette("#14161A", "#1C2027", "#2E3540", "#232830", "#F0F2F5", "#9AA3B2", "#0B0D10", "0"),
        "ocean" => new Palette("#081726", "#0F2233", "#1D3A52", "#132B3F", "#EAF4FF", "#8FB3CE", "#04121A", "0"),
        "day" => new Palette("#EDF1F7", "#FFFFFF", "#D5DEE9", "#E6ECF4", "#18222E", "#5C6B7F", "#FFFFFF", "1"),
        _ => new Palette("#0B1220", "#16202E", "#25334A", "#1B2738", "#EAF2FB", "#93A6BE", "#04121A", "0"),
    };

    public static bool IsLight(string theme) => For(theme).IsLight == "1";

    public static void Apply(AppSettings settings, Window? window = null)
    {
        var palette = For(settings.Theme);
        // An empty or unparsable accent falls back to #17BFA3 instead of throwing.
        var accent = SafeColor(settings.Accent, "#17BFA3");

        Set("BgBrush", palette.Bg);
        Set("CardBrush", palette.Card);
        Set("CardBorderBrush", palette.Border);
        Set("PanelBrush", palette.Panel);
        Set("TextBrush", palette.Text);
        Set("MutedBrush", palette.Muted);
        Set("AccentInkBrush", palette.AccentInk);
        Set("AccentBrush", accent);
        // The brush and colour forms of the soft accent use the same mix, so the AccentSoftBrush
        // and AccentSoftColor keys carry an identical tint.
        Set("AccentSoftBrush", IsLight(settings.Theme) ? Darken(accent, 0.18) : Lighten(accent, 0.45));

        var panelBase = Color.Parse(palette.Panel);
        SetColor("AccentColor", accent);
        SetColor("AccentSoftColor", IsLight(settings.Theme) ? Darken(accent, 0.18) : Lighten(accent, 0.45));
        // PanelTopColor is the panel base moved 5% toward black on the light palette and 8% toward
        // white otherwise, while PanelBottomColor keeps the base itself.
        SetColor("PanelTopColor", IsLight(settings.Theme) ? Darken(panelBase, 0.05) : Lighten(panelBase, 0.08));
        SetColor("PanelBottomColor", panelBase);

        if (Application.Current is { } app)
        {
            app.RequestedThemeVariant = IsLight(settings.Theme) ? ThemeVariant.Light : ThemeVariant.Dark;
        }

        if (window != null)
        {
            window.Background = new SolidColorBrush(Color.Parse(palette.Bg));
        }
    }

    private static void Set(string key, string hex)
    {
        if (Application.Current == null)
        {
            return;
        }

        Application.Current.Resources[key] = new SolidColorBrush(Color.Parse(hex));
    }

    private static void SetColor(string key, Color color)
    {
        if (Application.Current == null)
        {
            return;
        }

        Application.Current.Resources[key] = color;
    }

    private static void Set(string key, Color color)
    {
        if (Application.Current == null)
        {
            return;
        }

        Application.Current.Resources[key] = new SolidColorBrush(color);
    }

    /// <summary>
    /// Trims the input before parsing, and the fallback is parsed without a guard in the catch, so
    /// the fallback must be a valid colour string.
    /// </summary>
    public static Color SafeColor(string? hex, string fallback)
    {
        try
        {
            return Color.Parse(string.IsNullOrWhiteSpace(hex) ? fallback : hex!.Trim());
        }
        catch
        {
            return Color.Parse(fallback);
        }
    }

    public static Color Darken(Color color, double amount)
    {
        // Scales each channel toward zero and forces alpha to 255. For example, R=200 with amount
        // 0.18 gives round(200×0.82)=164.
        byte Mix(byte c) => (byte)System.Math.Round(c * (1 - amount));
        return Color.FromArgb(255, Mix(color.R), Mix(color.G), Mix(color.B));
    }

    public static Color Lighten(Color color, double amount)
    {
        // Moves each channel toward 255 by the given fraction of the remaining gap. For the
        // default accent #17BFA3 at 0.45, G=191 becomes round(191+64×0.45)=220 and R=23 becomes
        // 127.
        byte Mix(byte c) => (byte)System.Math.Round(c + ((255 - c) * amount));
        return Color.FromArgb(255, Mix(color.R), Mix(color.G), Mix(color.B));
    }
}
