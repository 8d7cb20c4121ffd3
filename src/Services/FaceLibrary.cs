/*
 * Manages the clock-face image library: shipped faces come from a JSON manifest inside the app's
 * assets, and custom faces are any supported images in a Faces folder under the data directory.
 * Face ids are "img:" plus a bare file name. OpenFaceStream resolves an id by checking the Faces
 * folder first and then the shipped assets, and LoadBitmap decodes and caches the result. Import
 * copies a user's image into the Faces folder. It reuses a same-named file only when the bytes
 * match, and otherwise asks FaceNaming for a free name. EnsureShippedFiles copies the shipped
 * images into that folder, skipping any file that already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SolteBex.Services;

/// <summary>Where the clock's face images come from and where the user's own go.</summary>
public static class FaceLibrary
{
    /// <summary>
    /// OpenFaceStream accepts only ids that start with this prefix, and treats the rest of the id
    /// as a file name inside the Faces folder.
    /// </summary>
    public const string ImagePrefix = "img:";

    public const string ManifestName = "faces.json";

    /// <summary>
    /// Extensions are lowercased before they are checked against this list, so "Photo.PNG" passes.
    /// Custom and Import both filter with it.
    /// </summary>
    static readonly string[] Supported = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp" };

    /// <summary>The Faces folder in the app's data directory, created when first asked for.</summary>
    public static string Folder
    {
        get
        {
            // The directory is created on every read of this property. If creation fails, the
            // error is logged and the path is still returned, so the caller's own file access
            // fails and hits its own catch.
            var folder = Path.Combine(StorageService.DataDirectory, FolderName);
            try { Directory.CreateDirectory(folder); }
            catch (Exception ex) { AppRuntime.Log("faces folder: " + ex.Message); }
            return folder;
        }
    }

    public const string FolderName = "Faces";

    static List<FaceEntry>? _shipped;

    /// <summary>
    /// The manifest is read on first use only. A failed read caches an empty or partial list, and
    /// it is not retried for the life of the process.
    /// </summary>
    public static IReadOnlyList<FaceEntry> Shipped => _shipped ??= LoadShipped();

    static List<FaceEntry> LoadShipped()
    {
        var list = new List<FaceEntry>();
        try
        {
            using var stream = AssetLoader.Open(new Uri("avares://AldaRix/Assets/faces/faces.json"));
            using var reader = new StreamReader(stream);
            using var doc = System.Text.Json.JsonDocument.Parse(reader.ReadToEnd());
            foreach (var item in doc.RootElement.GetProperty("faces").EnumerateArray())
            {
                var file = item.GetProperty("file").GetString() ?? "";
                // An entry with a null or empty "file" value is skipped. A missing "file" property
                // throws instead, which ends the loop in the catch and keeps the entries read so
                // far.
                if (file.Length == 0)
                {
                    continue;
                }

                // The display name falls back to the file name. "light" counts as true when the
                // property is absent.
                list.Add(new FaceEntry(FaceEntry.IdFor(file), file,
                    item.TryGetProperty("name", out var name) ? name.GetString() ?? file : file,
                    !item.TryGetProperty("light", out var light) || light.GetBoolean(), true));
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("faces manifest failed: " + ex.Message);
        }

        return list;
    }

    /// <summary>Images in the Faces folder that aren’t part of the shipped set.</summary>
    public static List<FaceEntry> Custom()
    {
        var list = new List<FaceEntry>();
        // Names are compared case-insensitively, so shipped images already copied into the folder
        // by EnsureShippedFiles are not listed again as custom faces.
        var shipped = new HashSet<string>(Shipped.Select(f => f.File), StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var path in Directory.EnumerateFiles(Folder)
                         .OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                var name = Path.GetFileName(path);
                if (shipped.Contains(name) || !Supported.Contains(Path.GetExtension(name).ToLowerInvariant()))
                {
                    continue;
                }

                // The display name is the file name without its extension, so "Sunset.jpg" shows
                // as "Sunset".
                list.Add(new FaceEntry(FaceEntry.IdFor(name), name, Path.GetFileNameWithoutExtension(name), true, false));
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("faces listing failed: " + ex.Message);
        }

        return list;
    }

    /// <summary>Write the shipped images into the Faces folder once (idempotent).</summary>
    public static int EnsureShippedFiles()
    {
        var written = 0;
        try
        {
            var folder = Folder;
            foreach (var face in Shipped)
            {
                var target = Path.Combine(folder, face.File);
                // An existing file is never overwritten, even if its content differs from the
                // asset. An exception stops the remaining copies, and the method returns how many
                // files were written before it.
                if (File.Exists(target))
                {
                    continue;
                }

                using var stream = AssetLoader.Open(new Uri("avares://AldaRix/Assets/faces/" + face.File));
                using var output = File.Create(target);
                stream.CopyTo(output);
                written++;
            }
        }
        catch (Exception ex)
        {
            AppRuntime.Log("writing faces failed: " + ex.Message);
        }

        return written;
    }

    /// <summary>Stream for a face id — an avares asset or a file in the Faces folder.</summary>
    public static Stream? OpenFaceStream(string id)
    {
        if (string.IsNullOrWhiteSpace(id) || !id.StartsWith(ImagePrefix, StringComparison.Ordinal))
        {
            return null;
        }

        // For example, "img:dial.png" gives "dial.png". "img:../x.png" contains '/', so it is
        // rejected on the next check.
        var file = id[ImagePrefix.Length..];
        if (file.IndexOfAny(new[] { '/', '\\' }) >= 0)
        {
            return null; // no traversal out of the Faces folder
        }

        var path = Path.Combine(Folder, file);
        // A file in the Faces folder takes precedence over a shipped asset of the same name.
        if (File.Exists(path))
        {
            try { return File.OpenRead(path); }
            catch (Exception ex) { AppRuntime.Log("open face: " + ex.Message); }
        }

        // The asset fallback is tried only for names listed in the manifest, so an unknown name
        // returns null instead of throwing.
        if (Shipped.Any(f => string.Equals(f.File, file, StringComparison.OrdinalIgnoreCase)))
        {
            try { return AssetLoader.Open(new Uri("avares://AldaRix/Assets/faces/" + file)); }
            catch (Exception ex) { AppRuntime.Log("open shipped face: " + ex.Message); }
        }

        return null;
    }

    static readonly Dictionary<string, Bitmap> Cache = new();

    /// <summary>Decode a face for the UI only — decodeWidth 0 keeps the file’s size.</summary>
    public static Bitmap? LoadBitmap(string id, int decodeWidth = 0)
    {
        // Each id and width pair is cached separately. For example, "img:dial.png|0" and
        // "img:dial.png|320" are two entries.
        var key = id + "|" + decodeWidth;
        if (Cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        try
        {
            using var stream = OpenFaceStream(id);
            if (stream is null)
            {
                return null;
            }

            // Decode straight to the size it's drawn at.
            var bmp = decodeWidth > 0
                ? Bitmap.DecodeToWidth(stream, decodeWidth)
                : new Bitmap(stream);
            // Cached bitmaps are never removed, so later calls return the same instance.
            Cache[key] = bmp;
            return bmp;
        }
        catch (Exception ex)
        {
            AppRuntime.Log("load face failed: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Custom rescans the Faces folder on every call. Shipped entries come first, so a shipped id
    /// wins over a custom one.
    /// </summary>
    public static FaceEntry? Find(string id) =>
        Shipped.Concat(Custom()).FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Copy a picked image into the Faces folder so it keeps working if the source disappears.
    /// A source that's already in the folder is used as-is; an existing file of that name is
    /// reused only when it's identical content, otherwise the copy gets a fresh name.
    /// </summary>
    public static FaceImportResult Import(string sourcePath)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return new FaceImportResult(null, false);
        }

        try
        {
            if (!File.Exists(sourcePath))
            {
                return new FaceImportResult(null, false, "الصورة غير موجودة.");
            }

            if (!Supported.Contains(Path.GetExtension(sourcePath).ToLowerInvariant()))
            {
                return new FaceImportResult(null, false, "صيغة الصورة غير مدعومة. استخدم PNG أو JPG أو BMP.");
            }

            var folder = Folder;
            var name = Path.GetFileName(sourcePath);

            // A separator is appended to the folder path before the prefix check, so a sibling
            // folder such as "FacesOld" does not count as inside "Faces".
            if (Path.GetFullPath(sourcePath).StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar,
                                                        StringComparison.OrdinalIgnoreCase))
            {
                return new FaceImportResult(name, true);
            }

            var target = Path.Combine(folder, name);
            if (File.Exists(target))
            {
                // An identical file is reused rather than duplicated, so importing the same image
                // twice yields one file.
                if (SameContent(target, sourcePath))
                {
                    return new FaceImportResult(name, true);
                }

                // For example, if "sun.png" already exists with different bytes, the copy is named
                // "sun (2).png", or the next free number after that.
                name = FaceNaming.NextAvailable(name, n => File.Exists(Path.Combine(folder, n)));
                target = Path.Combine(folder, name);
            }

            // If a file of that name appears after the checks above, the copy throws, and the
            // catch turns that into a failed result.
            File.Copy(sourcePath, target, overwrite: false);
            AppRuntime.Log("face copied to " + target);
            return new FaceImportResult(name, true);
        }
        catch (Exception ex)
        {
            AppRuntime.Log("face copy failed: " + ex.Message);
            return new FaceImportResult(null, false, "تعذّر نسخ الصورة إلى مجلد Faces: " + ex.Message);
        }
    }

    static bool SameContent(string a, string b)
    {
        try
        {
            var ia = new FileInfo(a);
            var ib = new FileInfo(b);
            // Comparing lengths first avoids hashing when the sizes already differ.
            if (ia.Length != ib.Length)
            {
                return false;
            }

            using var sa = File.OpenRead(a);
            using var sb = File.OpenRead(b);
            // Both files are hashed in full with SHA-256, and the digests are compared byte by
            // byte.
            return SHA256.HashData(sa).SequenceEqual(SHA256.HashData(sb));
        }
        catch
        {
            // Any read error counts as different content, which makes Import pick a fresh name.
            return false;
        }
    }
}

/// <summary>File-name logic for copied faces, testable without Avalonia.</summary>
public static class FaceNaming
{
    /// <summary>The name unchanged, or “stem (2).png” etc. while it's taken.</summary>
    public static string NextAvailable(string fileName, Func<string, bool> exists)
    {
        if (!exists(fileName))
        {
            return fileName;
        }

        var stem = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName);
        // Numbers 2 through 999 are tried in order. For example, with "sun.png" and "sun (2).png"
        // taken, the result is "sun (3).png".
        for (var i = 2; i < 1000; i++)
        {
            var candidate = stem + " (" + i + ")" + ext;
            if (!exists(candidate))
            {
                return candidate;
            }
        }

        // Once all 998 numbered names are taken, the first six hex digits of a new GUID are used
        // instead of a number.
        return stem + " (" + Guid.NewGuid().ToString("N")[..6] + ")" + ext;
    }
}
