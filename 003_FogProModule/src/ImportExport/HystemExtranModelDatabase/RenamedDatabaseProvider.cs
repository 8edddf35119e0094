/*
 * Copies the given database to a uniquely named .sqlite file in the temp folder, and PathToCopy
 * points readers at that copy.
 */
using System;
using System.IO;

namespace FogProModule.ImportExport.HystemExtranModelDatabase;

internal class RenamedDatabaseProvider : IDisposable
{
	public string PathToCopy { get; }

	public RenamedDatabaseProvider(string originalDatabasePath)
	{
		var destPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".sqlite";
		File.Copy(originalDatabasePath, destPath);
		PathToCopy = destPath;
	}

	public void Dispose()
	{
	}
}
