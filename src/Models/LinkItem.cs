/*
 * One site link in links.json: the title shown on its button and the http(s) address it opens.
 */
namespace SolteBex.Models;

public class LinkItem
{
    public string Title { get; set; } = "";
    public string Url { get; set; } = "";
}
