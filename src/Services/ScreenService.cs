/*
 * Reads and changes the Windows display mode and orientation, and reports each outcome as a
 * ScreenResult or an error string instead of throwing. Read builds a ScreenState from the current
 * device settings plus a normalized mode list. ApplyMode and ApplyRotation take that state as
 * their starting point, so callers read first and apply afterwards. Every public entry point
 * except OpenDisplaySettings checks Supported first, so on other systems or in dry-run no display
 * change is attempted. Return codes are logged and mapped to messages by FromCode or
 * RejectMessage.
 */
using System.Diagnostics;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Display control: change resolution and rotation.
/// Windows only; every other OS, and any attempt to change the display in
/// dry-run, returns a readable message instead of touching the hardware.
/// </summary>
public static class ScreenService
{
    /// <summary>
    /// False off Windows and also when AppRuntime.DryRunShutdown is set, so the same dry-run switch
    /// that stops shutdown commands also blocks display changes.
    /// </summary>
    public static bool Supported => OperatingSystem.IsWindows() && !AppRuntime.DryRunShutdown;

    /// <summary>
    /// Chooses between the two reasons Supported can be false; on Windows the only one left is
    /// dry-run.
    /// </summary>
    public static string UnsupportedMessage =>
        OperatingSystem.IsWindows()
            ? "وضع التجربة: تغيير الشاشة معطّل في هذا التشغيل."
            : "تغيير الشاشة يعمل على ويندوز فقط. البرنامج يعمل الآن على نظام آخر.";

    /// <summary>
    /// On success returns the state with error set to null; on any failure returns null with error
    /// holding the message, and exceptions are also logged.
    /// </summary>
    public static ScreenState? Read(out string? error)
    {
        error = null;
        if (!Supported) { error = UnsupportedMessage; return null; }

        try
        {
            if (!WindowsDisplay.TryReadCurrent(out var dev))
            {
                error = "تعذّر قراءة إعدادات الشاشة الحالية.";
                return null;
            }

            // The mode list comes from a separate enumeration, not from the device read above, and
            // is normalized before it goes into the state that ApplyMode later checks against.
            var modes = DisplayModes.Normalize(WindowsDisplay.EnumerateModes());
            return new ScreenState(
                dev.dmPelsWidth,
                dev.dmPelsHeight,
                dev.dmDisplayFrequency,
                ScreenRotations.FromDmdo(dev.dmDisplayOrientation),
                modes);
        }
        catch (Exception ex)
        {
            error = "تعذّر قراءة إعدادات الشاشة: " + ex.Message;
            AppRuntime.Log("screen read failed: " + ex);
            return null;
        }
    }

    public static ScreenResult ApplyMode(ScreenState state, DisplayMode mode)
    {
        if (!Supported) return new ScreenResult(false, UnsupportedMessage);

        // Only width and height are checked against the listed modes; bits per pixel and frequency
        // are passed on as given.
        if (!DisplayModes.CanApply(state.Modes, mode.Width, mode.Height))
            return new ScreenResult(false, "هذه الدقة غير مدرجة ضمن الدقات التي تدعمها الشاشة.");

        // Keep the current orientation: a plain mode change must not rotate
        // the display, so the DMDO the device is already in goes along.
        var code = WindowsDisplay.Apply(
            mode.Width, mode.Height, mode.BitsPerPixel, mode.Frequency, ScreenRotations.DmdoFlag(state.Rotation));

        // Only a return of 0 counts as success; FromCode turns every other code into a failure
        // message.
        return FromCode(code, $"تم تغيير دقة الشاشة إلى {mode.SizeLabel}");
    }

    public static ScreenResult ApplyRotation(ScreenState state, ScreenRotation target)
    {
        if (!Supported) return new ScreenResult(false, UnsupportedMessage);

        // Asking for the rotation the screen already has succeeds without calling Windows at all.
        if (state.Rotation == target)
            return new ScreenResult(true, "الشاشة على هذا الاتجاه بالفعل.");

        // The width and height sent with the rotation are worked out from the current size and
        // from both the current and the target rotation.
        var (w, h) = ScreenRotations.TargetSize(state.Width, state.Height, state.Rotation, target);
        var (code, verified) = WindowsDisplay.ApplyRotation(w, h, ScreenRotations.DmdoFlag(target));

        // The outcome is decided from the returned code together with the
        // orientation read back after the change, if any.
        return RotationVerdict.Decide(code, target, state.Rotation, verified) switch
        {
            RotationOutcome.Applied =>
                new ScreenResult(true, $"تم تغيير اتجاه الشاشة إلى {ScreenRotations.Label(target)}."),
            RotationOutcome.AlreadyThere =>
                new ScreenResult(true, "الشاشة على هذا الاتجاه بالفعل."),
            RotationOutcome.Rejected =>
                new ScreenResult(false, RejectMessage(code)),
            _ =>
                new ScreenResult(false, "لم تتغيّر الشاشة: تعريف الشاشة على هذا الجهاز لم يستجب لطلب التدوير من البرنامج. يمكنك تجربة التدوير من إعدادات العرض في ويندوز."),
        };
    }

    /// <summary>
    /// The message for a rotation that Windows rejected, by its return code.
    /// </summary>
    private static string RejectMessage(int code) => code switch
    {
        -2 => "بطاقة الشاشة لا تدعم هذا الوضع.",
        -1 => "وضع العرض غير صالح لهذه الشاشة.",
        1  => "ويندوز يحتاج إعادة تشغيل لتطبيق هذا الاتجاه.",
        2  => "فشل تغيير العرض (DISP_CHANGE_FAILED).",
        -5 => "طلب تغيير العرض غير صالح لهذه الشاشة.",
        -6 => "الشاشة في وضع عرض مشترك يمنع التغيير.",
        // Unknown code.
        _ => $"لم يقبل ويندوز هذا التغيير (رمز {code}).",
    };

    /// <summary>
    /// Used for mode changes: it logs the code and treats only 0 as success, so 1
    /// (DISP_CHANGE_RESTART) is reported as a failure even though it is not an error code.
    /// </summary>
    private static ScreenResult FromCode(int code, string success)
    {
        AppRuntime.Log($"display change returned {code}");
        return code switch
        {
            0 =>
                new ScreenResult(true, success),
            1 =>
                new ScreenResult(false, "تم تغيير الإعدادات لكنه لن يبقى بعد إعادة التشغيل (DISP_CHANGE_RESTART)."),
            -2 =>
                new ScreenResult(false, "بطاقة الشاشة لا تدعم هذا الوضع."),
            -1 =>
                new ScreenResult(false, "وضع العرض غير صالح لهذه الشاشة."),
            _ =>
                new ScreenResult(false, $"لم يقبل ويندوز هذا التغيير (رمز {code})."),
        };
    }

    /// <summary>
    /// Opens Windows display settings.
    /// </summary>
    public static bool OpenDisplaySettings(out string? error)
    {
        error = null;
        try
        {
            // UseShellExecute is needed so the ms-settings: URI is handed to the shell; any
            // failure leaves the reason in error and returns false.
            Process.Start(new ProcessStartInfo("ms-settings:display") { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            error = "تعذّر فتح إعدادات العرض: " + ex.Message;
            return false;
        }
    }
}
