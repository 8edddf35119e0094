using System;
using System.IO;
using Evdania.IO.Files;

namespace Evdania.HE_Editor.Core
{
    /// <summary>
    /// Marks a model database as in use by a lock file beside it ("name.lock"), so that a second
    /// program does not write it at the same time.
    /// </summary>
    public class DatabaseLock
    {
        private readonly string _databasePath;
        private FileStream _lockStream;
        private string _message;

        public DatabaseLock(string databasePath)
        {
            _databasePath = databasePath;
        }

        public string LockFilePath => _databasePath + ".lock";

        /// <summary>Takes the lock; false if another one holds it (GetMessage says who).</summary>
        public bool Set()
        {
            if (_lockStream != null)
            {
                return true;
            }
            try
            {
                FileHelper.EnsureDirectoryOf(LockFilePath);
                _lockStream = new FileStream(LockFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                using (StreamWriter writer = new StreamWriter(_lockStream, leaveOpen: true))
                {
                    writer.Write($"{Environment.UserName}@{Environment.MachineName} {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                }
                _lockStream.Flush();
                _message = null;
                return true;
            }
            catch (IOException)
            {
                _lockStream = null;
                string holder = ReadHolder();
                _message = $"Die Datenbank {_databasePath} wird bereits verwendet{(string.IsNullOrEmpty(holder) ? "" : " (" + holder + ")")}.";
                return false;
            }
            catch (UnauthorizedAccessException exception)
            {
                _lockStream = null;
                _message = $"Die Datenbank {_databasePath} kann nicht gesperrt werden: {exception.Message}";
                return false;
            }
        }

        private string ReadHolder()
        {
            try
            {
                using (FileStream stream = new FileStream(LockFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>Why the last Set failed; null after a successful Set.</summary>
        public string GetMessage() => _message;

        /// <summary>Gives the lock up (the lock file is removed).</summary>
        public void Release()
        {
            _lockStream?.Dispose();
            _lockStream = null;
        }
    }
}
