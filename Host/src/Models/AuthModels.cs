using VideoCatalogService;

namespace Host.Models;

public class LoginRequest
{
    public string? Username { get; set; }

    public string? Password { get; set; }
}

/// <summary>
/// Role is the UserRole name; Token and ExpiresAt are set only on success, Error only on failure.
/// </summary>
public class LoginResponse
{
    public bool Success { get; set; }

    public string? Token { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public string? Role { get; set; }

    public string? Error { get; set; }
}

/// <summary>
/// UserID is set only for an authenticated caller.
/// </summary>
public class SessionResponse
{
    public bool IsAuthenticated { get; set; }

    public long? UserID { get; set; }

    public string? Username { get; set; }

    public string? Role { get; set; }
}

public class AuthStatusResponse
{
    public bool AuthenticationRequired { get; set; }
}

/// <summary>
/// Role is a UserRole name; ExpiresInDays null means the key never expires.
/// </summary>
public class CreateApiKeyRequest
{
    public string? Name { get; set; }

    public string? Role { get; set; }

    public int? ExpiresInDays { get; set; }
}

/// <summary>
/// Key holds the plaintext key only in the reply to its creation; listed keys carry none.
/// </summary>
public class ApiKeyResponse
{
    public long ID { get; set; }

    public long UserID { get; set; }

    public string? Name { get; set; }

    public string? Role { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? LastUsedAt { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public bool IsActive { get; set; }

    public string? Key { get; set; }

    public static ApiKeyResponse From(ApiKeyInfo info)
    {
        return new ApiKeyResponse
        {
            ID = info.ID,
            UserID = info.UserID,
            Name = info.Name,
            Role = info.Role.ToString(),
            CreatedAt = info.CreatedAt,
            LastUsedAt = info.LastUsedAt,
            ExpiresAt = info.ExpiresAt,
            IsActive = info.IsActive,
            Key = info.Key
        };
    }
}
