namespace JaldeMex.Data.CitectClient.Native
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the API open mode options for API function <see cref="APIOpen"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Not a flag enumeration")]
    public enum CitectOpenMode
    {
        /// <summary>
        /// Default: no options
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// [Bit 0] Encryption for internal API use only; not officially supported.
        /// See Security Overview
        /// </summary>
        UseEncryption = 0x0001,  // should use external encryption before calling API (Bit 0)

        /// <summary>
        /// [Bit 1] Enables reconnection if connection is lost with cluster.
        /// API calls will return BAD_CLUSTER_ID until a connection can be reestablished.
        /// </summary>
        ReconnectOnFailure = 0x0002, // API will continually reconnect if connection lost (Bit 1)

        /// <summary>
        /// [Bit 2] Gives read only access as defined in the access master access.
        /// </summary>
        ReadOnly = 0x0004, // open in read only mode, as defined by access master

        /// <summary>
        /// [Bit 3] If used, the API will bypass security checks and log in as the API user. This requires no CSV value or Win32 security (Bit 3)
        /// </summary>
        Batch = 0x0008,  // no security checks are done by the server (needs no con val or winsec)

        /// <summary>
        /// Used in native API open to force a duplex communication rather than APC.
        /// </summary>
        WebClient = 0x4000 << 16,
    }
}
