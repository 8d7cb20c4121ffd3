/*
 * Turns a typed phone number into a digits-only form and builds a wa.me chat link from it, with an
 * optional percent-encoded prefilled message. Digit folding is delegated to
 * TimeEntry.NormalizeDigits, and an empty result falls back to the fixed support number.
 */
using System;
using System.Text;

namespace SolteBex.Services;

/// <summary>
/// Normalizes a phone number and builds a wa.me link.
/// </summary>
public static class WhatsAppLink
{
    public const string SupportNumber = "200000000000";

    public const string PrefillMessage = "السلام عليكم، لدي استفسار عن برنامج ساعة مسار الاحترافية.";

    public const string Greeting = "السلام عليكم، معك من برنامج ساعة مسار الاحترافية.";

    /// <summary>
    /// Folds Arabic-Indic digits to Western digits and drops every other character.
    /// </summary>
    public static string NormalizeNumber(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "";
        }

        // Example: "+٢٠ 100-123" folds to "+20 100-123", and only "20100123" is kept because the
        // plus sign, spaces and dashes are dropped.
        var sb = new StringBuilder(raw!.Length);
        foreach (var ch in TimeEntry.NormalizeDigits(raw))
        {
            if (ch >= '0' && ch <= '9')
            {
                sb.Append(ch);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Builds a wa.me link; an empty number falls back to the support number.
    /// </summary>
    public static string Build(string? number, string? message)
    {
        var digits = NormalizeNumber(number);
        if (digits.Length == 0)
        {
            digits = SupportNumber;
        }

        var url = "https://wa.me/" + digits;
        if (!string.IsNullOrWhiteSpace(message))
        {
            // EscapeDataString percent-encodes spaces and the Arabic text as UTF-8 bytes, so the
            // whole message stays a single query value.
            url = url + "?text=" + Uri.EscapeDataString(message);
        }
        return url;
    }

    public static string BuildSupport() => Build(SupportNumber, PrefillMessage);

    public static string BuildGreeting(string? number) => Build(number, Greeting);
}
