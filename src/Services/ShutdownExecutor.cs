/*
 * Turns a ShutdownMode into a shutdown or rundll32 command, runs it hidden and returns a
 * ShutdownRunResult whose outcome is DryRun, Started or Failed. BuildInvocation is the single
 * source of the command, so BuildCommandLine and Execute show and run the same thing. When the
 * process finishes in time, its exit code and captured output go through DescribeExit to an Arabic
 * sentence. A process still running after the wait counts as started. Every path in Execute logs
 * through AppRuntime.Log, and the out-parameter overload flattens the result to a message and a
 * bool.
 */
using System.Diagnostics;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>The outcome of running (or skipping) one shutdown command.</summary>
/// <remarks><see cref="Ok"/> is derived from <see cref="Outcome"/>: only
/// <see cref="ShutdownOutcome.Started"/> is a success.</remarks>
public record ShutdownRunResult(
    ShutdownOutcome Outcome,
    int? ExitCode,
    string Message,
    string Raw = "")
{
    /// <summary>
    /// DryRun is not a success, so a skipped command reports Ok as false.
    /// </summary>
    public bool Ok => Outcome == ShutdownOutcome.Started;
}

/// <summary>
/// Runs the actual Windows shutdown command for a <see cref="ShutdownMode"/>.
///
/// The process is launched hidden (no console window) and its output is
/// captured, so a failure reports the real Windows reason instead of vanishing.
/// That exit code is what tells a successful request apart from one Windows
/// refused.
///
/// Nothing is launched outside Windows or in dry-run. Kept Avalonia-free:
/// the UI decides what to say from the returned message.
/// </summary>
public static class ShutdownExecutor
{
    // Process exit codes Windows reports for a refused request. Named rather than
    // buried as magic numbers in the switch.
    public const int AccessDenied = 5;      // ERROR_ACCESS_DENIED
    public const int FileNotFound = 2;      // ERROR_FILE_NOT_FOUND
    public const int AlreadyInProgress = 1115; // ERROR_SHUTDOWN_IN_PROGRESS
    public const int AlreadyScheduled = 1190;  // ERROR_SHUTDOWN_IS_SCHEDULED
    /// <summary>
    /// Once this many milliseconds pass, Execute stops waiting and reports Started with no exit
    /// code.
    /// </summary>
    public const int WaitMilliseconds = 10000; // how long shutdown.exe gets to report

    /// <summary>The file name and argument string for a mode, without launching.</summary>
    public static (string File, string Args) BuildInvocation(ShutdownMode mode) => mode switch
    {
        ShutdownMode.Force     => ("shutdown", "/s /f /t 0"),
        ShutdownMode.Sleep     => ("rundll32.exe", "powrprof.dll,SetSuspendState 0,1,0"),
        // The system must have hibernation enabled for this to succeed.
        ShutdownMode.Hibernate => ("shutdown", "/h"),
        _                      => ("shutdown", "/s /t 0"),
    };

    /// <summary>Human-readable command line for a mode (same string on every path).</summary>
    public static string BuildCommandLine(ShutdownMode mode)
    {
        // For example, ShutdownMode.Force gives "shutdown /s /f /t 0"; any mode not matched in
        // BuildInvocation gets the plain "/s /t 0" shutdown.
        var (file, args) = BuildInvocation(mode);
        return $"{file} {args}";
    }

    /// <summary>The Arabic phrase for what a mode does, for log and result messages.</summary>
    public static string ActionPhrase(ShutdownMode mode) => mode switch
    {
        ShutdownMode.Sleep     => "دخول الكمبيوتر في وضع السكون",
        ShutdownMode.Hibernate => "إسبات الكمبيوتر",
        ShutdownMode.Force     => "إغلاق الكمبيوتر الإجباري",
        _                      => "إغلاق الكمبيوتر",
    };

    /// <summary>Maps an exit code (and shutdown.exe's own message) to an Arabic sentence.</summary>
    public static string DescribeExit(int exitCode, string raw, ShutdownMode mode)
    {
        // Only the fallback case appends Windows' own text; the known codes get a fixed sentence
        // and their raw output is left out.
        var action = ActionPhrase(mode);
        return exitCode switch
        {
            0 => $"تم تنفيذ الأمر: {action}.",
            FileNotFound => "تعذّر تشغيل أمر ويندوز: ملف shutdown غير موجود في هذا النظام.",
            AccessDenied => "ويندوز رفض الأمر: الحساب الحالي لا يملك صلاحية إغلاق الكمبيوتر. " +
                            "شغّل البرنامج بالزر الأيمن ثم «تشغيل كمسؤول»، أو اطلب من مسؤول الجهاز منح حسابك صلاحية «إيقاف تشغيل النظام».",
            AlreadyInProgress => "هناك عملية إغلاق أو إعادة تشغيل جارية بالفعل في ويندوز، فلم يُنفَّذ الأمر الجديد.",
            AlreadyScheduled => "هناك إغلاق مجدول بالفعل في ويندوز. ألغِه أولًا ثم أعد المحاولة.",
            _ => $"فشل تنفيذ الأمر، ورمز الخطأ من ويندوز: {exitCode}" + RawSuffix(raw),
        };
    }

    /// <summary>
    /// Empty or whitespace output adds nothing; otherwise the trimmed text goes on a new line after
    /// a label.
    /// </summary>
    public static string RawSuffix(string raw) =>
        string.IsNullOrWhiteSpace(raw) ? "" : Environment.NewLine + "رسالة ويندوز: " + raw.Trim();

    /// <summary>True when a real shutdown/sleep/hibernate may be launched here (Windows, not dry-run).</summary>
    public static bool CanRunHere => OperatingSystem.IsWindows() && !AppRuntime.DryRunShutdown;

    /// <summary>
    /// Runs the command for <paramref name="mode"/> and reports what happened.
    /// </summary>
    public static ShutdownRunResult Execute(ShutdownMode mode)
    {
        var commandLine = BuildCommandLine(mode);

        // The skip is reported as DryRun with no exit code, and the note names the command so the
        // user sees what would have run.
        if (!CanRunHere)
        {
            var note = OperatingSystem.IsWindows()
                ? "وضع التجربة: تم إيقاف تنفيذ الأمر (" + commandLine + ")"
                : "تم تجاهل الأمر خارج ويندوز (" + commandLine + ")";
            AppRuntime.Log("shutdown skipped: " + note);
            return new ShutdownRunResult(ShutdownOutcome.DryRun, null, note);
        }

        try
        {
            var (file, args) = BuildInvocation(mode);

            var startInfo = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,   // required to redirect output and to hide the window
                CreateNoWindow = true,     // no console flash or command line on screen
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using var process = Process.Start(startInfo);
            // Process.Start can return null instead of throwing, and that case is reported as
            // Failed with no exit code.
            if (process is null)
            {
                var msg = "فشل تنفيذ الأمر: لم يبدأ تشغيل " + commandLine;
                AppRuntime.Log(msg);
                return new ShutdownRunResult(ShutdownOutcome.Failed, null, msg);
            }

            // Read both streams concurrently so a full pipe cannot stall the process.
            var stdoutTask = process.StandardOutput.ReadToEndAsync();
            var stderrTask = process.StandardError.ReadToEndAsync();

            if (!process.WaitForExit(WaitMilliseconds))
            {
                // Still running after the wait: the request is treated as accepted.
                var msg = "تم إرسال الأمر إلى ويندوز وهو ينفّذه الآن: " + commandLine;
                AppRuntime.Log("shutdown still running: " + commandLine);
                return new ShutdownRunResult(ShutdownOutcome.Started, null, msg);
            }

            // Output is collected only after the process has exited, and each stream gets up to
            // one more second. A stream that is not done in time, or that throws, leaves raw
            // without its text instead of failing the call.
            var raw = "";
            try
            {
                if (stdoutTask.Wait(1000)) raw = stdoutTask.Result;
                if (stderrTask.Wait(1000)) raw = (raw + " " + stderrTask.Result).Trim();
            }
            catch { }

            var exitCode = process.ExitCode;
            var message = DescribeExit(exitCode, raw, mode);
            // Exit code 0 is the only finished case counted as Started; any other code, including
            // the named refusals, is Failed.
            var result = new ShutdownRunResult(exitCode == 0 ? ShutdownOutcome.Started : ShutdownOutcome.Failed,
                                               exitCode, message, raw);
            AppRuntime.Log($"shutdown exit {exitCode} for {commandLine}: {message} | raw: {raw}");
            return result;
        }
        catch (Exception ex)
        {
            // Exceptions from starting or waiting for the process end here as Failed with no exit
            // code.
            var msg = "فشل تنفيذ الأمر: " + ex.Message;
            AppRuntime.Log(msg);
            return new ShutdownRunResult(ShutdownOutcome.Failed, null, msg);
        }
    }

    /// <summary>
    /// Back-compat string shim over <see cref="Execute(ShutdownMode)"/>.
    /// </summary>
    public static bool Execute(ShutdownMode mode, out string message)
    {
        // Because Ok is false for DryRun, this overload returns false and gives the dry-run note
        // as the message.
        var result = Execute(mode);
        message = result.Message;
        return result.Ok;
    }
}
