namespace SolteBex.Models;

public class LinkCategory
{
}
