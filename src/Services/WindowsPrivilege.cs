namespace SolteBex.Services;

public static class WindowsPrivilege
{
}
