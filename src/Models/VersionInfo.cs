namespace SolteBex.Models;

public class VersionInfo
{
}
