using System.Runtime.Serialization;

namespace VideoCatalogService
{
    /// <summary>
    /// The server's registered-user account limit: registered users in use out of the allowance.
    /// Counters only, no user identities.
    ///
    /// IsLicensed is true when a license applied an allowance to this server.
    ///
    /// KeysAllowed/KeysUsed are the key ceiling pair in the same shape.
    /// </summary>
    [DataContract]
    public class UserAllowance
    {
        /// <summary>
        /// Only the [DataMember] counters are serialized. AtLimit and AtKeyLimit are computed from
        /// them on each side, and an allowance of 0 already counts as at limit.
        /// </summary>
        [DataMember]
        public int Used { get; set; }

        [DataMember]
        public int Allowed { get; set; }

        [DataMember]
        public bool IsLicensed { get; set; }

        /// <summary>True once the user cap is reached.</summary>
        public bool AtLimit { get { return Used >= Allowed; } }

        [DataMember]
        public int KeysUsed { get; set; }

        [DataMember]
        public int KeysAllowed { get; set; }

        /// <summary>True once the key ceiling is reached.</summary>
        public bool AtKeyLimit { get { return KeysUsed >= KeysAllowed; } }
    }
}
