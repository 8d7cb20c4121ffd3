/*
 * Starts the program's own App on Avalonia's headless platform for the view tests, and points the
 * data folder at a fresh temporary folder so no test touches the user's files.
 */
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(SolteBex.Tests.TestApp))]

namespace SolteBex.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        var home = Path.Combine(Path.GetTempPath(), "aldarix-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        return AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
