/*
 * Loads saved settings after the XAML resources, then applies the theme and sets the static
 * 24-hour switch before the main window is created; SaveAndApply stores new settings and repeats
 * both steps so they take effect immediately.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace SolteBex;

public class App : Application
{
    /// <summary>
    /// Holds defaults until Initialize replaces them with the loaded settings.
    /// </summary>
    public static Models.AppSettings Settings { get; private set; } = new Models.AppSettings();

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        Settings = Services.SettingsService.Load();
        Services.ThemeService.Apply(Settings, null);
        Services.TimeFormat.Use24Hour = Settings.Use24Hour;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Save + apply a change of settings.
    /// </summary>
    public static void SaveAndApply(Models.AppSettings settings)
    {
        Services.SettingsService.Save(settings);
        Services.ThemeService.Apply(settings, null);
        Services.TimeFormat.Use24Hour = settings.Use24Hour;
    }
}
