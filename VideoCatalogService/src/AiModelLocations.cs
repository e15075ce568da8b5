namespace VideoCatalogService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Remembers where each AI model folder actually lives, so a relative folder name from the settings can
/// still be found when it is not under the install root.
///
/// The record is a machine-wide JSON file mapping folder names to absolute paths. It only says where a
/// folder was last found, which is only ever a place to look first.
/// </summary>
public static class AiModelLocations
{
	/// <summary>
	/// One lock serialises the read-modify-write of the record within this process; other processes
	/// writing the same file are not covered.
	/// </summary>
	private static readonly object Lock = new object();

	/// <summary>The machine-wide settings folder, or an empty string when it cannot be determined.</summary>
	public static string MachineFolder
	{
		get
		{
			string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			return string.IsNullOrEmpty(common) ? "" : Path.Combine(common, "FastZalnoNia");
		}
	}

	/// <summary>The file holding the recorded locations, or an empty string.</summary>
	public static string RecordPath
	{
		get
		{
			string folder = MachineFolder;
			return string.IsNullOrEmpty(folder) ? "" : Path.Combine(folder, "model-locations.json");
		}
	}

	/// <summary>Records that <paramref name="folderName"/> currently lives at <paramref name="absolutePath"/>.</summary>
	public static void Record(string folderName, string absolutePath)
	{
		if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(absolutePath)) return;
		// A relative path means nothing outside the process that used it, so only rooted, existing
		// folders are recorded.
		if (!Path.IsPathRooted(absolutePath) || !Directory.Exists(absolutePath)) return;

		try
		{
			lock (Lock)
			{
				// Read fresh on every call so changes made by another process since the last write
				// are kept.
				Dictionary<string, string> entries = ReadAll();

				// An unchanged location skips the rewrite, so repeated resolves do not touch the
				// disk; the path match ignores case.
				if (entries.TryGetValue(folderName, out string existing) &&
					string.Equals(existing, absolutePath, StringComparison.OrdinalIgnoreCase)) return;

				entries[folderName] = absolutePath;

				string folder = MachineFolder;
				if (string.IsNullOrEmpty(folder)) return;
				Directory.CreateDirectory(folder);

				string recordPath = RecordPath;
				// Writing to a side file and then moving it over means a reader sees either the
				// old record or the whole new one, never a half-written file.
				string partPath = recordPath + ".part";
				File.WriteAllText(partPath, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true }));
				// File.Move without overwrite fails when the target exists, so the old record is
				// deleted first.
				if (File.Exists(recordPath)) File.Delete(recordPath);
				File.Move(partPath, recordPath);
			}
		}
		catch
		{
		}
	}

	/// <summary>Returns where <paramref name="folderName"/> is currently known to live, or <c>null</c>.</summary>
	public static string Lookup(string folderName)
	{
		if (string.IsNullOrEmpty(folderName)) return null;

		try
		{
			lock (Lock)
			{
				Dictionary<string, string> entries = ReadAll();
				// A recorded folder that has since been emptied or removed is treated as unknown.
				if (entries.TryGetValue(folderName, out string path) && HasFiles(path)) return path;
			}
		}
		catch
		{
		}

		return null;
	}

	/// <summary>
	/// Resolves a model folder from the settings: a rooted path is taken as it is, otherwise the folder under
	/// the install root is used when it holds the model, then a recorded location, and finally the install
	/// root path again.
	/// </summary>
	public static string Resolve(string settingsPath, string installRoot, string defaultFolderName, string requiredFile = null)
	{
		// An empty settings value falls back to the default folder name, e.g. "" with default
		// "siglip" resolves "siglip".
		string name = string.IsNullOrEmpty(settingsPath) ? defaultFolderName : settingsPath;
		if (Path.IsPathRooted(name)) return name;

		// Without an install root the relative name is checked against the current directory.
		string underRoot = string.IsNullOrEmpty(installRoot) ? name : Path.Combine(installRoot, name);
		if (Holds(underRoot, requiredFile)) return underRoot;

		// The full relative name is tried first, then just its last segment, e.g. "models\siglip\"
		// falls back to "siglip".
		string recorded = Lookup(name) ?? Lookup(Path.GetFileName(name.TrimEnd('\\', '/')));
		if (recorded != null && Holds(recorded, requiredFile)) return recorded;

		// Falling back to the install-root path gives callers a concrete path to report even when
		// nothing holds the model.
		return underRoot;
	}

	private static bool Holds(string folder, string requiredFile)
	{
		// Without a required file, any file in the folder counts as holding the model.
		if (string.IsNullOrEmpty(requiredFile)) return HasFiles(folder);

		try
		{
			return File.Exists(Path.Combine(folder ?? "", requiredFile));
		}
		catch
		{
			return false;
		}
	}

	private static bool HasFiles(string folder)
	{
		try
		{
			return Directory.Exists(folder) && Directory.EnumerateFiles(folder).Any();
		}
		catch
		{
			return false;
		}
	}

	private static Dictionary<string, string> ReadAll()
	{
		// Keys are rebuilt with a case-insensitive comparer because deserialisation gives a
		// case-sensitive dictionary.
		Dictionary<string, string> empty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		try
		{
			string recordPath = RecordPath;
			if (string.IsNullOrEmpty(recordPath) || !File.Exists(recordPath)) return empty;

			// A corrupt or unreadable record yields an empty map through the catch below, so the
			// next Record overwrites it.
			Dictionary<string, string> stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(recordPath));
			if (stored == null) return empty;

			return new Dictionary<string, string>(stored, StringComparer.OrdinalIgnoreCase);
		}
		catch
		{
			return empty;
		}
	}
}
