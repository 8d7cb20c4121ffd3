/*
 * Three enums describe a power-off: its mode, its repeat pattern and its trigger kind.
 */
namespace SolteBex.Models;

public enum ShutdownMode
{
    Normal,
    Force,
    Sleep,
    Hibernate,
}

public enum ShutdownRepeat
{
    Once,
    Daily,
    SelectedDays,
}

public enum ShutdownTrigger
{
    Duration,

    AtTime,

    OnDate,
}
