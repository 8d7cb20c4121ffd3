/*
 * Builds the pre-shutdown warning for one schedule: the constructor loads the layout, fills the
 * headline and detail text through Update, and plays a bell. Update can be called again later to
 * refresh the minutes left. The cancel button hands the schedule to CancelRequested subscribers
 * before closing, while the other button only closes the window.
 */
using System;
using Avalonia.Controls;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Views;

/// <summary>
/// Warning shown before the PC shuts down. It shows how many minutes are left
/// and the schedule's description, and plays a bell when it opens. The red
/// "إلغاء الإغلاق" (Cancel the shutdown) button raises <see cref="CancelRequested"/>;
/// the other button only closes the warning.
/// </summary>
public partial class ShutdownWarningWindow : Window
{
    private readonly ShutdownSchedule _schedule;

    public event Action<ShutdownSchedule>? CancelRequested;

    public string ScheduleId { get => _schedule.Id; }

    public ShutdownWarningWindow(ShutdownSchedule schedule, int minutesLeft)
    {
        // Stored before anything else because Update and the cancel handler both read it.
        _schedule = schedule;
        InitializeComponent();
        Icon        = LogoService.Icon();
        Title       = "\u062a\u0646\u0628\u064a\u0647 \u0625\u063a\u0644\u0627\u0642 \u0627\u0644\u0643\u0645\u0628\u064a\u0648\u062a\u0631 \u2014 \u0633\u0627\u0639\u0629 \u0645\u0633\u0627\u0631 \u0627\u0644\u0627\u062d\u062a\u0631\u0627\u0641\u064a\u0629";

        CancelShutdownBtn.Click += (_, _) =>
        {
            // With no subscriber, the click still closes the window but cancels nothing.
            CancelRequested?.Invoke(_schedule);
            Close();
        };
        OkBtn.Click += (_, _) => Close();

        Update(minutesLeft);
        PlayWarningSound();
    }

    /// <summary>
    /// Refresh the headline for the minutes left and the schedule's description.
    /// </summary>
    public void Update(int minutesLeft)
    {
        TitleText.Text  = ShutdownWarnings.Message(minutesLeft, _schedule.ActionPhrase);
        DetailText.Text = _schedule.Describe();
    }

    private static void PlayWarningSound()
    {
        // A failure to play the bell is only logged, so the window still opens.
        try
        {
            SoundService.Play(SoundService.ResolveFile("", "bell"), false);
        }
        catch (Exception ex)
        {
            AppRuntime.Log("warning sound failed: " + ex.Message);
        }
    }
}
