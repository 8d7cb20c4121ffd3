/*
 * Four alarm repeat choices; Once is the default value, zero.
 */
using SolteBex.Services;

namespace SolteBex.Models;

public enum AlarmRepeat
{
    Once,
    Daily,
    EveryNDays,
    Interval,
}
