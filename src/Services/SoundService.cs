/*
 * The alarm sounds: four built-in tones, generated once as .wav files into the Sounds folder of
 * the data directory, and the user's own files, copied into the same folder. ResolveFile picks the
 * file an alarm plays, falling back to its built-in tone. Play and Stop drive Windows' winmm
 * (PlaySound for WAV, MCI for other formats); on other systems they only log what would play.
 */
using System.Runtime.InteropServices;

namespace SolteBex.Services;

/// <summary>A built-in tone: the id stored in alarms and the Arabic name shown to the user.</summary>
public sealed record BuiltinSound(string Id, string Name);

public static class SoundService
{
    /// <summary>The first one is the fallback for unknown ids.</summary>
    public static readonly BuiltinSound[] Builtins =
    {
        new("classic", "كلاسيكي"),
        new("bell", "جرس"),
        new("chime", "رنين هادئ"),
        new("pulse", "نبضات سريعة"),
    };

    private const int SampleRate = 22050;
    private const string MciAlias = "alarmsound";
    private static bool _mciOpen;

    public static string SoundsDirectory
    {
        get
        {
            var dir = Path.Combine(StorageService.DataDirectory, "Sounds");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>The display name of a built-in id; unknown ids get the first built-in's name.</summary>
    public static string NameOf(string? id) =>
        (Builtins.FirstOrDefault(b => b.Id == id) ?? Builtins[0]).Name;

    private static string BuiltinPath(string id) => Path.Combine(SoundsDirectory, id + ".wav");

    /// <summary>Writes the .wav of each built-in tone that is not there yet.</summary>
    public static void EnsureBuiltinFiles()
    {
        foreach (var builtin in Builtins)
        {
            try
            {
                var path = BuiltinPath(builtin.Id);
                if (!File.Exists(path))
                {
                    File.WriteAllBytes(path, Wav(Tone(builtin.Id)));
                }
            }
            catch (Exception ex)
            {
                AppRuntime.Log($"cannot write sound {builtin.Id}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Copies a chosen sound file into the Sounds folder, so the alarm keeps working after the
    /// original moves. A file already inside the folder is kept as it is; a different file with
    /// the same name gets a numbered name. On failure the original path comes back with a problem.
    /// </summary>
    public static (string Path, bool Copied, string? Problem) ImportCustomSound(string path)
    {
        try
        {
            var full = Path.GetFullPath(path);
            var folder = SoundsDirectory;
            if (string.Equals(Path.GetDirectoryName(full), folder, StringComparison.OrdinalIgnoreCase))
            {
                return (full, false, File.Exists(full) ? null : "ملف الصوت غير موجود: " + Path.GetFileName(full));
            }

            if (!File.Exists(full))
            {
                return (path, false, "ملف الصوت غير موجود: " + Path.GetFileName(full));
            }

            var name = Path.GetFileNameWithoutExtension(full);
            var extension = Path.GetExtension(full);
            var target = Path.Combine(folder, name + extension);
            for (var i = 2; File.Exists(target); i++)
            {
                // The same file imported again (same size) is reused instead of copied twice.
                if (new FileInfo(target).Length == new FileInfo(full).Length)
                {
                    return (target, false, null);
                }

                target = Path.Combine(folder, $"{name} ({i}){extension}");
            }

            File.Copy(full, target);
            return (target, true, null);
        }
        catch (Exception ex)
        {
            return (path, false, "تعذر نسخ ملف الصوت: " + ex.Message);
        }
    }

    /// <summary>The user's file when it exists, otherwise the built-in tone's file.</summary>
    public static string ResolveFile(string? file, string? builtinId)
    {
        if (!string.IsNullOrWhiteSpace(file) && File.Exists(file))
        {
            return file;
        }

        return BuiltinPath((Builtins.FirstOrDefault(b => b.Id == builtinId) ?? Builtins[0]).Id);
    }

    /// <summary>Plays a file, once or looping until <see cref="Stop"/>; stops any earlier sound.</summary>
    public static void Play(string path, bool loop)
    {
        if (!OperatingSystem.IsWindows())
        {
            AppRuntime.Log($"sound: would play {path}{(loop ? " in a loop" : "")}");
            return;
        }

        Stop();
        if (!File.Exists(path))
        {
            AppRuntime.Log($"sound: file missing {path}");
            return;
        }

        if (string.Equals(Path.GetExtension(path), ".wav", StringComparison.OrdinalIgnoreCase))
        {
            var flags = SndFilename | SndAsync | SndNoDefault | (loop ? SndLoop : 0);
            if (!PlaySound(path, IntPtr.Zero, flags))
            {
                AppRuntime.Log($"sound: PlaySound failed for {path}");
            }

            return;
        }

        // MP3, WMA and AIFF go through MCI, which PlaySound cannot play.
        if (mciSendString($"open \"{path}\" type mpegvideo alias {MciAlias}", null, 0, IntPtr.Zero) != 0)
        {
            AppRuntime.Log($"sound: MCI cannot open {path}");
            return;
        }

        _mciOpen = true;
        mciSendString($"play {MciAlias}{(loop ? " repeat" : "")}", null, 0, IntPtr.Zero);
    }

    public static void Stop()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        PlaySound(null, IntPtr.Zero, 0);
        if (_mciOpen)
        {
            mciSendString($"close {MciAlias}", null, 0, IntPtr.Zero);
            _mciOpen = false;
        }
    }

    // ── Generated tones: 16-bit mono PCM ──

    private static short[] Tone(string id)
    {
        var samples = new List<short>();
        switch (id)
        {
            case "bell":
                // One struck bell with overtones, fading over two seconds.
                Add(samples, 2.0, t => Math.Exp(-2.2 * t) * (Math.Sin(Tau * 660 * t) + 0.5 * Math.Sin(Tau * 1320 * t) + 0.25 * Math.Sin(Tau * 1980 * t)) / 1.75);
                break;
            case "chime":
                // Three soft falling notes.
                foreach (var f in new[] { 1046.5, 784.0, 659.3 })
                {
                    Add(samples, 0.6, t => Math.Exp(-4 * t) * Math.Sin(Tau * f * t));
                }

                break;
            case "pulse":
                // Eight short high beeps.
                for (var i = 0; i < 8; i++)
                {
                    Add(samples, 0.08, t => Math.Sin(Tau * 1200 * t));
                    Add(samples, 0.07, _ => 0);
                }

                break;
            default:
                // The classic double beep, twice, then a pause.
                for (var i = 0; i < 2; i++)
                {
                    Add(samples, 0.15, t => Math.Sin(Tau * 880 * t));
                    Add(samples, 0.08, _ => 0);
                    Add(samples, 0.15, t => Math.Sin(Tau * 880 * t));
                    Add(samples, 0.35, _ => 0);
                }

                break;
        }

        return samples.ToArray();
    }

    private const double Tau = 2 * Math.PI;

    private static void Add(List<short> samples, double seconds, Func<double, double> wave)
    {
        var count = (int)(seconds * SampleRate);
        for (var i = 0; i < count; i++)
        {
            var t = (double)i / SampleRate;
            // A 5 ms fade at each end keeps the cuts from clicking.
            var edge = Math.Min(1.0, Math.Min(i, count - 1 - i) / (0.005 * SampleRate));
            samples.Add((short)(Math.Clamp(wave(t), -1, 1) * edge * 0.8 * short.MaxValue));
        }
    }

    private static byte[] Wav(short[] samples)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        var dataBytes = samples.Length * 2;
        writer.Write("RIFF"u8);
        writer.Write(36 + dataBytes);
        writer.Write("WAVE"u8);
        writer.Write("fmt "u8);
        writer.Write(16);
        writer.Write((short)1); // PCM
        writer.Write((short)1); // mono
        writer.Write(SampleRate);
        writer.Write(SampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(dataBytes);
        foreach (var sample in samples)
        {
            writer.Write(sample);
        }

        writer.Flush();
        return stream.ToArray();
    }

    // ── winmm ──

    private const uint SndAsync = 0x0001;
    private const uint SndNoDefault = 0x0002;
    private const uint SndLoop = 0x0008;
    private const uint SndFilename = 0x00020000;

    [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "PlaySoundW")]
    private static extern bool PlaySound(string? sound, IntPtr module, uint flags);

    [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "mciSendStringW")]
    private static extern int mciSendString(string command, System.Text.StringBuilder? returnText, int returnLength, IntPtr callback);
}
