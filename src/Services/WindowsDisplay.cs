namespace SolteBex.Services;

public static class WindowsDisplay
{
}
