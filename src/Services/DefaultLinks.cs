/*
 * Builds the starting set of link categories, each a named group of titled web addresses, in the
 * order they are written here. Each call constructs new LinkCategory and LinkItem objects, so a
 * caller can edit, reorder or save the returned list without changing what a later call returns.
 * Nothing checks for duplicate titles or addresses; the list is taken as written, and every
 * address is an absolute https URL.
 */
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// The shortcut list a fresh install starts with.
/// </summary>
public static class DefaultLinks
{
    /// <summary>
    /// The outer brackets are a collection expression that yields a List&lt;LinkCategory&gt;
    /// holding eight categories, with categories and their links kept in insertion order.
    /// </summary>
    public static List<LinkCategory> Create() =>
    [
        new LinkCategory
        {
            // The Links = { ... } form below assigns no new collection. It calls Add on the
            // collection the LinkCategory object already holds, so these initialisers only work
            // while LinkCategory creates that collection itself.
            Name = "محركات البحث",
            Links =
            {
                new LinkItem { Title = "جوجل", Url = "https://www.google.com" },
                new LinkItem { Title = "جوجل مصر", Url = "https://www.google.com.eg" },
                new LinkItem { Title = "بينج", Url = "https://www.bing.com" },
                new LinkItem { Title = "DuckDuckGo", Url = "https://duckduckgo.com" },
            },
        },
        new LinkCategory
        {
            Name = "التواصل الاجتماعي",
            Links =
            {
                new LinkItem { Title = "فيسبوك", Url = "https://www.facebook.com" },
                new LinkItem { Title = "إنستجرام", Url = "https://www.instagram.com" },
                new LinkItem { Title = "إكس (تويتر)", Url = "https://x.com" },
                new LinkItem { Title = "تيك توك", Url = "https://www.tiktok.com" },
                new LinkItem { Title = "واتساب ويب", Url = "https://web.whatsapp.com" },
                new LinkItem { Title = "تليجرام ويب", Url = "https://web.telegram.org" },
                new LinkItem { Title = "لينكد إن", Url = "https://www.linkedin.com" },
                new LinkItem { Title = "سناب شات", Url = "https://www.snapchat.com" },
            },
        },
        new LinkCategory
        {
            Name = "الأخبار",
            Links =
            {
                new LinkItem { Title = "بي بي سي عربي", Url = "https://www.bbc.com/arabic" },
                new LinkItem { Title = "الجزيرة نت", Url = "https://www.aljazeera.net" },
                new LinkItem { Title = "اليوم السابع", Url = "https://www.youm7.com" },
                new LinkItem { Title = "المصري اليوم", Url = "https://www.almasryalyoum.com" },
                new LinkItem { Title = "مصراوي", Url = "https://www.masrawy.com" },
                new LinkItem { Title = "سكاي نيوز عربية", Url = "https://www.skynewsarabia.com" },
                new LinkItem { Title = "CNN بالعربية", Url = "https://arabic.cnn.com" },
            },
        },
        new LinkCategory
        {
            Name = "أدوات يومية",
            Links =
            {
                new LinkItem { Title = "جيميل", Url = "https://mail.google.com" },
                new LinkItem { Title = "جوجل درايف", Url = "https://drive.google.com" },
                new LinkItem { Title = "جوجل ترجمة", Url = "https://translate.google.com" },
                new LinkItem { Title = "خرائط جوجل", Url = "https://www.google.com/maps" },
                new LinkItem { Title = "جوجل كالندر", Url = "https://calendar.google.com" },
                new LinkItem { Title = "كانفا", Url = "https://www.canva.com" },
                new LinkItem { Title = "ChatGPT", Url = "https://chatgpt.com" },
                new LinkItem { Title = "Gemini", Url = "https://gemini.google.com" },
                new LinkItem { Title = "قياس سرعة الإنترنت", Url = "https://www.speedtest.net" },
            },
        },
        new LinkCategory
        {
            Name = "تسوق",
            Links =
            {
                new LinkItem { Title = "أمازون مصر", Url = "https://www.amazon.eg" },
                new LinkItem { Title = "نون مصر", Url = "https://www.noon.com/egypt-ar/" },
                new LinkItem { Title = "جوميا مصر", Url = "https://www.jumia.com.eg" },
                new LinkItem { Title = "أوليكس مصر", Url = "https://www.olx.com.eg" },
                new LinkItem { Title = "علي إكسبريس", Url = "https://www.aliexpress.com" },
            },
        },
        new LinkCategory
        {
            Name = "فيديو وترفيه",
            Links =
            {
                new LinkItem { Title = "يوتيوب", Url = "https://www.youtube.com" },
                new LinkItem { Title = "نتفليكس", Url = "https://www.netflix.com" },
                new LinkItem { Title = "شاهد", Url = "https://shahid.mbc.net" },
                new LinkItem { Title = "سبوتيفاي", Url = "https://open.spotify.com" },
            },
        },
        new LinkCategory
        {
            Name = "أدوات فنية وشبكات",
            Links =
            {
                new LinkItem { Title = "ميكروتك", Url = "https://mikrotik.com" },
                new LinkItem { Title = "كلاودفلير", Url = "https://www.cloudflare.com" },
                new LinkItem { Title = "تيم فيور", Url = "https://www.teamviewer.com" },
                new LinkItem { Title = "أني ديسك", Url = "https://anydesk.com" },
                new LinkItem { Title = "مايكروسوفت", Url = "https://www.microsoft.com" },
                new LinkItem { Title = "دعم ويندوز", Url = "https://support.microsoft.com" },
            },
        },
        new LinkCategory
        {
            Name = "تعليم",
            Links =
            {
                new LinkItem { Title = "كورسيرا", Url = "https://www.coursera.org" },
                new LinkItem { Title = "يوديمي", Url = "https://www.udemy.com" },
                new LinkItem { Title = "خان أكاديمي عربي", Url = "https://ar.khanacademy.org" },
                new LinkItem { Title = "دولينجو", Url = "https://www.duolingo.com" },
            },
        },
    ];
}
