/*
 * Shows update-check results and turns button clicks into CheckRequested and InstallRequested
 * events, leaving the checking and installing to subscribers. Callers send results back through
 * SetStatus and SetInfo.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SolteBex.Views;

public partial class UpdatesView : UserControl
{
    public event EventHandler? CheckRequested;
    public event EventHandler? InstallRequested;

    public UpdatesView()
    {
        InitializeComponent();
        CurrentVersionText.Text = "الإصدار الحالي: " + Services.AppInfo.Version;
        LatestText.Text = "لم يُفحص بعد.";
        NotesText.IsVisible = false;
        StatusText.Text = "";
        CheckBtn.Click += (_, _) => CheckRequested?.Invoke(this, EventArgs.Empty);
        InstallBtn.Click += (_, _) => InstallRequested?.Invoke(this, EventArgs.Empty);
    }

    public void SetStatus(string message) => StatusText.Text = message;

    public void SetInfo(Models.VersionInfo? info)
    {
        // Null means no newer release. This branch also hides the install button and notes that an
        // earlier call may have shown.
        if (info is null)
        {
            LatestText.Text = "أنت على أحدث إصدار.";
            NotesText.IsVisible = false;
            InstallBtn.IsVisible = false;
            return;
        }

        LatestText.Text = "إصدار أحدث متاح: " + info.Version;
        NotesText.Text = info.Notes ?? "";
        NotesText.IsVisible = !string.IsNullOrWhiteSpace(info.Notes);
        InstallBtn.IsVisible = true;
        // The button stays visible for any newer release but is disabled when IsDownloadable
        // rejects it.
        InstallBtn.IsEnabled = Services.UpdateService.IsDownloadable(info);
    }
}
