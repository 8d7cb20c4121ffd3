/*
 * Resolves a small bitmap for a URL's host. It tries icons bundled as application assets first,
 * then icons saved earlier in the data folder. Downloading is left to FetchAsync, which callers
 * start separately. Bundled lookups try the host and then its parent domains. Every decoded bitmap
 * goes into one shared dictionary keyed by asset slug or file path, and entries are never removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SolteBex.Services;

/// <summary>
/// Site (favicon) icons.
/// <para>
/// Embedded icons (bundled per well-known domain) always win and are never downloaded.
/// Each other host's icon is fetched once in the background (<c>/favicon.ico</c>, the same
/// well-known URL every browser uses) and cached under the <c>icons</c> data folder keyed by host.
/// </para>
/// </summary>
public static class SiteIcons
{
    public const string FolderName = "icons";

    /// <summary>Width in pixels icons are decoded to.</summary>
    private const int DecodeSize = 64;

    public static string CacheFolder
    {
        get
        {
            // Reading the property attempts to create the folder on every access. A failure is
            // only logged and the path is still returned.
            var folder = Path.Combine(StorageService.DataDirectory, FolderName);
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                AppRuntime.Log("icons folder: " + ex.Message);
            }

            return folder;
        }
    }

    /// <summary>A label safe for a file name: <c>ant.design</c> → <c>ant-design</c>.</summary>
    public static string Slug(string host) => host.Replace("www.", "").Replace('.', '-');

    /// <summary>Lower-case host from a URL or anything <see cref="Uri"/> accepts; null if it isn't one.</summary>
    public static string? HostOf(string url)
    {
        try
        {
            // The Uri constructor throws on relative or malformed text, and that becomes null.
            // Input that parses but has an empty host, such as a local path, also gives null.
            var uri = new Uri(url);
            return string.IsNullOrWhiteSpace(uri.Host) ? null : uri.Host.ToLowerInvariant();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The host plus its own ancestors, most specific first, topped at two labels:
    /// <c>sso.ant.design</c> → sso.ant.design, <c>ant.design</c>. Never the bare TLD.
    /// </summary>
    public static IEnumerable<string> HostCandidates(string host)
    {
        // Example: sso.ant.design splits into three labels. i takes the values 0 and 1, yielding
        // sso.ant.design and then ant.design. A single-label host yields nothing.
        var labels = host.Split('.', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < labels.Length - 1; i++)
        {
            yield return string.Join('.', labels[i..]);
        }
    }

    static readonly Dictionary<string, Bitmap> Cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Bundled icon for this host (or any ancestor the bundle names), or null.</summary>
    public static Bitmap? Embedded(string url)
    {
        var host = HostOf(url);
        if (host is null)
        {
            return null;
        }

        // The first candidate with a cached or existing asset wins, so a subdomain's own icon
        // beats its parent's.
        foreach (var candidate in HostCandidates(host))
        {
            var slug = Slug(candidate);
            var key = "asset:" + slug;
            if (Cache.TryGetValue(key, out var cached))
            {
                return cached;
            }

            try
            {
                // Dots become hyphens, so sso.ant.design looks for sso-ant-design.png in the
                // bundled siteicons folder.
                var uri = new Uri("avares://AldaRix/Assets/siteicons/" + slug + ".png");
                if (!AssetLoader.Exists(uri))
                {
                    continue;
                }

                using var stream = AssetLoader.Open(uri);
                // Decoded to 64 pixels wide with the aspect ratio kept. The asset stream is
                // disposed when the scope ends.
                var image = Bitmap.DecodeToWidth(stream, DecodeSize, BitmapInterpolationMode.HighQuality);
                Cache[key] = image;
                return image;
            }
            catch (Exception ex)
            {
                // A failing candidate is logged, and the loop moves on to the parent host.
                AppRuntime.Log("embedded icon: " + ex.Message);
            }
        }

        return null;
    }

    /// <summary>Previously downloaded icon for this host, or null.</summary>
    public static Bitmap? Cached(string url)
    {
        var host = HostOf(url);
        if (host is null)
        {
            return null;
        }

        // Downloaded icons are looked up for the exact host only, with no parent fallback.
        var path = Path.Combine(CacheFolder, Slug(host) + ".png");
        // The cache lookup runs before the file check, so a fetched icon whose save failed is
        // still found in memory.
        var key = "file:" + path;
        if (Cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            using var stream = File.OpenRead(path);
            var image = Bitmap.DecodeToWidth(stream, DecodeSize, BitmapInterpolationMode.HighQuality);
            Cache[key] = image;
            return image;
        }
        catch (Exception ex)
        {
            AppRuntime.Log("cached icon: " + ex.Message);
            return null;
        }
    }

    /// <summary>Embedded first, then downloaded, then null (caller shows its generic avatar).</summary>
    public static Bitmap? For(string url) => Embedded(url) ?? Cached(url);

    /// <summary>
    /// Downloads this host's favicon into the cache. One attempt; returns null when the site
    /// has no usable icon or the download fails.
    /// </summary>
    public static async Task<Bitmap?> FetchAsync(string url)
    {
        var host = HostOf(url);
        if (host is null)
        {
            return null;
        }

        // An icon already on disk or fetched before prevents a request. A failed attempt leaves
        // nothing behind, so a later call tries again.
        var already = Cached(url);
        if (already is not null)
        {
            return already;
        }

        try
        {
            // Requests only the root favicon, over HTTPS. ConfigureAwait(true) resumes on the
            // captured context.
            var bytes = await Client.GetByteArrayAsync("https://" + host + "/favicon.ico").ConfigureAwait(true);
            // Responses under 100 bytes or over 512 KiB are treated as having no icon.
            if (bytes.Length is < 100 or > 512 * 1024)
            {
                return null;
            }

            using var buffer = new MemoryStream(bytes);
            // A decode failure reaches the outer catch and returns null. What is saved is the
            // decoded bitmap written by Bitmap.Save, not the raw bytes.
            var image = Bitmap.DecodeToWidth(buffer, DecodeSize, BitmapInterpolationMode.HighQuality);
            try
            {
                // A failed save is only logged; the image is still cached in memory and returned.
                image.Save(Path.Combine(CacheFolder, Slug(host) + ".png"));
            }
            catch (Exception ex)
            {
                AppRuntime.Log("save icon: " + ex.Message);
            }

            Cache["file:" + Path.Combine(CacheFolder, Slug(host) + ".png")] = image;
            return image;
        }
        catch (Exception ex)
        {
            AppRuntime.Log("fetch icon failed for " + host + ": " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// One client shared by all fetches, with a 6-second timeout and a desktop browser User-Agent
    /// header.
    /// </summary>
    static readonly HttpClient Client = CreateClient();

    static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64)");
        return client;
    }
}
