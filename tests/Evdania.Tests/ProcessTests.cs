/*
 * Tests ProcessStarter through a subclass that runs /bin/sh. Finished reports success, or the
 * error output as an error, and Exited follows. A second test checks that a DatabaseLock file
 * refuses a second holder until it is released.
 */
using System;
using System.IO;
using System.Threading;
using Evdania.HE_Editor.Core;
using Fog.Project.HE7Flooding2D;
using Xunit;

namespace Evdania.Tests
{
    public class ProcessTests
    {
        /// <summary>
        /// Supplies the executable and its arguments to ProcessStarter. It has no process type of
        /// its own.
        /// </summary>
        private sealed class Starter : ProcessStarter
        {
            private readonly string _exe;
            private readonly string _arguments;

            public Starter(string exe, string arguments)
            {
                _exe = exe;
                _arguments = arguments;
            }

            protected override string ExeName => _exe;
            protected override string Arguments => _arguments;
            public override EProcessType ProcessType => EProcessType.Undefined;
        }

        private static MessageEventArgs Run(string arguments)
        {
            Starter starter = new Starter("/bin/sh", arguments);
            MessageEventArgs finished = null;
            using ManualResetEventSlim done = new ManualResetEventSlim();
            starter.Finished += args => finished = args;
            starter.Exited += args => done.Set();
            starter.Start();
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            // The Finished event must carry the id of the starter that raised it.
            Assert.Equal(starter.Id, ((ProcessEventArgs)finished).Id);
            return finished;
        }

        [Fact]
        public void ProcessStarter_ReportsSuccessOrTheErrorOutput_ThenExited()
        {
            // On a system without /bin/sh the test ends early and passes.
            if (!File.Exists("/bin/sh"))
            {
                return;
            }
            Assert.Equal(MessageEventArgs.MessageType.Success, Run("-c \"exit 0\"").Type);
            // The script writes "kaputt" to standard error and exits with code 3, so Finished
            // reports an error whose message is that text.
            MessageEventArgs failed = Run("-c \"echo kaputt 1>&2; exit 3\"");
            Assert.Equal(MessageEventArgs.MessageType.Error, failed.Type);
            Assert.Equal("kaputt", failed.Message);
            // A missing executable makes Start throw rather than report through the events.
            Assert.Throws<FileNotFoundException>(() => new Starter("/nicht/da", "").Start());
        }

        [Fact]
        public void DatabaseLock_RefusesASecondLockUntilReleased()
        {
            // A unique file name keeps the lock from clashing with other runs.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".idbm");
            DatabaseLock first = new DatabaseLock(path);
            DatabaseLock second = new DatabaseLock(path);

            Assert.True(first.Set());
            // A second lock on the same database is refused while the first one is held.
            Assert.False(second.Set());
            // The refusal message names the database path.
            Assert.Contains(path, second.GetMessage());
            first.Release();
            Assert.True(second.Set());
            second.Release();
            // Releasing the lock deletes its lock file.
            Assert.False(File.Exists(first.LockFilePath));
        }
    }
}
