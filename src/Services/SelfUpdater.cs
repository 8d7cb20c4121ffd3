/*
 * Hands an update to a second process that installs it. StartInstall runs in the live app and
 * launches the downloaded file with the install flag, the installed path and its own process id;
 * the caller must then close the app. The new process is recognised by IsInstallRun and calls
 * RunInstall, which waits for the old process, copies itself over the installed file and starts
 * it. Both sides append to the same log file in the temp folder.
 */
using System.Diagnostics;

namespace SolteBex.Services;

/// <summary>
/// Replaces the running executable with a downloaded file and relaunches it.
///
/// A running .exe cannot overwrite itself, so the swap is done by a second
/// copy of the new file: it waits for this process to close, copies the file
/// over the installed one, starts it, and exits. That second process is the
/// same executable re-run with <c>--install</c>, so nothing extra ships.
/// </summary>
public static class SelfUpdater
{
    public const string InstallFlag = "--install";

    /// <summary>Where the update trail is written.</summary>
    public static string LogPath =>
        Path.Combine(Path.GetTempPath(), "fenvanex-update.log");

    /// <summary>
    /// Each call appends one timestamped line, and any failure to write is swallowed so logging can
    /// never break an update.
    /// </summary>
    public static void Log(string message)
    {
        try
        {
            File.AppendAllText(
                LogPath,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {message}{Environment.NewLine}");
        }
        catch
        {
        }
    }

    /// <summary>True when this process was started by a running update.</summary>
    public static bool IsInstallRun(string[] args) =>
        args.Length >= 3 && string.Equals(args[0], InstallFlag, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Starts the swap and returns true; the caller must then close the app.
    /// </summary>
    public static bool StartInstall(string newExePath, string currentExePath, out string message)
    {
        message = "";
        if (!File.Exists(newExePath))
        {
            message = "ملف التحديث غير موجود";
            return false;
        }

        try
        {
            var pid = Environment.ProcessId;
            // Builds exactly three arguments in the order IsInstallRun expects: the flag, the
            // target path in quotes so spaces survive, and this process id.
            var args = $"{InstallFlag} \"{currentExePath}\" {pid}";

            Log("starting installer: " + newExePath + " " + args);

            Process.Start(new ProcessStartInfo(newExePath, args)
            {
                UseShellExecute = false
            });

            message = "جارٍ إغلاق البرنامج وتثبيت النسخة الجديدة...";
            return true;
        }
        catch (Exception ex)
        {
            Log("start installer failed: " + ex);
            message = "تعذّر تشغيل المثبّت: " + ex.Message;
            return false;
        }
    }

    /// <summary>Run in the short-lived installer copy. Returns an exit code.</summary>
    public static int RunInstall(string targetPath, int oldProcessId)
    {
        // Environment.ProcessPath can be null; the empty string then fails the check below and the
        // run ends with exit code 2.
        var selfPath = Environment.ProcessPath ?? "";
        Log($"install run: self={selfPath} target={targetPath} oldPid={oldProcessId}");

        if (string.IsNullOrWhiteSpace(selfPath) || !File.Exists(selfPath))
        {
            Log("install failed: cannot locate own executable");
            return 2;
        }

        // Wait for the old process to let go of the file; after 90 seconds
        // the replacement is attempted anyway.
        if (!WaitForExit(oldProcessId, TimeSpan.FromSeconds(90)))
            Log("warning: old process still running after 90s, will still try to replace");

        // Up to 20 copies are tried, with half a second between failures (about ten seconds of
        // waiting), so a target still locked for a moment can still be replaced. Exit code 0 means
        // copied and started; 3 means every attempt failed.
        for (var attempt = 1; attempt <= 20; attempt++)
        {
            try
            {
                File.Copy(selfPath, targetPath, overwrite: true);
                Log($"copied over target on attempt {attempt}");

                Process.Start(new ProcessStartInfo(targetPath)
                {
                    UseShellExecute = true
                });
                Log("new version started, installer exiting");
                return 0;
            }
            catch (Exception ex)
            {
                Log($"copy attempt {attempt} failed: {ex.Message}");
                Thread.Sleep(500);
            }
        }

        Log("install failed after 20 attempts");
        return 3;
    }

    /// <summary>
    /// Returns true when the process exits within the timeout or cannot be looked up, and false
    /// only when it is still running at the timeout. GetProcessById throws ArgumentException when
    /// no process has that id. The 90-second timeout becomes 90000 ms.
    /// </summary>
    private static bool WaitForExit(int processId, TimeSpan timeout)
    {
        try
        {
            using var proc = Process.GetProcessById(processId);
            return proc.WaitForExit((int)timeout.TotalMilliseconds);
        }
        catch (ArgumentException)
        {
            // Already gone.
            return true;
        }
        catch (Exception ex)
        {
            Log("wait for exit failed: " + ex.Message);
            return true;
        }
    }
}
