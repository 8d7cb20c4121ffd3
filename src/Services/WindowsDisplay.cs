/*
 * Thin wrapper over user32's display settings calls for the primary display. TryReadCurrent reads
 * the current DEVMODE, EnumerateModes lists every mode the driver reports, Apply sets a mode while
 * keeping a given orientation, and ApplyRotation turns the screen and reads the orientation back.
 * Both apply calls return the raw DISP_CHANGE code (0 is success). Only reached from ScreenService
 * behind its Supported check, so nothing here runs off Windows.
 */
using System.Runtime.InteropServices;

namespace SolteBex.Services;

/// <summary>The display part of the Win32 DEVMODEW structure.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct DEVMODE
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string dmDeviceName;
    public short dmSpecVersion;
    public short dmDriverVersion;
    public short dmSize;
    public short dmDriverExtra;
    public int dmFields;
    public int dmPositionX;
    public int dmPositionY;
    public int dmDisplayOrientation;
    public int dmDisplayFixedOutput;
    public short dmColor;
    public short dmDuplex;
    public short dmYResolution;
    public short dmTTOption;
    public short dmCollate;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
    public string dmFormName;
    public short dmLogPixels;
    public int dmBitsPerPel;
    public int dmPelsWidth;
    public int dmPelsHeight;
    public int dmDisplayFlags;
    public int dmDisplayFrequency;
    public int dmICMMethod;
    public int dmICMIntent;
    public int dmMediaType;
    public int dmDitherType;
    public int dmReserved1;
    public int dmReserved2;
    public int dmPanningWidth;
    public int dmPanningHeight;
}

/// <summary>
/// EnumDisplaySettings / ChangeDisplaySettingsEx for the primary display. Windows only.
/// </summary>
public static class WindowsDisplay
{
    private const int EnumCurrentSettings = -1;
    private const int CdsUpdateRegistry = 0x01;

    private const int DmDisplayOrientation = 0x00000080;
    private const int DmBitsPerPel = 0x00040000;
    private const int DmPelsWidth = 0x00080000;
    private const int DmPelsHeight = 0x00100000;
    private const int DmDisplayFrequency = 0x00400000;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettings(string? deviceName, int modeNum, ref DEVMODE devMode);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ChangeDisplaySettingsEx(
        string? deviceName, ref DEVMODE devMode, IntPtr hwnd, int flags, IntPtr lParam);

    private static DEVMODE NewDevMode() =>
        new() { dmDeviceName = "", dmFormName = "", dmSize = (short)Marshal.SizeOf<DEVMODE>() };

    /// <summary>Reads the mode the primary display is in now.</summary>
    public static bool TryReadCurrent(out DEVMODE mode)
    {
        mode = NewDevMode();
        return EnumDisplaySettings(null, EnumCurrentSettings, ref mode);
    }

    /// <summary>Every mode the driver lists, raw (DisplayModes.Normalize cleans it).</summary>
    public static IEnumerable<DisplayMode> EnumerateModes()
    {
        var modes = new List<DisplayMode>();
        var dev = NewDevMode();
        for (var i = 0; EnumDisplaySettings(null, i, ref dev); i++)
            modes.Add(new DisplayMode(dev.dmPelsWidth, dev.dmPelsHeight, dev.dmBitsPerPel, dev.dmDisplayFrequency));
        return modes;
    }

    /// <summary>
    /// Sets size, depth and refresh rate with the given DMDO orientation. A depth or rate of 0 is
    /// left as the display has it.
    /// </summary>
    public static int Apply(int width, int height, int bitsPerPixel, int frequency, int orientation)
    {
        // Only the fields flagged in dmFields count, so a failed read still leaves a usable request.
        TryReadCurrent(out var dev);

        dev.dmPelsWidth = width;
        dev.dmPelsHeight = height;
        dev.dmDisplayOrientation = orientation;
        dev.dmFields = DmPelsWidth | DmPelsHeight | DmDisplayOrientation;
        if (bitsPerPixel > 0) { dev.dmBitsPerPel = bitsPerPixel; dev.dmFields |= DmBitsPerPel; }
        if (frequency > 0) { dev.dmDisplayFrequency = frequency; dev.dmFields |= DmDisplayFrequency; }

        return ChangeDisplaySettingsEx(null, ref dev, IntPtr.Zero, CdsUpdateRegistry, IntPtr.Zero);
    }

    /// <summary>
    /// Turns the display to the DMDO orientation with the matching size. Returns the code and, after
    /// a zero code, the orientation read back (null when not read).
    /// </summary>
    public static (int Code, ScreenRotation? Verified) ApplyRotation(int width, int height, int orientation)
    {
        TryReadCurrent(out var dev);

        dev.dmPelsWidth = width;
        dev.dmPelsHeight = height;
        dev.dmDisplayOrientation = orientation;
        dev.dmFields = DmPelsWidth | DmPelsHeight | DmDisplayOrientation;

        var code = ChangeDisplaySettingsEx(null, ref dev, IntPtr.Zero, CdsUpdateRegistry, IntPtr.Zero);
        AppRuntime.Log($"display rotation returned {code}");
        if (code != 0 || !TryReadCurrent(out var after))
            return (code, null);

        return (code, ScreenRotations.FromDmdo(after.dmDisplayOrientation));
    }
}
