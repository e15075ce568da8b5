namespace ZalnoNia.Licensing
{
    public enum FvcLicenseStatus
    {
        None,
        Valid,
        Trial,
        Expired,
        Invalid
    }

    /// <summary>The licence this computer runs under, as read from the cached licence file.</summary>
    public class FvcLicenseState
    {
        public FvcLicenseStatus Status { get; set; }
        public string Key { get; set; }
        public FvcLicensePayload Payload { get; set; }
        public bool IsTrial => Status == FvcLicenseStatus.Trial;

        /// <summary>Valid only for a cached file the licence server signed; otherwise no licence.</summary>
        public static FvcLicenseState FromStore()
        {
            FvcLicensePayload payload = FvcLicenseFile.Decode(FvcLicenseStore.Load());
            if (payload == null)
                return new FvcLicenseState { Status = FvcLicenseStatus.None };
            return new FvcLicenseState { Status = FvcLicenseStatus.Valid, Key = payload.Key, Payload = payload };
        }
    }
}
