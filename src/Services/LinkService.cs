/*
 * Locates the links file, then reads it and cleans it into categories that hold only http or https
 * links. It also exports the cleaned categories and imports a replacement file after validation.
 * The LinksPath getter may create the file with default links, so Load, ImportFrom and ExportTo
 * can all write to disk on first use. Load and Parse apply the same cleaning rules. ImportFrom
 * overwrites the active file only after Parse has produced at least one category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using SolteBex.Models;

namespace SolteBex.Services;

public static class LinkService
{
    public const string FileName = "links.json";

    /// <summary>
    /// links.json sits next to the executable. If that folder is not writable,
    /// fall back to the app's data folder so the app still runs from Program Files.
    /// </summary>
    public static string LinksPath
    {
        get
        {
            // The getter looks first for a file next to the executable and then in the data
            // folder. If neither exists, it writes the default links and returns whichever of the
            // two locations accepted the write.
            var next = Path.Combine(AppContext.BaseDirectory, FileName);
            if (File.Exists(next))
            {
                return next;
            }

            var fallback = StorageService.PathFor(FileName);
            if (File.Exists(fallback))
            {
                return fallback;
            }

            try
            {
                // Files are written as UTF-8 with a byte-order mark.
                File.WriteAllText(next, StorageService.Serialize(DefaultLinks.Create()), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                return next;
            }
            catch (Exception ex)
            {
                AppRuntime.Log("cannot write links.json next to exe: " + ex.Message);
                File.WriteAllText(fallback, StorageService.Serialize(DefaultLinks.Create()), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                return fallback;
            }
        }
    }

    public static List<LinkCategory> Load(out string path, out string? error)
    {
        path = LinksPath;
        error = null;
        try
        {
            var json = File.ReadAllText(path);
            var cats = StorageService.Deserialize<List<LinkCategory>>(json) ?? new List<LinkCategory>();
            var cleaned = new List<LinkCategory>();
            foreach (var c in cats)
            {
                var links = new List<LinkItem>();
                foreach (var l in c.Links ?? new List<LinkItem>())
                {
                    // Null link entries are skipped here as well as empty URLs.
                    if (string.IsNullOrWhiteSpace(l?.Url))
                    {
                        continue;
                    }

                    if (!l.Url.Trim().StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                        !l.Url.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // An empty title falls back to the URL, and the stored URL is trimmed.
                    links.Add(new LinkItem
                    {
                        Title = string.IsNullOrWhiteSpace(l.Title) ? l.Url : l.Title,
                        Url = l.Url.Trim()
                    });
                }

                // A category left with no valid links is dropped entirely. A category with an
                // empty name gets a default label.
                if (links.Count == 0)
                {
                    continue;
                }

                cleaned.Add(new LinkCategory
                {
                    Name = string.IsNullOrWhiteSpace(c.Name) ? "بدون تصنيف" : c.Name,
                    Links = links
                });
            }

            // An empty result still returns an empty list, with error set for the caller to show.
            if (cleaned.Count == 0)
            {
                error = "ملف الروابط فارغ أو غير صالح";
            }

            return cleaned;
        }
        catch (Exception ex)
        {
            error = "تعذر قراءة ملف الروابط: " + ex.Message;
            AppRuntime.Log(error);
            return new List<LinkCategory>();
        }
    }

    /// <summary>Copy the active links file to anywhere the user picks.</summary>
    public static bool ExportTo(string targetPath, out string message)
    {
        try
        {
            // The file is reloaded and the cleaned categories are serialized, so invalid entries
            // in the active file do not reach the export. Load's error is discarded, so an empty
            // set still exports and the method returns true.
            var cats = Load(out _, out _);
            var json = StorageService.Serialize(cats);
            File.WriteAllText(targetPath, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            message = "تم تصدير المواقع إلى: " + Path.GetFileName(targetPath);
            return true;
        }
        catch (Exception ex)
        {
            message = "تعذّر التصدير: " + ex.Message;
            AppRuntime.Log("links export failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>Validate the file first — a malformed import must never poison links.json.</summary>
    public static bool ImportFrom(string sourcePath, out int categories, out int links, out string message)
    {
        categories = 0;
        links = 0;
        try
        {
            var json = File.ReadAllText(sourcePath);
            var cats = Parse(json, out var error);
            // The active file is left untouched when parsing fails or yields no categories.
            if (error is not null || cats.Count == 0)
            {
                message = error ?? "الملف لا يحتوي على مواقع.";
                return false;
            }

            // LinksPath is resolved at this point, which can create a default file before it is
            // overwritten.
            File.WriteAllText(LinksPath, StorageService.Serialize(cats),
                new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
            categories = cats.Count;
            // The counts cover cleaned entries only. For example, categories with 3 and 4
            // surviving links give links = 7 and categories = 2.
            links = cats.Sum(c => c.Links.Count);
            message = $"تم استيراد {links} موقعًا في {categories} تصنيفًا.";
            return true;
        }
        catch (Exception ex)
        {
            message = "تعذّر الاستيراد: " + ex.Message;
            AppRuntime.Log("links import failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// The same cleaning Load does, applied to an arbitrary file — so an import
    /// goes through the exact parser the app will use at startup.
    /// </summary>
    public static List<LinkCategory> Parse(string json, out string? error)
    {
        error = null;
        try
        {
            var cats = StorageService.Deserialize<List<LinkCategory>>(json) ?? new List<LinkCategory>();
            var cleaned = new List<LinkCategory>();
            foreach (var c in cats)
            {
                var entries = new List<LinkItem>();
                foreach (var l in c.Links ?? new List<LinkItem>())
                {
                    if (string.IsNullOrWhiteSpace(l?.Url))
                    {
                        continue;
                    }

                    if (!l.Url.Trim().StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                        !l.Url.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    entries.Add(new LinkItem
                    {
                        Title = string.IsNullOrWhiteSpace(l.Title) ? l.Url : l.Title,
                        Url = l.Url.Trim()
                    });
                }

                if (entries.Count == 0)
                {
                    continue;
                }

                cleaned.Add(new LinkCategory
                {
                    Name = string.IsNullOrWhiteSpace(c.Name) ? "بدون تصنيف" : c.Name,
                    Links = entries
                });
            }

            if (cleaned.Count == 0)
            {
                error = "ملف الروابط فارغ أو غير صالح";
            }

            return cleaned;
        }
        catch (Exception ex)
        {
            error = "تعذر قراءة ملف الروابط: " + ex.Message;
            return new List<LinkCategory>();
        }
    }

    /// <summary>Short host label shown under a site's title in the picker.</summary>
    public static string HostOf(string url)
    {
        try
        {
            var uri = new Uri(url);
            return uri.Host.Replace("www.", "");
        }
        catch
        {
            return url;
        }
    }
}
