using TORLAFEN.PrintClient.PrintDriverContract;

namespace TORLAFEN.PrintClientUpdateService.DTO
{
    /// <summary>
    /// The json response from this endpoint looks like this:
    /// {
    ///   "Version": "1.0.0.20250508231822000",
    ///   "DownloadUrl": "&lt;installer download url&gt;",
    ///   "Checksum": "&lt;SHA-512 hex of the installer&gt;",
    ///   "NextCheckInterval": 20000
    /// }
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Deserialized from a dotted version string and compared against this service's assembly
        /// version for inequality only.
        /// </summary>
        public required Version Version { get; set; }
        public required string DownloadUrl { get; set; }
        /// <summary>
        /// SHA-512 hex of the installer, compared case-insensitively with no dashes or whitespace
        /// allowed.
        /// </summary>
        public required string Checksum { get; set; }
        /// <summary>
        /// Seconds until the next check, so 20000 waits about 5.6 hours.
        /// </summary>
        public required int NextCheckInterval { get; set; }
    }
}
