/*
 * Reads and writes text files in a folder named after the version string under
 * Application.persistentDataPath.
 */
using System.IO;
using UnityEngine;

public static class DiskStorage
{
	public static string BuildPersistantPath(string file, string version, bool createDirectory)
	{
		string folder = Path.Combine(Application.persistentDataPath, version);
		// Only saves create the folder. A load computes the same path without touching the disk.
		if (createDirectory)
		{
			Directory.CreateDirectory(folder);
		}
		return Path.Combine(folder, file);
	}

	public static string LoadFromPersistantStorage(string file, string version)
	{
		string path = BuildPersistantPath(file, version, false);
		// A missing file yields null rather than an exception.
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static void SaveToPersistantStorage(string data, string file, string version)
	{
		File.WriteAllText(BuildPersistantPath(file, version, true), data);
	}
}
