/*
 * Parses a typed clock time into clamped hour and minute values after folding Arabic-Indic digits
 * to ASCII, and formats an hour and minute back as zero-padded HH:mm. TryParse accepts two digit
 * groups split by any listed separator, or a single run of one to four digits, and rejects
 * everything else.
 */
using System;
using System.Text;

namespace SolteBex.Services;

/// <summary>
/// Time-input convenience: parses a typed clock time into hour and minute before use.
/// </summary>
public static class TimeEntry
{
    /// <summary>
    /// The Arabic comma and semicolon sit alongside ASCII punctuation, space and dash, so "7،30"
    /// and "7 - 30" both split into two groups.
    /// </summary>
    private static readonly char[] Separators = { ':', '.', '،', ',', ' ', '؛', ';', '-' };

    /// <summary>
    /// The typed value can arrive as Arabic-Indic digits (IME, paste), which
    /// <see cref="TryParse"/>'s strict 0-9 checks would otherwise reject. Both
    /// Arabic-Indic (U+0660-0669) and Extended Arabic-Indic / Persian (U+06F0-06F9)
    /// blocks are normalized first.
    /// </summary>
    public static string NormalizeDigits(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        var sb = new StringBuilder(text.Length);
        foreach (var ch in text)
        {
            if (ch >= '\u0660' && ch <= '\u0669')
            {
                // The offset within the block maps to the same ASCII digit, so U+0663 becomes '3'.
                // All other characters are copied unchanged.
                sb.Append((char)('0' + (ch - '\u0660')));
            }
            else if (ch >= '\u06F0' && ch <= '\u06F9')
            {
                sb.Append((char)('0' + (ch - '\u06F0')));
            }
            else
            {
                sb.Append(ch);
            }
        }
        return sb.ToString();
    }

    public static bool TryParse(string? text, int maxHour, out int hour, out int minute)
    {
        hour = 0; minute = 0;
        string t = NormalizeDigits(text).Trim();
        if (t.Length == 0)
        {
            return false;
        }

        var parts = t.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        // Both groups must be pure digits. A group too long for int makes int.TryParse fail, and
        // the parse then ends with false.
        if (parts.Length == 2
            && AllDigits(parts[0])
            && AllDigits(parts[1])
            && int.TryParse(parts[0], out int h)
            && int.TryParse(parts[1], out int m))
        {
            // The hour cap is maxHour but never below 1, so maxHour 0 still allows hour 1. With
            // maxHour 23, "25:75" yields 23 and 59.
            hour = Math.Clamp(h, 0, Math.Max(1, maxHour));
            minute = Math.Clamp(m, 0, 59);
            return true;
        }

        if (parts.Length == 1 && AllDigits(parts[0]))
        {
            string d = parts[0];
            switch (d.Length)
            {
                // One or two digits are the hour alone, so "9" gives 9 and 0.
                case 1 or 2:
                    if (int.TryParse(d, out int hh))
                    {
                        hour = Math.Clamp(hh, 0, Math.Max(1, maxHour));
                        minute = 0;
                        return true;
                    }
                    break;
                case 3 or 4:
                    // The last two digits become the minutes, so "930" gives 9 and 30 and "1245"
                    // gives 12 and 45. Five or more digits fall through to false.
                    string hs = d[..^2], ms = d[^2..];
                    if (int.TryParse(hs, out int hv) && int.TryParse(ms, out int mv))
                    {
                        hour = Math.Clamp(hv, 0, Math.Max(1, maxHour));
                        minute = Math.Clamp(mv, 0, 59);
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    private static bool AllDigits(string text)
    {
        if (text.Length == 0)
        {
            return false;
        }

        foreach (var ch in text)
        {
            if (ch < '0' || ch > '9')
            {
                return false;
            }
        }
        return true;
    }

    public static string Format(int hour, int minute) => hour.ToString("00") + ":" + minute.ToString("00");
}
