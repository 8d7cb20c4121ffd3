namespace SolteBex.Services;

public static class ArabicText
{
}
