/*
 * Updates: the manifest address follows ALDARIX_UPDATE_URL to a local server; a newer version
 * there is offered, an equal one is not, and a download with the wrong SHA-256 is refused, with the
 * refusal left standing on the main window's banner.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using SolteBex.Services;
using SolteBex.Views;
using Xunit;

namespace SolteBex.Tests;

public class UpdatesTests
{
    [AvaloniaFact]
    public async Task Local_manifest_is_checked_and_a_wrong_hash_refused()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var root = $"http://localhost:{port}/";
        using var server = new HttpListener();
        server.Prefixes.Add(root);
        server.Start();
        var manifest = "";
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // An installer larger than a file buffer, as a real one is, so the last progress
                // report is still queued when the download returns; sent after a pause, so a
                // download is still running when a second install is asked for.
                var isManifest = context.Request.Url!.AbsolutePath.EndsWith(".json");
                if (!isManifest) await Task.Delay(500);
                var body = Encoding.UTF8.GetBytes(isManifest ? manifest : new string('x', 65536));
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });

        Environment.SetEnvironmentVariable("ALDARIX_UPDATE_URL", root + "versions.json");
        manifest = $$"""{"version":"99.0.0.0","url":"{{root}}setup.exe","size":65536,"sha256":"00"}""";
        var (info, _) = await UpdateService.CheckAsync(AppInfo.UpdateManifestUrl, CancellationToken.None);
        Assert.True(UpdateService.IsNewer(info, AppInfo.Version));

        var target = Path.Combine(Directory.CreateTempSubdirectory().FullName, "setup.exe");
        var (ok, message) = await UpdateService.DownloadAsync(info!, target, null, CancellationToken.None);
        Assert.False(ok);
        Assert.Equal("بصمة الملف لا تطابق البصمة المعلنة، أُلغي التنزيل", message);

        // The same refusal through the banner stays once the download's last progress report is in.
        var window = new MainWindow();
        var exit = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items[1];
        window.Show();
        var banner = window.FindControl<Border>("UpdateBanner")!;
        var install = window.FindControl<Button>("UpdateInstallBtn")!;
        for (var i = 0; i < 500 && !banner.IsVisible; i++) await Task.Delay(20);
        install.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // An install asked for from the updates tab meanwhile leaves the running download alone.
        var updatesTab = window.GetLogicalDescendants().OfType<UpdatesView>().Single();
        updatesTab.FindControl<Button>("InstallBtn")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        for (var i = 0; i < 500 && !install.IsEnabled; i++) await Task.Delay(20);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(message, window.FindControl<TextBlock>("UpdateStatus")!.Text);
        ((INativeMenuItemExporterEventsImplBridge)exit).RaiseClicked();

        manifest = $$"""{"version":"{{AppInfo.Version}}"}""";
        (info, _) = await UpdateService.CheckAsync(AppInfo.UpdateManifestUrl, CancellationToken.None);
        Assert.False(UpdateService.IsNewer(info, AppInfo.Version));
        Environment.SetEnvironmentVariable("ALDARIX_UPDATE_URL", null);
    }
}
