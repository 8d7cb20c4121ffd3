/*
 * Shutdown tab: the service arms each trigger kind, warns, fires (as a dry run) and re-arms, the
 * list's countdown follows the ticks, the schedules survive a save and reload, an xlsx export
 * imports back as the same schedules, and schedules that cannot fire are refused.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SolteBex.Controls;
using SolteBex.Models;
using SolteBex.Services;
using SolteBex.Views;
using Xunit;
using ShutdownMode = SolteBex.Models.ShutdownMode;

namespace SolteBex.Tests;

public class ShutdownTests
{
    [AvaloniaFact]
    public void Service_arms_warns_fires_and_rearms()
    {
        AppRuntime.DryRunShutdown = true;
        var now = new DateTime(2025, 3, 3, 22, 0, 0); // a Monday
        var service = new ShutdownService([]);
        var fired = new List<ShutdownSchedule>();
        var warned = new List<int>();
        service.Fired += fired.Add;
        service.WarningDue += (_, minutes) => warned.Add(minutes);

        var duration = new ShutdownSchedule { Trigger = ShutdownTrigger.Duration, DurationHours = 1, DurationMinutes = 30 };
        var daily = new ShutdownSchedule { Trigger = ShutdownTrigger.AtTime, Hour = 21, Repeat = ShutdownRepeat.Daily };
        var wednesday = new ShutdownSchedule { Trigger = ShutdownTrigger.AtTime, Hour = 23, Repeat = ShutdownRepeat.SelectedDays };
        wednesday.SetDay(DayOfWeek.Wednesday, true);
        var dated = new ShutdownSchedule { Trigger = ShutdownTrigger.OnDate, Date = new DateTime(2025, 3, 10), Hour = 18, Mode = ShutdownMode.Sleep };
        foreach (var s in new[] { duration, daily, wednesday, dated })
        {
            Assert.True(service.Add(s, now, out _));
        }

        Assert.Equal(now.AddMinutes(90), duration.NextFireAt);
        Assert.Equal(new DateTime(2025, 3, 4, 21, 0, 0), daily.NextFireAt);
        Assert.Equal(new DateTime(2025, 3, 5, 23, 0, 0), wednesday.NextFireAt);
        Assert.Equal(new DateTime(2025, 3, 10, 18, 0, 0), dated.NextFireAt);

        // The list shows the live countdown without being rebuilt.
        var view = new ShutdownView(service);
        var window = new Window { Content = view, Width = 1200, Height = 700 };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        // An edit the service refuses (selected days, none picked) leaves the live schedule as it was.
        view.FindControl<ListBox>("SchedulesList")!.SelectedItem = daily;
        view.FindControl<ComboBox>("RepeatCombo")!.SelectedIndex = (int)ShutdownRepeat.SelectedDays;
        view.FindControl<Button>("SaveBtn")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(ShutdownRepeat.Daily, daily.Repeat);
        // Raising a spinner's bounds above its maximum, minimum first, keeps the value in them.
        var hours = view.FindControl<NumberSpinner>("HoursField")!;
        hours.Minimum = 1000;
        hours.Maximum = 1200;
        Assert.Equal(1000, hours.Value);
        service.Tick(now.AddMinutes(61));
        service.Tick(now.AddMinutes(61).AddSeconds(1));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal([29], warned); // the 30-minute warning, once
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "0:28:59");

        service.Tick(now.AddMinutes(90));
        Assert.Same(duration, Assert.Single(fired));
        Assert.Equal(ShutdownOutcome.DryRun, service.LastResult!.Outcome);
        Assert.False(duration.IsActive); // a one-time schedule is done

        service.Tick(new DateTime(2025, 3, 4, 21, 0, 0));
        Assert.Same(daily, fired[1]);
        Assert.Equal(new DateTime(2025, 3, 5, 21, 0, 0), daily.NextFireAt);

        // Missed for three days: it fires once and its next time lies after now, at 21:00.
        service.Tick(new DateTime(2025, 3, 8, 9, 0, 0));
        service.Tick(new DateTime(2025, 3, 8, 9, 0, 1));
        Assert.Equal(2, fired.Count(s => s == daily));
        Assert.Equal(new DateTime(2025, 3, 8, 21, 0, 0), daily.NextFireAt);
        window.Close();

        var reloaded = ShutdownService.Load();
        Assert.Equal(service.Schedules.Select(s => s.Key()), reloaded.Select(s => s.Key()));
        Assert.True(reloaded[2].IsDaySelected(DayOfWeek.Wednesday));
        Assert.Equal(daily.NextFireAt, reloaded[1].NextFireAt);
    }

    [Fact]
    public void Xlsx_export_imports_back_as_the_same_schedules()
    {
        var days = new ShutdownSchedule { Trigger = ShutdownTrigger.AtTime, Hour = 7, Minute = 5, Repeat = ShutdownRepeat.SelectedDays, Mode = ShutdownMode.Sleep, Note = "المحل" };
        days.SetDay(DayOfWeek.Saturday, true);
        days.SetDay(DayOfWeek.Thursday, true);
        var schedules = new[]
        {
            new ShutdownSchedule { DurationHours = 2, DurationMinutes = 15, Mode = ShutdownMode.Force },
            new ShutdownSchedule { Trigger = ShutdownTrigger.AtTime, Hour = 23, Repeat = ShutdownRepeat.Daily, Mode = ShutdownMode.Hibernate, Enabled = false },
            days,
        };
        var path = Path.Combine(Path.GetTempPath(), $"shutdowns-{Guid.NewGuid():N}.xlsx");
        try
        {
            ShutdownXlsx.Export(path, schedules);

            var fresh = ShutdownXlsx.Import(path, []);
            Assert.Null(fresh.FatalError);
            Assert.Equal(schedules.Select(s => s.Key()), fresh.NewSchedules.Select(s => s.Key()));
            Assert.False(fresh.NewSchedules[1].Enabled);

            var again = ShutdownXlsx.Import(path, schedules);
            Assert.Equal((0, 3), (again.Added, again.Duplicates));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Schedules_that_cannot_fire_are_refused()
    {
        Assert.NotNull(ShutdownService.Validate(new ShutdownSchedule { DurationHours = 0, DurationMinutes = 0 }));
        // A record saved without days gets a seven-day array and is refused for having none.
        var noDay = new ShutdownSchedule { Trigger = ShutdownTrigger.AtTime, Repeat = ShutdownRepeat.SelectedDays, Days = null! };
        Assert.NotNull(ShutdownService.Validate(noDay));
        Assert.Equal(7, noDay.Days.Length);

        // Restarting a date that has passed is refused and leaves the schedule stopped.
        var past = new ShutdownSchedule { Trigger = ShutdownTrigger.OnDate, Date = new DateTime(2025, 1, 1), Hour = 8, Enabled = false };
        Assert.False(new ShutdownService([]).Restart(past, new DateTime(2025, 1, 2), out _));
        Assert.False(past.Enabled);
    }
}
