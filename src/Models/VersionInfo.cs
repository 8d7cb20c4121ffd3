/*
 * One entry of the update manifest (versions.json): the version offered, its comparable code, where
 * the installer is, its size in bytes and SHA-256 for checking the download, and release notes.
 */
namespace SolteBex.Models;

public class VersionInfo
{
    public string Version { get; set; } = "";
    public int VersionCode { get; set; }
    public string Url { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
    public string? Notes { get; set; }
}
