using System.Security;

namespace TORLAFEN.PrintClient.Generic;

/// <summary>
/// Credentials of a print user
/// </summary>
public class PrintUser
{
    /// <summary>
    /// Kept as SecureString so the values are not held as ordinary strings.
    /// </summary>
    public SecureString Username { get; set; }
    public SecureString Password { get; set; }
    public SecureString Domain { get; set; }
    /// <summary>
    /// Basic header for HTTPS (TLS) authentication
    /// </summary>
    public SecureString BasicHttpsAuthHeader { get; set; }

    /// <summary>
    /// Marks the credential set as primary to be used for authentication
    /// </summary>
    public bool IsPrimary { get; set; }
}
