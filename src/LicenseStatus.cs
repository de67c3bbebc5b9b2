using System;

namespace TabWeaver
{
    /// <summary>
    /// Outcome of the latest licence check: whether the add-in may be used and why.
    /// </summary>
    public sealed class LicenseStatus
    {
        /// <summary>False for no key, a refused key, an expired licence, or an unreachable
        /// service with no earlier validation still in force.</summary>
        public bool AllowUsage { get; set; }

        /// <summary>Text shown to the user, saying why usage is or is not allowed.</summary>
        public string StatusMessage { get; set; }

        /// <summary>Licence type named by the licence service; null when none is known.</summary>
        public string LicenseType { get; set; }

        /// <summary>When the licence service last accepted the key.</summary>
        public DateTime? LastValidatedUtc { get; set; }

        /// <summary>Expiry given by the licence service.</summary>
        public DateTime? ExpiresUtc { get; set; }

        /// <summary>Capabilities given by the licence service with its answer, if any.</summary>
        internal LicenseCapabilities Capabilities { get; set; }
    }
}
