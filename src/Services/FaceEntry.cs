/*
 * Declares the record for one choosable clock face and the record reporting how an image import
 * went.
 */
namespace SolteBex.Services;

/// <summary>
/// One choosable clock face.
/// </summary>
public sealed record FaceEntry(string Id, string File, string Name, bool Light, bool Shipped)
{
    /// <summary>
    /// Builds the face Id by putting the fixed img: tag before the file name, so the same file name
    /// always gives the same Id.
    /// </summary>
    public static string IdFor(string fileName) => "img:" + fileName;
}

/// <summary>Outcome of importing a clock face image.</summary>
public sealed record FaceImportResult(string? File, bool Copied, string? Problem = null);
