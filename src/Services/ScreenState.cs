/*
 * Plain data records: the outcome of a monitor operation with its message, and a monitor's current
 * configuration with its available modes.
 */
using System.Collections.Generic;

namespace SolteBex.Services;

public readonly record struct ScreenResult(bool Ok, string Message);

/// <summary>
/// A monitor's current configuration: resolution, refresh rate, rotation and
/// the display modes it offers.
/// </summary>
public sealed record ScreenState(
    int Width,
    int Height,
    int Frequency,
    ScreenRotation Rotation,
    IReadOnlyList<DisplayMode> Modes);
