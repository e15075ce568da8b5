namespace ZalnoNia.Licensing;

/// <summary>Answer of the licence server to an activation request.</summary>
public class FvcApiResult
{
    public bool Ok { get; set; }
    /// <summary>Server error code (see FvcLicenseErrors), null on success.</summary>
    public string ErrorCode { get; set; }
    public string Error { get; set; }
    /// <summary>The signed licence file to cache; its decoded content is Payload.</summary>
    public string LicenseFile { get; set; }
    public FvcLicensePayload Payload { get; set; }
    public string Key { get; set; }
    public int Seats { get; set; }
    public int SeatsUsed { get; set; }
}

/// <summary>What a verified licence file grants.</summary>
public class FvcLicensePayload
{
    public string Key { get; set; }
    /// <summary>Computers the licence runs on; null when the licence doesn't say.</summary>
    public int? Seats { get; set; }
    /// <summary>User accounts a server licence allows; null when the licence doesn't say.</summary>
    public int? MaxUsers { get; set; }
}
