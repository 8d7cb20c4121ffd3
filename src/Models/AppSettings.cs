namespace SolteBex.Models;

public class AppSettings
{
}
