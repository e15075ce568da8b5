/*
 * Reads and writes user accounts and API keys through the catalog's SQLite connection, and keeps
 * the authentication switch as a "1" or "0" setting. Each query method runs its commands inside a
 * DbScope, so commands that depend on one another, such as the insert and last_insert_rowid in
 * CreateUser, share a connection. Passwords are stored as the hash and salt that PasswordHasher
 * returns and are checked against them. Most methods log failures and return an empty result,
 * false or CreateUserResult.Failed; CountActiveUsers lets exceptions reach its caller.
 */
using Microsoft.Data.Sqlite;

namespace VideoCatalogService
{
	/// <summary>
	/// User accounts, API keys and the "authentication required" switch, on the Users, ApiKeys and
	/// Settings tables. Times are stored as UTC text like the session rows.
	/// </summary>
	public partial class SQLiteVideoCatalog
	{
		/// <summary>
		/// Only the exact stored value "1" turns the switch on; any other value, including none at
		/// all, reads as off.
		/// </summary>
		const string AuthRequiredSetting = "fvc_auth_required";

		public bool IsAuthenticationRequired()
		{
			return GetSetting(AuthRequiredSetting) == "1";
		}

		public void SetAuthenticationRequired(bool required)
		{
			SetSetting(AuthRequiredSetting, required ? "1" : "0");
		}

		/// <summary>
		/// Parses the stored text with the current culture and tags it as UTC without shifting the
		/// time; null and DBNull give null, and unparsable text throws.
		/// </summary>
		static DateTime? ReadUtc(object value)
		{
			if (value == null || value is DBNull) return null;
			return DateTime.SpecifyKind(DateTime.Parse(value.ToString()!), DateTimeKind.Utc);
		}

		public CatalogUser[] GetAllUsers()
		{
			return QueryUsers(null);
		}

		public CatalogUser? GetUser(long userId)
		{
			return QueryUsers(userId).FirstOrDefault();
		}

		/// <summary>
		/// Shared by GetAllUsers (null id, every row) and GetUser (one id), ordered by ID. A
		/// missing CreatedAt becomes DateTime.MinValue and Role is cast from its stored integer as
		/// is. On an error the rows read so far are returned after logging, so a failure gives an
		/// empty or partial array rather than an exception.
		/// </summary>
		CatalogUser[] QueryUsers(long? userId)
		{
			var users = new List<CatalogUser>();
			try
			{
				using (DbScope db = BeginDbScope())
				using (var cmd = Db.CreateCommand())
				{
					cmd.CommandText = "SELECT ID, Username, Role, CreatedAt, LastLogin, IsActive FROM Users"
						+ (userId.HasValue ? " WHERE ID = @id" : "") + " ORDER BY ID";
					if (userId.HasValue) cmd.Parameters.AddWithValue("@id", userId.Value);
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							users.Add(new CatalogUser
							{
								ID = Convert.ToInt64(reader["ID"]),
								Username = reader["Username"].ToString()!,
								Role = (UserRole)Convert.ToInt32(reader["Role"]),
								CreatedAt = ReadUtc(reader["CreatedAt"]) ?? DateTime.MinValue,
								LastLogin = ReadUtc(reader["LastLogin"]),
								IsActive = Convert.ToInt32(reader["IsActive"]) == 1
							});
						}
					}
				}
			}
			catch (Exception e)
			{
				LogString("QueryUsers error: " + e.Message);
			}
			return users.ToArray();
		}

		/// <summary>
		/// There is no catch here, so a database error reaches the caller.
		/// </summary>
		public int CountActiveUsers()
		{
			using (DbScope db = BeginDbScope())
			using (var cmd = Db.CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM Users WHERE IsActive = 1";
				return Convert.ToInt32(cmd.ExecuteScalar());
			}
		}

		/// <summary>Returns the new user's id, or CreateUserResult.Failed.</summary>
		public long CreateUser(string username, string password, UserRole role)
		{
			// A blank username or an empty password is refused before any hashing; the username is
			// trimmed for storage, the password is not.
			if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password))
				return CreateUserResult.Failed;
			try
			{
				var (hash, salt) = PasswordHasher.HashPassword(password);
				using (DbScope db = BeginDbScope())
				{
					using (var cmd = Db.CreateCommand())
					{
						cmd.CommandText = "INSERT INTO Users (Username, PasswordHash, Salt, Role, IsActive) VALUES (@username, @hash, @salt, @role, 1)";
						cmd.Parameters.AddWithValue("@username", username.Trim());
						cmd.Parameters.AddWithValue("@hash", hash);
						cmd.Parameters.AddWithValue("@salt", salt);
						cmd.Parameters.AddWithValue("@role", (int)role);
						cmd.ExecuteNonQuery();
					}
					// last_insert_rowid is per connection, so it must run in the same scope as the
					// INSERT to return the new row's ID.
					using (var cmd = Db.CreateCommand())
					{
						cmd.CommandText = "SELECT last_insert_rowid()";
						return Convert.ToInt64(cmd.ExecuteScalar());
					}
				}
			}
			catch (Exception e)
			{
				LogString("CreateUser error: " + e.Message);
				return CreateUserResult.Failed;
			}
		}

		/// <summary>Null arguments leave the field unchanged.</summary>
		public bool UpdateUser(long userId, string? newPassword, int? newRole, bool? isActive)
		{
			try
			{
				using (DbScope db = BeginDbScope())
				using (var cmd = Db.CreateCommand())
				{
					// Builds the SET list only from arguments that carry a value, and an empty
					// password counts as no change. A new password plus isActive = false gives
					// UPDATE Users SET PasswordHash = @hash, Salt = @salt, IsActive = @active
					// WHERE ID = @id.
					var sets = new List<string>();
					if (!string.IsNullOrEmpty(newPassword))
					{
						var (hash, salt) = PasswordHasher.HashPassword(newPassword);
						sets.Add("PasswordHash = @hash, Salt = @salt");
						cmd.Parameters.AddWithValue("@hash", hash);
						cmd.Parameters.AddWithValue("@salt", salt);
					}
					if (newRole.HasValue)
					{
						sets.Add("Role = @role");
						cmd.Parameters.AddWithValue("@role", newRole.Value);
					}
					if (isActive.HasValue)
					{
						sets.Add("IsActive = @active");
						cmd.Parameters.AddWithValue("@active", isActive.Value ? 1 : 0);
					}
					// With nothing to change it returns true without touching the database, even
					// for an unknown ID.
					if (sets.Count == 0) return true;
					cmd.CommandText = "UPDATE Users SET " + string.Join(", ", sets) + " WHERE ID = @id";
					cmd.Parameters.AddWithValue("@id", userId);
					return cmd.ExecuteNonQuery() > 0;
				}
			}
			catch (Exception e)
			{
				LogString("UpdateUser error: " + e.Message);
				return false;
			}
		}

		/// <summary>Checks the old password first; false when it doesn't match.</summary>
		public bool ChangeUserPassword(long userId, string oldPassword, string newPassword)
		{
			try
			{
				using (DbScope db = BeginDbScope())
				using (var cmd = Db.CreateCommand())
				{
					// An unknown or inactive ID yields no row and so false.
					cmd.CommandText = "SELECT PasswordHash, Salt FROM Users WHERE ID = @id AND IsActive = 1";
					cmd.Parameters.AddWithValue("@id", userId);
					using (var reader = cmd.ExecuteReader())
					{
						if (!reader.Read() || !PasswordHasher.VerifyPassword(oldPassword ?? "", reader["PasswordHash"].ToString()!, reader["Salt"].ToString()!))
							return false;
					}
				}
				// The reader and its scope are closed before UpdateUser opens its own. An empty
				// newPassword passes through, and UpdateUser then changes nothing and returns
				// true.
				return UpdateUser(userId, newPassword, null, null);
			}
			catch (Exception e)
			{
				LogString("ChangeUserPassword error: " + e.Message);
				return false;
			}
		}

		public bool DeleteUser(long userId)
		{
			try
			{
				using (DbScope db = BeginDbScope())
				{
					// The user's sessions and API keys are deleted before the user row. Only the
					// Users delete can return true, so an unknown ID still clears any rows with
					// that UserID and ends with false.
					foreach (string sql in new[] { "DELETE FROM Sessions WHERE UserID = @id", "DELETE FROM ApiKeys WHERE UserID = @id", "DELETE FROM Users WHERE ID = @id" })
					{
						using (var cmd = Db.CreateCommand())
						{
							cmd.CommandText = sql;
							cmd.Parameters.AddWithValue("@id", userId);
							if (cmd.ExecuteNonQuery() > 0 && sql.StartsWith("DELETE FROM Users"))
								return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				LogString("DeleteUser error: " + e.Message);
			}
			return false;
		}

		/// <summary>All keys (without their secret), newest first.</summary>
		public ApiKeyInfo[] GetApiKeys()
		{
			var keys = new List<ApiKeyInfo>();
			try
			{
				using (DbScope db = BeginDbScope())
				using (var cmd = Db.CreateCommand())
				{
					// Sorted by ID descending. Unset LastUsedAt and ExpiresAt stay null, and after
					// an error the keys read so far are returned.
					cmd.CommandText = "SELECT ID, UserID, Name, Role, CreatedAt, LastUsedAt, ExpiresAt, IsActive FROM ApiKeys ORDER BY ID DESC";
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							keys.Add(new ApiKeyInfo
							{
								ID = Convert.ToInt64(reader["ID"]),
								UserID = Convert.ToInt64(reader["UserID"]),
								Name = reader["Name"].ToString()!,
								Role = (UserRole)Convert.ToInt32(reader["Role"]),
								CreatedAt = ReadUtc(reader["CreatedAt"]) ?? DateTime.MinValue,
								LastUsedAt = ReadUtc(reader["LastUsedAt"]),
								ExpiresAt = ReadUtc(reader["ExpiresAt"]),
								IsActive = Convert.ToInt32(reader["IsActive"]) == 1
							});
						}
					}
				}
			}
			catch (Exception e)
			{
				LogString("GetApiKeys error: " + e.Message);
			}
			return keys.ToArray();
		}

		/// <summary>Deactivates a key; ValidateApiKey refuses it from then on.</summary>
		public bool RevokeApiKey(long keyId)
		{
			try
			{
				using (DbScope db = BeginDbScope())
				using (var cmd = Db.CreateCommand())
				{
					// The IsActive = 1 condition makes an already revoked or unknown key return
					// false.
					cmd.CommandText = "UPDATE ApiKeys SET IsActive = 0 WHERE ID = @id AND IsActive = 1";
					cmd.Parameters.AddWithValue("@id", keyId);
					return cmd.ExecuteNonQuery() > 0;
				}
			}
			catch (Exception e)
			{
				LogString("RevokeApiKey error: " + e.Message);
				return false;
			}
		}
	}
}
