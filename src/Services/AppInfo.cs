/*
 * Holds the program's fixed display strings, contact numbers, update feed address and version
 * values as constants and computed properties for the rest of the program to read. The version
 * string comes from the running assembly. VersionCode folds it into one integer so two versions
 * can be compared as plain numbers.
 */
namespace SolteBex.Services;

public static class AppInfo
{
    public const string AppName = "ساعة مسار الاحترافية";

    public const string HeaderTitle = "ساعة مسار الاحترافية";

    public const string CompanyShort = "شركة مسار";

    public const string CompanyFullName = "شركة مسار للحلول البرمجية المتكاملة والأنظمة المحاسبية والتجارية";

    public const string Phone1 = "01000000001";

    public const string Phone2 = "01000000002";

    public const string Phone3 = "01000000003";

    public const string SupportMobile = "01000000003";

    public const string Blurb = "ساعة مسار الاحترافية برنامج سطح مكتب لويندوز يجمع الساعة التناظرية والرقمية مع التاريخ الهجري، "
        + "وتنبيهات متعددة بتكرار ومواعيد وتاريخ محدد، وجدولة إغلاق الكمبيوتر أو السكون أو الإسبات، "
        + "واختصارات لمواقعك المفضلة مع استيراد وتصدير، وضبط اتجاه الشاشة ودقتها، "
        + "وتشغيل تلقائي مع ويندوز، وتحديث ذاتي من داخل البرنامج.";

    public const string VersionsUrl = "https://clock-updates.example/versions.json";

    /// <summary>
    /// The manifest address the update checks use: the ALDARIX_UPDATE_URL environment variable
    /// when set (e.g. a local server), otherwise VersionsUrl.
    /// </summary>
    public static string UpdateManifestUrl =>
        Environment.GetEnvironmentVariable("ALDARIX_UPDATE_URL") is { Length: > 0 } url ? url : VersionsUrl;

    /// <summary>Name of the logo file.</summary>
    public const string LogoFileName = "logo.png";

    /// <summary>
    /// Reads the executing assembly's version as four dot-separated parts, and falls back to the
    /// fixed string when the assembly carries no version.
    /// </summary>
    public static string Version =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(4) ?? "1.0.0.0";

    public static string VersionLabel => "الإصدار " + Version;

    /// <summary>
    /// The version as a single comparable number (1.0.0.9 -> 1000009).
    /// </summary>
    public static int VersionCode
    {
        get
        {
            var parts = Version.Split('.');
            var code = 0;
            foreach (var part in parts)
                code = code * 100 + (int.TryParse(part, out var n) ? Math.Clamp(n, 0, 99) : 0);
            return code;
        }
    }

    public static readonly TimeSpan UpdateInterval = TimeSpan.FromHours(6);
}
