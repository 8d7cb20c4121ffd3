/*
 * Reads and writes the program's JSON files in the user's data folder. A missing or unreadable
 * file gives the caller's fallback value, so a first start or a damaged file never stops the app.
 */
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SolteBex.Services;

public static class StorageService
{
    static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// The per-user data folder; it is created on first use.
    /// </summary>
    public static string DataDirectory
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AldaRix");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static string PathFor(string file) => Path.Combine(DataDirectory, file);

    public static T Load<T>(string file, Func<T> factory)
    {
        try
        {
            var path = PathFor(file);
            if (!File.Exists(path)) return factory();
            return Deserialize<T>(File.ReadAllText(path)) ?? factory();
        }
        catch (Exception ex)
        {
            AppRuntime.Log($"cannot read {file}: {ex.Message}");
            return factory();
        }
    }

    public static void Save<T>(string file, T value)
    {
        // Written to a temporary file first so a crash mid-write leaves the old file intact.
        var path = PathFor(file);
        var temp = path + ".tmp";
        File.WriteAllText(temp, Serialize(value));
        File.Move(temp, path, overwrite: true);
    }

    public static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Options);

    public static T? Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
}
