namespace SolteBex.Models;

public class LinkItem
{
}
