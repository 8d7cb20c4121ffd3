/*
 * Three possible results of starting a power-off; Started is the default value, zero.
 */
namespace SolteBex.Services;
public enum ShutdownOutcome
{
    Started,
    DryRun,
    Failed,
}
