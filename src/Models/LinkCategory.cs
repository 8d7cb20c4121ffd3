/*
 * A named group of site links as kept in links.json. The list is created here so that object
 * initialisers can add to it (see DefaultLinks).
 */
namespace SolteBex.Models;

public class LinkCategory
{
    public string Name { get; set; } = "";
    public List<LinkItem> Links { get; set; } = new();
}
