/*
 * TempFiles gives each instance of a test class its own folder under the temp path, named with a
 * new GUID, and deletes it with its contents on Dispose. xUnit creates and disposes one instance
 * per test, so each test writes into a fresh folder. Open and Save read and write NPOI workbooks
 * there. The assembly attribute runs all tests one after another.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

// Windows Forms under Mono does not take parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C1TrueDBGridExcel.Tests
{
    /// <summary>A temporary folder per test class, and NPOI access to the files in it.</summary>
    public abstract class TempFiles : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "tdbgxl-" + Guid.NewGuid().ToString("N"));

        protected TempFiles()
        {
            Directory.CreateDirectory(_folder);
        }

        protected string PathOf(string name) => Path.Combine(_folder, name);

        protected static IWorkbook Open(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                // Only a name ending in ".xlsx" (case-sensitive) is read as XSSF; every other name
                // is read as the binary .xls format.
                return file.EndsWith(".xlsx") ? (IWorkbook)new XSSFWorkbook(stream) : new HSSFWorkbook(stream);
            }
        }

        protected static void Save(IWorkbook workbook, string file)
        {
            using (FileStream stream = File.Create(file))
            {
                workbook.Write(stream, false);
            }
        }

        public void Dispose()
        {
            // The recursive delete removes every file the test wrote along with the folder.
            Directory.Delete(_folder, true);
        }
    }
}
