using System.IO;

namespace Evdania.IO.Files
{
    public static class FileHelper
    {
        /// <summary>Creates the folder the file is to be written to, if it is missing.</summary>
        public static void EnsureDirectoryOf(string filePath)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
