/*
 * Entry point. An installer run started by SelfUpdater does its file swap and exits before any UI;
 * otherwise the command line sets the capture folder and the dry-run switch, and the Avalonia
 * desktop lifetime starts App.
 *   --capture <folder>  save a picture of every tab into the folder, then exit
 *   --dry-run           never power off or change the display; report what would happen
 *   --install <target> <pid>  used by SelfUpdater only
 */
using System;
using Avalonia;
using SolteBex.Services;

namespace SolteBex;

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        if (SelfUpdater.IsInstallRun(args))
            return SelfUpdater.RunInstall(args[1], int.TryParse(args[2], out var pid) ? pid : 0);

        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--capture" && i + 1 < args.Length) AppRuntime.CaptureDir = args[++i];
            else if (args[i] == "--dry-run") AppRuntime.DryRunShutdown = true;
        }

        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}
