/*
 * Checks that Log.Message appends plain text and exception details, including the inner
 * exception's message, to the file named by Log.Filename, in the order they were logged.
 */
using System;
using System.IO;
using Evdania.IO.Logger;
using Xunit;

namespace Evdania.Tests
{
    public class LogTests
    {
        [Fact]
        public void Message_AppendsTextAndExceptionsToTheLogFile()
        {
            string old = Log.Filename;
            // The directory is a fresh Guid folder that does not exist yet, so the test also needs
            // Log.Message to create it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "test.log");
            Log.Filename = path;
            try
            {
                Log.Message("erste Zeile");
                Log.Message(new InvalidOperationException("kaputt", new ArgumentException("innen")));

                string text = File.ReadAllText(path);
                Assert.Contains("erste Zeile", text);
                Assert.Contains("System.InvalidOperationException: kaputt", text);
                Assert.Contains("innen", text);
                Assert.True(text.IndexOf("erste Zeile", StringComparison.Ordinal) < text.IndexOf("kaputt", StringComparison.Ordinal));
            }
            finally
            {
                // Filename is static, so it is restored for other tests before the temporary
                // folder is removed.
                Log.Filename = old;
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }
    }
}
