/*
 * Turns the result of a display rotation attempt into one RotationOutcome by checking in a fixed
 * order. It checks whether the display is already at the target, then whether the status code is
 * nonzero, then whether the read-back is missing or differs. The order matters: a display already
 * at the target counts as AlreadyThere whatever the code says.
 */
namespace SolteBex.Services;

/// <summary>
/// How a rotation request turned out once Windows had answered.
/// </summary>
public static class RotationVerdict
{
    /// <summary>
    /// What a display change ended up doing.
    /// <para>
    /// <paramref name="code"/> is the status the display change gave back;
    /// <paramref name="current"/> is where the display actually stands afterwards;
    /// <paramref name="after"/> is the rotation read back after the change — it
    /// is <c>null</c> when that lookup did not happen at all.
    /// </para>
    /// </summary>
    public static RotationOutcome Decide(
        int code,
        ScreenRotation target,
        ScreenRotation current,
        ScreenRotation? after)
    {
        if (current == target)
            return RotationOutcome.AlreadyThere;

        if (code != 0)
            return RotationOutcome.Rejected;

        // A zero code with no read-back yields Ignored rather than Applied, so Applied is only
        // reported when reading the rotation back shows the target.
        if (after is null)
            return RotationOutcome.Ignored;

        return after == target ? RotationOutcome.Applied : RotationOutcome.Ignored;
    }
}
