using System.IO;

namespace FogProModule.Common;

internal static class FileSystemHelper
{
    /// <summary>
    /// Copies all files of sourceDir into destinationDir and creates the destination if needed.
    /// Subdirectories are copied only when recursive is true.
    /// </summary>
    public static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
    {
        // Get information about the source directory
        var directoryInfo = new DirectoryInfo(sourceDir);

        // Check if the source directory exists
        if (!directoryInfo.Exists)
            throw new DirectoryNotFoundException("Source directory not found: " + directoryInfo.FullName);

        // Cache directories before we start copying
        var dirs = directoryInfo.GetDirectories();

        // Create the destination directory
        Directory.CreateDirectory(destinationDir);

        // Get the files in the source directory and copy to the destination directory
        foreach (var file in directoryInfo.GetFiles())
        {
            var targetFilePath = Path.Combine(destinationDir, file.Name);
            // CopyTo without overwrite throws IOException if the target file already exists, so
            // copying onto existing files fails.
            file.CopyTo(targetFilePath);
        }

        // If recursive and copying subdirectories, recursively call this method
        if (recursive)
        {
            foreach (var subDir in dirs)
            {
                var newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir, true);
            }
        }
    }
}
