using System;
using ZalnoNia.RemoteUserAuthService;

namespace ZalnoNia
{
    /// <summary>One row of the users grid in UserManagement.</summary>
    public class UserDisplayModel
    {
        public long ID { get; set; }
        public string Username { get; set; }
        public UserRole Role { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastLogin { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>One row of the API keys grid in UserManagement.</summary>
    public class ApiKeyDisplayModel
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public UserRole Role { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastUsedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public bool IsActive { get; set; }
    }
}
