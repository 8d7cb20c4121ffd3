namespace SolteBex.Models;

public class ShutdownSchedule
{
}
