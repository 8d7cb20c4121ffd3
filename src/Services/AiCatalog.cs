/*
 * Holds a fixed, in-memory catalog of AI websites grouped by category, with Arabic titles and
 * descriptions, for the app to show as a browsable list. Nothing here is read from disk or the
 * network: a static initializer builds the whole catalog once, and it does not change afterwards.
 * Each group is built from a title, a one-line blurb of what its sites are for, and its own list
 * of sites. Each site is built from a display name, a web address and a short description. Readers
 * reach the groups through one read-only property, in the order they are written here.
 */
namespace SolteBex.Services;

/// <summary>
/// كتالوج مواقع الذكاء الاصطناعي، مقسّمة إلى مجموعات.
/// </summary>
public static class AiCatalog
{
    /// <summary>
    /// Initialized once, before the class is first used, and the same list instance is returned on
    /// every read afterwards, so all callers share it. The property has no setter and is typed as a
    /// read-only list, so code working through it can enumerate and index groups but cannot add,
    /// remove or reorder them. Group order, and site order within each group, are exactly the
    /// declaration order below; nothing sorts them, so moving an entry here moves it in any list
    /// built from this property.
    /// </summary>
    public static IReadOnlyList<AiGroup> Groups { get; } = new List<AiGroup>
    {
        new("محادثة ومساعدون", "اسأل، اكتب، حلّل، ولخّص في محادثة واحدة.", new List<AiSite>
        {
            new("ChatGPT", "https://chatgpt.com", "الأشهر في المحادثة والكتابة والتحليل"),
            new("Claude", "https://claude.ai", "قوي في النصوص الطويلة والملفات"),
            new("Gemini", "https://gemini.google.com", "مساعد جوجل مع بحثها وخدماتها"),
            new("Copilot", "https://copilot.microsoft.com", "مساعد مايكروسوفت في ويندوز وأوفيس"),
            new("Grok", "https://grok.com", "مساعد x مع أخبار اللحظة"),
            new("DeepSeek", "https://chat.deepseek.com", "مجاني وقوي في البرمجة والرياضيات"),
        }),

        new("كتابة وصياغة", "تحسين النص وإعادة صياغته وتصحيح لغته.", new List<AiSite>
        {
            new("QuillBot", "https://quillbot.com", "إعادة صياغة وتلخيص النصوص"),
            new("Grammarly", "https://grammarly.com", "تصحيح الكتابة الإنجليزية وتحسينها"),
            new("Wordtune", "https://wordtune.com", "إعادة كتابة الجملة بصيغ مختلفة"),
        }),

        new("صور", "توليد صور من وصف مكتوب وتعديلها.", new List<AiSite>
        {
            new("Midjourney", "https://midjourney.com", "أقوى مولّد صور فني"),
            new("Adobe Firefly", "https://firefly.adobe.com", "صور من أدوبي بترخيص تجاري"),
            new("Leonardo AI", "https://leonardo.ai", "صور ورسوم بأسلوب تتحكم فيه"),
            new("Ideogram", "https://ideogram.ai", "الأفضل في كتابة النص داخل الصورة"),
            new("DreamStudio", "https://dreamstudio.ai", "واجهة Stable Diffusion الرسمية"),
            new("Bing Image Creator", "https://www.bing.com/create", "توليد صور مجاني من مايكروسوفت"),
        }),

        new("فيديو", "مقاطع فيديو مولّدة أو محسّنة بالذكاء الاصطناعي.", new List<AiSite>
        {
            new("Sora", "https://sora.com", "توليد فيديو من وصف نصي"),
            new("Runway", "https://runwayml.com", "توليد وتحرير فيديو احترافي"),
            new("Luma Dream Machine", "https://lumalabs.ai", "فيديو قصير من صورة أو نص"),
            new("Kling AI", "https://klingai.com", "فيديو واقعي من نص أو صورة"),
            new("Pika", "https://pika.art", "مؤثرات وفيديوهات قصيرة سريعة"),
            new("HeyGen", "https://heygen.com", "أفاتار متكلم ودبلجة للفيديو"),
        }),

        new("صوت وموسيقى", "تعليق صوتي، أغانٍ، وتنقية الصوت.", new List<AiSite>
        {
            new("ElevenLabs", "https://elevenlabs.io", "تحويل النص إلى صوت بشري واقعي"),
            new("Suno", "https://suno.com", "أغانٍ كاملة من وصف بسيط"),
            new("Udio", "https://udio.com", "موسيقى وأغانٍ بجودة عالية"),
            new("Murf", "https://murf.ai", "تعليق صوتي للفيديوهات والعروض"),
            new("Adobe Podcast", "https://podcast.adobe.com", "تنقية الصوت من الضوضاء والصدى"),
        }),

        new("برمجة", "كتابة الكود ومراجعته وإصلاح الأخطاء.", new List<AiSite>
        {
            new("GitHub Copilot", "https://github.com/features/copilot", "مساعد الكود داخل محرّرك"),
            new("Cursor", "https://cursor.com", "محرّر أكواد مبني على الذكاء الاصطناعي"),
            new("Windsurf", "https://windsurf.com", "محرّر يكتب ويعدّل المشروع كاملًا"),
            new("Replit", "https://replit.com", "اكتب وشغّل الكود من المتصفح"),
            new("v0", "https://v0.dev", "واجهات ويب جاهزة من وصف"),
            new("Bolt", "https://bolt.new", "تطبيق ويب كامل من فكرة واحدة"),
        }),

        new("بحث ودراسة", "بحث بمصادر وأوراق علمية وتلخيصها.", new List<AiSite>
        {
            new("Perplexity", "https://perplexity.ai", "بحث يجيب ويذكر مصادره"),
            new("NotebookLM", "https://notebooklm.google.com", "اسأل مستنداتك وملفاتك"),
            new("Elicit", "https://elicit.com", "مراجعة الأوراق العلمية بسرعة"),
            new("Consensus", "https://consensus.app", "إجابات من نتائج الدراسات"),
            new("SciSpace", "https://typeset.io", "قراءة الأبحاث وفهم معادلاتها"),
        }),

        new("تصميم وعروض", "عروض تقديمية وتصاميم جاهزة بلا خبرة.", new List<AiSite>
        {
            new("Canva", "https://canva.com", "تصاميم وعروض مع أدوات ذكية"),
            new("Gamma", "https://gamma.app", "عرض تقديمي كامل من نص"),
            new("Beautiful.ai", "https://beautiful.ai", "عروض تنسّق نفسها تلقائيًا"),
            new("Microsoft Designer", "https://designer.microsoft.com", "تصاميم ومنشورات سريعة"),
            new("Napkin", "https://napkin.ai", "رسوم توضيحية من أفكارك"),
            new("Figma", "https://figma.com", "تصميم واجهات مع ميزات ذكية"),
        }),

        new("ترجمة وتفريغ", "ترجمة دقيقة وتفريغ الاجتماعات والتسجيلات.", new List<AiSite>
        {
            new("DeepL", "https://deepl.com", "ترجمة أدق من الترجمة العادية"),
            new("Google Translate", "https://translate.google.com", "ترجمة فورية لأكثر من مئة لغة"),
            new("Otter.ai", "https://otter.ai", "تفريغ الاجتماعات وملاحظاتها"),
            new("Fireflies.ai", "https://fireflies.ai", "تسجيل الاجتماعات وتفريغها"),
            new("Notta", "https://notta.ai", "تفريغ الصوت والفيديو إلى نص"),
        }),

        new("وكلاء وإنتاجية", "وكلاء ينفّذون مهامًا ويربطون تطبيقاتك.", new List<AiSite>
        {
            new("Manus", "https://manus.im", "وكيل ينفّذ المهمة من أولها لآخرها"),
            new("Devin", "https://devin.ai", "وكيل برمجي يعمل على المشروع"),
            new("Zapier", "https://zapier.com", "ربط التطبيقات وأتمتة الخطوات"),
            new("Make", "https://make.com", "أتمتة مرئية بين الخدمات"),
            new("Notion", "https://notion.so", "ملاحظات ومستندات بمحرّك ذكي"),
        }),
    };
}
