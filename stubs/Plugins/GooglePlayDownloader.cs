// Stands in for the Google Play expansion-file (OBB) downloader plug-in: it answers paths in a folder on this machine.
// Setting: OBB_DIR, the folder of the expansion files; default <Application.persistentDataPath>/obb.
// Files there are named as Google Play names them, main.<version>.<package>.obb and patch.<version>.<package>.obb
// (any main.*.obb / patch.*.obb counts; the newest is taken).
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	/// <summary>The folder that holds the expansion files (made if missing, as the device has it).</summary>
	public static string GetExpansionFilePath()
	{
		string folder = Environment.GetEnvironmentVariable("OBB_DIR");
		if (string.IsNullOrEmpty(folder)) {
			folder = Path.Combine(Application.persistentDataPath, "obb");
		}
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The main expansion file in the folder. When none is there: null if mustExist, otherwise the
	/// path at which it belongs (where a download puts it).
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath, bool mustExist)
	{
		string found = FindNewest(expansionFilePath, "main.");
		if (found != null || mustExist) {
			return found;
		}
		return Path.Combine(expansionFilePath, "main.obb");
	}

	/// <summary>The patch expansion file in the folder, or null if there is none.</summary>
	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return FindNewest(expansionFilePath, "patch.");
	}

	private static string FindNewest(string folder, string prefix)
	{
		if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) {
			return null;
		}
		string newest = null;
		DateTime newestTime = DateTime.MinValue;
		foreach (string file in Directory.GetFiles(folder)) {
			string name = Path.GetFileName(file);
			if (!name.StartsWith(prefix, StringComparison.Ordinal) || !name.EndsWith(".obb", StringComparison.Ordinal)) {
				continue;
			}
			DateTime written = File.GetLastWriteTimeUtc(file);
			if (newest == null || written > newestTime) {
				newest = file;
				newestTime = written;
			}
		}
		return newest;
	}
}
