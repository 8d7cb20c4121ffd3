/*
 * Shows one ringing alarm: it fills the labels, loops the alarm's sound, and sends both buttons
 * through one close path that tells the alarm service to snooze or stop as of now. Any close stops
 * the sound.
 */
using Avalonia;
using Avalonia.Controls;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Views;

public partial class AlarmWindow : Window
{
    private readonly AlarmItem _alarm;
    private readonly AlarmService _service;

    public AlarmWindow(AlarmItem alarm, AlarmService service)
    {
        _alarm = alarm; _service = service;
        InitializeComponent();
        Icon = LogoService.Icon();
        Title = "تنبيه — ساعة مسار الاحترافية";
        TitleText.Text = "تنبيه — " + alarm.TimeText;
        TimeText.Text = alarm.TimeText;
        // A blank or whitespace-only note falls back to a fixed message.
        NoteText.Text = string.IsNullOrWhiteSpace(alarm.Note) ? "حان وقت التنبيه" : alarm.Note!;
        SnoozeBtn.Content = $"تأجيل {alarm.SnoozeMinutes} دقائق";
        SoundService.Play(SoundService.ResolveFile(alarm.SoundFile, alarm.SoundId), loop: true);

        SnoozeBtn.Click += (_, _) => CloseWith(true);
        StopBtn.Click += (_, _) => CloseWith(false);
        // Stopping the sound on Closed, not in CloseWith, also silences it when the window closes
        // some other way.
        Closed += (_, _) => SoundService.Stop();
    }

    private void CloseWith(bool snooze)
    {
        var now = DateTime.Now;
        if (snooze)
            _service.Snooze(_alarm, now);
        else
            _service.StopRinging(_alarm, now);

        Close();
    }
}
