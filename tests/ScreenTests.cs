/*
 * Screen tab: the view opens in its Windows-only state off Windows, the rotation guard confirms,
 * times out and reverts as the view expects, and mode lists are normalised and checked before use.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SolteBex.Services;
using SolteBex.Views;
using Xunit;

namespace SolteBex.Tests;

public class ScreenTests
{
    [AvaloniaFact]
    public void View_opens_in_windows_only_state_here()
    {
        Assert.False(ScreenService.Supported);
        var view = new ScreenView();

        Assert.Equal(ScreenService.UnsupportedMessage, view.FindControl<TextBlock>("CurrentStateText")!.Text);
        Assert.Equal(ScreenService.UnsupportedMessage, view.FindControl<TextBlock>("ScreenHint")!.Text);
        Assert.False(view.FindControl<Button>("ApplyRotationBtn")!.IsEnabled);
        Assert.False(view.FindControl<Button>("ApplyModeBtn")!.IsEnabled);
        Assert.False(view.FindControl<ComboBox>("ModesCombo")!.IsEnabled);
        Assert.True(view.FindControl<Button>("OpenDisplaySettingsBtn")!.IsEnabled);
    }

    [Fact]
    public void Guard_confirms_times_out_and_reverts()
    {
        var t = new DateTime(2025, 1, 1, 12, 0, 0);
        var guard = new RotationGuard(TimeSpan.FromSeconds(15));
        Assert.False(guard.IsPending);
        Assert.False(guard.ShouldRevert(t));

        // Pending until the window has passed, then due for revert to Previous.
        guard.Begin(ScreenRotation.Normal, ScreenRotation.Rotate90, t);
        Assert.True(guard.IsPending);
        Assert.Equal(TimeSpan.FromSeconds(3), guard.Remaining(t.AddSeconds(12)));
        Assert.False(guard.ShouldRevert(t.AddSeconds(14)));
        Assert.True(guard.ShouldRevert(t.AddSeconds(15)));
        Assert.Equal(TimeSpan.Zero, guard.Remaining(t.AddSeconds(20)));
        Assert.Equal(ScreenRotation.Normal, guard.Previous);
        guard.Clear();
        Assert.False(guard.IsPending);
        Assert.False(guard.ShouldRevert(t.AddSeconds(60)));

        // Confirm ends the wait and makes the new rotation the one a later change reverts to.
        guard.Begin(ScreenRotation.Normal, ScreenRotation.Rotate180, t);
        guard.Confirm();
        Assert.False(guard.IsPending);
        Assert.False(guard.ShouldRevert(t.AddSeconds(60)));
        Assert.Equal(ScreenRotation.Rotate180, guard.Previous);
    }

    [Fact]
    public void Modes_are_normalised_and_checked_by_size()
    {
        var modes = DisplayModes.Normalize(
        [
            new DisplayMode(1280, 720, 32, 60),
            new DisplayMode(1920, 1080, 32, 60),
            new DisplayMode(1920, 1080, 32, 144),
            new DisplayMode(1920, 1080, 32, 75),
            new DisplayMode(1600, 900, 16, 60),   // 16-bit: dropped
            new DisplayMode(800, 400, 32, 60),    // too short: dropped
        ]);

        Assert.Equal(
            [new DisplayMode(1920, 1080, 32, 144), new DisplayMode(1280, 720, 32, 60)],
            modes);

        // Only width and height are looked up; a size dropped or never listed fails.
        Assert.True(DisplayModes.CanApply(modes, 1920, 1080));
        Assert.False(DisplayModes.CanApply(modes, 1600, 900));
        Assert.False(DisplayModes.CanApply(modes, 1080, 1920));
        Assert.False(DisplayModes.CanApply([], 1920, 1080));
    }
}
