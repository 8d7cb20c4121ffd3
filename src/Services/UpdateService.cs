/*
 * Checks an online JSON manifest for a newer version and can stream the installer into the temp
 * folder, keeping it only after size and SHA-256 checks. CheckAsync fetches the manifest and Parse
 * turns it into a VersionInfo. IsNewer compares that version with the running one. DownloadAsync
 * requires IsDownloadable, writes to a .part file, verifies it, then renames it to the
 * DownloadPath target. Failures are logged and returned as user-facing messages rather than
 * thrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Update support around versions.json: the app fetches one JSON manifest, compares
/// versions, downloads the installer when one is published and verifies its SHA-256.
/// </summary>
public static class UpdateService
{
    /// <summary>
    /// This applies only to the manifest fetch in CheckAsync. The installer download uses no client
    /// timeout and relies on the cancellation token.
    /// </summary>
    public static TimeSpan CheckTimeout { get; set; } = TimeSpan.FromSeconds(12);

    /// <summary>
    /// Returns -1 when a is older, 0 when equal and 1 when a is newer. Versions are
    /// expected as dotted integers (1.0.0.13); anything non-numeric is treated as 0.
    /// </summary>
    public static int CompareVersions(string a, string b)
    {
        var x = ParseParts(a);
        var y = ParseParts(b);
        int max = Math.Max(x.Length, y.Length);
        for (int i = 0; i < max; i++)
        {
            int xi = i < x.Length ? x[i] : 0;
            int yi = i < y.Length ? y[i] : 0;
            if (xi != yi)
            {
                return xi < yi ? -1 : 1;
            }
        }
        return 0;
    }

    private static int[] ParseParts(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return Array.Empty<int>();
        }

        // The version also splits on '-' and '+', so "1.2-beta" becomes [1, 2, 0]. A piece that is
        // not an integer, or that overflows int, counts as 0.
        var pieces = version.Trim().Split('.', '-', '+');
        var parts = new int[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            parts[i] = int.TryParse(pieces[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }
        return parts;
    }

    /// <summary>
    /// An equal manifest version is not an update, because the comparison must be strictly greater.
    /// </summary>
    public static bool IsNewer(VersionInfo? info, string currentVersion) =>
        info != null
        && !string.IsNullOrWhiteSpace(info.Version)
        && CompareVersions(info.Version, currentVersion) > 0;

    /// <summary>
    /// Only absolute http or https URLs pass, and the prefix check ignores case.
    /// </summary>
    public static bool IsDownloadable(VersionInfo? info) =>
        info != null
        && !string.IsNullOrWhiteSpace(info.Url)
        && (info.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            || info.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Lenient parser: tolerates missing notes/required, rejects anything without a
    /// usable version string (a blank manifest "exists" but is deliberately not an update).
    /// </summary>
    public static VersionInfo? Parse(string? json, out string error)
    {
        // On success the error stays null, and CheckAsync returns it unchanged as its Error value.
        error = null!;
        if (string.IsNullOrWhiteSpace(json))
        {
            error = "ملف التحديثات فارغ";
            return null;
        }
        try
        {
            var info = StorageService.Deserialize<VersionInfo>(json);
            if (info == null || string.IsNullOrWhiteSpace(info.Version))
            {
                error = "ملف التحديثات لا يحتوي رقم إصدار";
                return null;
            }
            info.Version = info.Version.Trim();
            return info;
        }
        catch (Exception ex)
        {
            AppRuntime.Log("versions.json parse failed: " + ex.Message);
            error = "ملف التحديثات غير صالح أو غير موجود على الموقع";
            return null;
        }
    }

    /// <summary>
    /// Fetches the manifest with caching disabled so a newly published version is seen
    /// on every manual/startup check.
    /// </summary>
    public static async Task<(VersionInfo? Info, string Error)> CheckAsync(string url, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return (null, "لا يوجد رابط تحديثات في هذه النسخة");
        }
        try
        {
            using var http = new HttpClient { Timeout = CheckTimeout };
            http.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                NoCache = true
            };
            var json = await http.GetStringAsync(url, token);
            return (Parse(json, out var error), error);
        }
        catch (OperationCanceledException)
        {
            // Both token cancellation and HttpClient's own timeout surface as
            // OperationCanceledException, so either case reports the timeout message.
            return (null, "انتهت مهلة الاتصال بالموقع");
        }
        catch (Exception ex)
        {
            AppRuntime.Log("update check failed: " + ex.Message);
            return (null, "تعذّر الوصول إلى ملف التحديثات على الموقع");
        }
    }

    public static bool VerifySha256(string path, string? expected)
    {
        if (string.IsNullOrWhiteSpace(expected) || !File.Exists(path))
        {
            return false;
        }
        try
        {
            using var stream = File.OpenRead(path);
            // The hex digest is lowercased and compared with the trimmed, lowercased expected
            // value, so the manifest may use either case. A blank expected hash fails
            // verification.
            var hash = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
            return string.Equals(hash, expected.Trim().ToLowerInvariant(), StringComparison.Ordinal);
        }
        catch (Exception ex)
        {
            AppRuntime.Log("sha256 failed: " + ex.Message);
            return false;
        }
    }

    public static string DownloadPath(string version)
    {
        string safe = string.Concat(version.Split(Path.GetInvalidFileNameChars())).Replace(' ', '_');
        return Path.Combine(Path.GetTempPath(), "FenvanexClock-" + safe + ".exe");
    }

    public static void CleanupTempFiles()
    {
        try
        {
            // Only unfinished .part files match the pattern, so a completed installer stays for
            // DownloadAsync to reuse. The first failed delete ends the loop and is only logged.
            foreach (var leftover in Directory.GetFiles(Path.GetTempPath(), "FenvanexClock-*.exe.part"))
            {
                File.Delete(leftover);
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("update cleanup failed: " + ex.Message);
        }
    }

    public static async Task<(bool Ok, string Message)> DownloadAsync(
        VersionInfo info,
        string targetPath,
        IProgress<double>? progress,
        CancellationToken token)
    {
        if (!IsDownloadable(info))
        {
            return (false, "رابط التحديث غير صالح");
        }

        string partial = targetPath + ".part";
        try
        {
            if (File.Exists(targetPath))
            {
                // A previous launch may have downloaded the same build already.
                if (VerifySha256(targetPath, info.Sha256))
                {
                    return (true, "الملف جاهز");
                }
                File.Delete(targetPath);
            }

            // With an infinite client timeout, only the caller's token can stop a slow transfer.
            using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks instead of being buffered whole.
            using var response = await http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            // The progress total comes from Content-Length, or else from the manifest size. When
            // neither is positive, nothing is reported until the final 1.
            long total = response.Content.Headers.ContentLength ?? info.Size;
            // These blocks close both streams before the size and hash checks below read the .part
            // file.
            await using (var source = await response.Content.ReadAsStreamAsync(token))
            await using (var target = File.Create(partial))
            {
                var buffer = new byte[81920];
                long received = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, token)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), token);
                    received += read;
                    if (total > 0)
                    {
                        progress?.Report(Math.Clamp((double)received / total, 0, 1));
                    }
                }
            }

            // The transfer can truncate; verify before keeping the file.
            if (info.Size > 0 && new FileInfo(partial).Length != info.Size)
            {
                return (false, "حجم الملف المنزَّل لا يطابق المعلن");
            }
            if (!VerifySha256(partial, info.Sha256))
            {
                try { File.Delete(partial); } catch { }
                return (false, "بصمة الملف لا تطابق البصمة المعلنة، أُلغي التنزيل");
            }
            // File.Move without the overwrite flag throws when the destination exists, so any file
            // already at targetPath is removed first.
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }
            File.Move(partial, targetPath);
            // Completion is reported explicitly, which also covers downloads whose total was
            // unknown.
            progress?.Report(1);
            return (true, "تم التنزيل والتحقق");
        }
        catch (OperationCanceledException)
        {
            return (false, "أُلغي التنزيل");
        }
        catch (Exception ex)
        {
            AppRuntime.Log("update download failed: " + ex.Message);
            return (false, "تعذّر تنزيل التحديث: " + ex.Message);
        }
    }
}
