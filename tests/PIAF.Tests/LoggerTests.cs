/*
 * Checks the file logger's level filter, forced messages and size-based rotation, and how a
 * Connection sends its log either to its own file or to the console when UM3_SIMAPI_LOGGER_TARGET
 * is Console. Each test reads the log through the harness, whose unique name keeps its files apart
 * from those of other tests.
 */
using System;
using System.IO;
using PIAF.Adapter;
using PIAF.Base;
using Xunit;

namespace PIAF.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void FileLogger_FiltersByLevel_LetsForcePass_AndRotatesPastTheMaximumSize()
        {
            using (var harness = new TestHarness())
            {
                // A Warning threshold with the smallest maximum size, so that one large append
                // later forces a rotation.
                var logger = new FileLogger(new Configuration(harness.Name) { LogLevel = LogLevel.Warning, LogMaxSize = 1 });
                logger.LogMessage("Test", "kept warning", LogLevel.Warning);
                logger.LogMessage("Test", "dropped information", LogLevel.Information);
                // Force lets a Debug message through despite the Warning threshold.
                logger.LogMessage("Test", "forced debug", LogLevel.Debug, LogOptions.Force);
                Assert.Contains("kept warning", harness.Log);
                Assert.Contains("forced debug", harness.Log);
                Assert.DoesNotContain("dropped information", harness.Log);

                // Appending 1,048,576 characters pushes the file past its maximum, so the next
                // message moves the old content into the .bak file and starts a fresh log holding
                // only the new line.
                File.AppendAllText(harness.LogFile, new string('x', 1024 * 1024));
                logger.LogMessage("Test", "after rotation", LogLevel.Error);
                Assert.Contains("kept warning", File.ReadAllText(harness.LogFile + ".bak"));
                Assert.DoesNotContain("kept warning", harness.Log);
                Assert.Contains("[Error] [Test]", harness.Log);
            }
        }

        [Fact]
        public void Connection_LogsToItsFile_OrToTheConsoleWhenTheTargetSaysSo()
        {
            using (var harness = new TestHarness())
            {
                using (var connection = harness.Open(configuration => configuration.LogLevel = LogLevel.Error))
                {
                    connection.LogMessage("Host", "from the host", LogLevel.Error);
                    // At Error level, Warning falls below the threshold, so ShouldLog reports
                    // false.
                    Assert.False(connection.ShouldLog(LogLevel.Warning));
                }
                Assert.Contains("from the host", harness.Log);
                // Deleting the log means the File.Exists check below can only see a file written
                // by the console-target connection.
                File.Delete(harness.LogFile);

                Environment.SetEnvironmentVariable("UM3_SIMAPI_LOGGER_TARGET", "Console");
                var console = Console.Out;
                var output = new StringWriter();
                // Console output is captured in a StringWriter, and the finally block restores the
                // original writer so a failing open cannot leave the console redirected.
                Console.SetOut(output);
                try
                {
                    harness.Open().Dispose();
                }
                finally
                {
                    Console.SetOut(console);
                }
                // The connection's startup message reaches the console, and no log file is
                // created.
                Assert.Contains("Configuration loaded", output.ToString());
                Assert.False(File.Exists(harness.LogFile));
            }
        }
    }
}
