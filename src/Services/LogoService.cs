/*
 * Loads the app's logo, title-bar wordmark and window icon. A logo.png or logo-header.png next to
 * the executable takes precedence over the embedded asset. TryGet caches its result behind a
 * loaded flag, and Reload clears that flag. The icon is cached only once it has loaded
 * successfully.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SolteBex.Services;

public static class LogoService
{
    /// <summary>logo.png next to the EXE overrides the embedded logo.</summary>
    public static string LogoPath => Path.Combine(AppContext.BaseDirectory, "logo.png");

    public static bool LogoExists => File.Exists(LogoPath);

    static Bitmap? _cached;
    static bool _loaded;

    public static Bitmap? TryGet()
    {
        // The flag is set before loading, so a logo that failed to load stays null until Reload is
        // called.
        if (_loaded)
        {
            return _cached;
        }
        _loaded = true;

        try
        {
            // If the external file exists but cannot be decoded, the error is logged and the
            // embedded logo is used instead.
            if (File.Exists(LogoPath))
            {
                _cached = new Bitmap(LogoPath);
                return _cached;
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("external logo failed: " + ex.Message);
        }

        try
        {
            using var stream = AssetLoader.Open(EmbeddedLogo);
            _cached = new Bitmap(stream);
        }
        catch (Exception ex)
        {
            AppRuntime.Log("embedded logo failed: " + ex.Message);
            _cached = null;
        }
        return _cached;
    }

    /// <summary>Wordmark for the title bar.</summary>
    public static Bitmap? Header()
    {
        var wordmark = Path.Combine(AppContext.BaseDirectory, "logo-header.png");
        try
        {
            // The wordmark is not cached, so each call decodes the file again. Without the file,
            // Header falls back to the same cached logo that TryGet returns.
            if (File.Exists(wordmark))
            {
                return new Bitmap(wordmark);
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("header logo file failed: " + ex.Message);
        }
        return TryGet();
    }

    static WindowIcon? _icon;

    public static WindowIcon? Icon()
    {
        // A failed load leaves the icon null, so the next call tries again.
        if (_icon is not null)
        {
            return _icon;
        }

        try
        {
            using var stream = AssetLoader.Open(EmbeddedIcon);
            _icon = new WindowIcon(stream);
        }
        catch (Exception ex)
        {
            AppRuntime.Log("window icon failed: " + ex.Message);
        }
        return _icon;
    }

    /// <summary>Drop the cached logo so a replaced logo.png is re-read.</summary>
    public static Bitmap? Reload()
    {
        // Both fields are cleared so that TryGet reads the disk again and picks up a replaced or
        // removed logo.png.
        _cached = null;
        _loaded = false;
        return TryGet();
    }

    static readonly Uri EmbeddedLogo = new("avares://AldaRix/Assets/logo.png");
    static readonly Uri EmbeddedIcon = new("avares://AldaRix/Assets/app.ico");
}
