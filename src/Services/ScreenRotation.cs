/*
 * Rotation angles whose numeric values equal their degrees, plus four possible rotation outcomes.
 */
namespace SolteBex.Services;

public enum ScreenRotation
{
    Normal = 0,
    Rotate90 = 90,
    Rotate180 = 180,
    Rotate270 = 270,
}

public enum RotationOutcome
{
    AlreadyThere,
    Applied,
    Rejected,
    Ignored,
}
