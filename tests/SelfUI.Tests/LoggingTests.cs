/*
 * Checks the log lines NLog writes around handler calls by reading only the bytes each test
 * appends to the shared log file. LogLength records the file's size before the action. LogSince
 * flushes NLog and reads from that offset, so entries left by earlier runs or tests are ignored.
 * The tests match the "] Type: Namespace.Class.Method | Params: ..." shape of each entry, and for
 * the entry kinds they also check the order.
 */
using System;
using System.IO;
using Manager.ArduinoHandlers;
using NLog;
using NLog.Targets;
using SelfUI.Handlers;
using Xunit;

namespace SelfUI.Tests
{
    public class LoggingTests
    {
        // The daily file NLog.config names; earlier runs stay in it, so a test reads only what it added.
        private static string LogFile =>
            LogManager.Configuration.FindTargetByName<FileTarget>("file").FileName.Render(LogEventInfo.CreateNullEvent());

        /// <summary>
        /// A missing file counts as length 0, so the first test on a new file reads it from the
        /// start.
        /// </summary>
        private static long LogLength() => File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;

        private static string LogSince(long length)
        {
            // Flushes first so that entries still buffered by NLog reach the file before it is
            // read.
            LogManager.Flush();
            // Shares ReadWrite and Delete so the open succeeds while NLog holds its own handle on
            // the file. FileMode.Open needs the file to exist, which the logged call before it
            // provides.
            using var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            stream.Position = length;
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void DecoratedManagerMethod_LogsInitEnterExit()
        {
            long length = LogLength();
            // An empty port makes LoadHex fail. The test only needs the call to go through its
            // logging, not a board to answer.
            ArduinoHandler.ArduinoPort = string.Empty;

            var result = ArduinoHandler.LoadHex();

            Assert.False(result.Success);
            string log = LogSince(length);
            foreach (var type in new[] { "Init", "Enter", "Exit" })
                Assert.Contains($"] {type}: Manager.ArduinoHandlers.ArduinoHandler.LoadHex | Params: No parameters", log);
            // IndexOf finds the first of each entry. This passes only if the first Init precedes
            // the first Enter, which in turn precedes the first Exit in the appended text.
            Assert.True(log.IndexOf("] Init:") < log.IndexOf("] Enter:") && log.IndexOf("] Enter:") < log.IndexOf("] Exit:"));
        }

        [Fact]
        public void DecoratedMethodThatThrows_LogsException_AndRethrows()
        {
            long length = LogLength();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string directory = Directory.GetCurrentDirectory();
            try
            {
                // In an empty working folder CheckOnnx has no model files to copy, which is what
                // makes it throw FileNotFoundException here.
                Directory.SetCurrentDirectory(folder);

                var ex = Assert.Throws<FileNotFoundException>(() => ServerHandler.CheckOnnx());

                string log = LogSince(length);
                // The exception's message goes in the Params slot. No Exit entry follows, because
                // the call never returned normally.
                Assert.Contains($"] Exception: SelfUI.Handlers.ServerHandler.CheckOnnx | Params: {ex.Message}", log);
                Assert.DoesNotContain("] Exit: SelfUI.Handlers.ServerHandler.CheckOnnx", log);
            }
            finally
            {
                // Restored before the delete, so the temp folder is no longer the working
                // directory when it is removed.
                Directory.SetCurrentDirectory(directory);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Log_WritesItsText()
        {
            long length = LogLength();

            LogHandler.Log("kiosk log line");

            Assert.Contains("kiosk log line", LogSince(length));
        }
    }
}
