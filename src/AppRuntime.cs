/*
 * Appends timestamped lines to soltebex.log in the temp folder and holds two static flags.
 */
namespace SolteBex;

public static class AppRuntime
{
    public static string? CaptureDir;

    public static bool DryRunShutdown;

    public static void Log(string message)
    {
        // Write errors are swallowed, so Log never throws.
        try
        {
            System.IO.File.AppendAllText(
                System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soltebex.log"),
                $"{System.DateTime.Now:HH:mm:ss} {message}{System.Environment.NewLine}");
        }
        catch { }
    }
}
