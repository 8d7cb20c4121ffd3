/*
 * Links tab: an imported file replaces the links the view shows, a broken file is refused and
 * changes nothing, and an exported file imports back.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SolteBex.Services;
using SolteBex.Views;
using Xunit;

namespace SolteBex.Tests;

public class LinksTests
{
    [AvaloniaFact]
    public void Import_replaces_links_broken_file_changes_nothing_and_export_imports_back()
    {
        // links.json lives next to the executable; start from the defaults on every run.
        File.Delete(Path.Combine(AppContext.BaseDirectory, LinkService.FileName));
        var view = new LinksView();
        var groups = view.FindControl<StackPanel>("GroupsHost")!;
        var status = view.FindControl<TextBlock>("StatusText")!;
        Assert.Equal(DefaultLinks.Create().Count, groups.Children.Count);

        var dir = Directory.CreateTempSubdirectory().FullName;
        var good = Path.Combine(dir, "good.json");
        File.WriteAllText(good, """[{"name":"عمل","links":[{"title":"مثال","url":"https://example.com"},{"title":"سيئ","url":"ftp://x"}]}]""");
        view.Import(good);
        Assert.Single(groups.Children);
        Assert.Equal("تم استيراد 1 موقعًا في 1 تصنيفًا.", status.Text);

        var broken = Path.Combine(dir, "broken.json");
        File.WriteAllText(broken, "{ not json");
        view.Import(broken);
        Assert.StartsWith("تعذر قراءة ملف الروابط", status.Text);
        Assert.Equal("عمل", Assert.Single(LinkService.Load(out _, out _)).Name);

        var exported = Path.Combine(dir, "out.json");
        Assert.True(LinkService.ExportTo(exported, out _));
        Assert.True(LinkService.ImportFrom(exported, out var categories, out var links, out _));
        Assert.Equal((1, 1), (categories, links));
    }
}
