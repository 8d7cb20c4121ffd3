/*
 * Arabic names for week days, Gregorian and Hijri months, and durations written the way Arabic
 * counts: one and two take the singular and dual words, three to ten the plural, and eleven and up
 * the singular again ("دقيقة", "دقيقتين", "3 دقائق", "15 دقيقة").
 */
namespace SolteBex.Services;

public static class ArabicText
{
    private static readonly string[] Days =
        ["الأحد", "الاثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت"];

    /// <summary>January to December.</summary>
    public static readonly IReadOnlyList<string> MonthNames =
        ["يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو", "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر"];

    /// <summary>Muharram to Dhu al-Hijjah.</summary>
    public static readonly IReadOnlyList<string> HijriMonths =
        ["محرم", "صفر", "ربيع الأول", "ربيع الآخر", "جمادى الأولى", "جمادى الآخرة", "رجب", "شعبان", "رمضان", "شوال", "ذو القعدة", "ذو الحجة"];

    public static string DayName(DayOfWeek day) => Days[(int)day];

    /// <summary>Month 1 to 12.</summary>
    public static string MonthName(int month) => MonthNames[month - 1];

    /// <summary>A span as days, hours and minutes, e.g. "ساعتين و5 دقائق"; under a minute is "أقل من دقيقة".</summary>
    public static string Duration(TimeSpan span)
    {
        var parts = new List<string>();
        if (span.Days > 0) parts.Add(Count(span.Days, "يوم", "يومين", "أيام"));
        if (span.Hours > 0) parts.Add(Count(span.Hours, "ساعة", "ساعتين", "ساعات"));
        if (span.Minutes > 0) parts.Add(Count(span.Minutes, "دقيقة", "دقيقتين", "دقائق"));
        return parts.Count == 0 ? "أقل من دقيقة" : string.Join(" و", parts);
    }

    /// <summary>"كل" and a repeat length in minutes, e.g. "كل دقيقتين", "كل ساعة".</summary>
    public static string EveryDuration(int minutes) =>
        "كل " + Duration(TimeSpan.FromMinutes(Math.Max(1, minutes)));

    private static string Count(int n, string one, string two, string few) => n switch
    {
        1 => one,
        2 => two,
        <= 10 => $"{n} {few}",
        _ => $"{n} {one}",
    };
}
