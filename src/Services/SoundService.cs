namespace SolteBex.Services;

public static class SoundService
{
}
