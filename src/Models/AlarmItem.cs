namespace SolteBex.Models;

public class AlarmItem
{
}
