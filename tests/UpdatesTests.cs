/*
 * Updates: the manifest address follows ALDARIX_UPDATE_URL to a local server; a newer version
 * there is offered, an equal one is not, and a download with the wrong SHA-256 is refused.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SolteBex.Services;
using Xunit;

namespace SolteBex.Tests;

public class UpdatesTests
{
    [Fact]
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
                var body = Encoding.UTF8.GetBytes(context.Request.Url!.AbsolutePath.EndsWith(".json") ? manifest : "installer");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });

        Environment.SetEnvironmentVariable("ALDARIX_UPDATE_URL", root + "versions.json");
        manifest = $$"""{"version":"99.0.0.0","url":"{{root}}setup.exe","size":9,"sha256":"00"}""";
        var (info, _) = await UpdateService.CheckAsync(AppInfo.UpdateManifestUrl, CancellationToken.None);
        Assert.True(UpdateService.IsNewer(info, AppInfo.Version));

        var target = Path.Combine(Directory.CreateTempSubdirectory().FullName, "setup.exe");
        var (ok, message) = await UpdateService.DownloadAsync(info!, target, null, CancellationToken.None);
        Assert.False(ok);
        Assert.Equal("بصمة الملف لا تطابق البصمة المعلنة، أُلغي التنزيل", message);

        manifest = $$"""{"version":"{{AppInfo.Version}}"}""";
        (info, _) = await UpdateService.CheckAsync(AppInfo.UpdateManifestUrl, CancellationToken.None);
        Assert.False(UpdateService.IsNewer(info, AppInfo.Version));
        Environment.SetEnvironmentVariable("ALDARIX_UPDATE_URL", null);
    }
}
