/*
 * Tests CrestronLogger, which keeps one static state shared by every test here. That state holds
 * the debug level, the mode that chooses between the log file under /rm/Log/App01 and the console,
 * and settings that survive re-initialization. TestHost.Capture gathers console output around a
 * write so it can be checked. Tests start with Initialize and Clear because an earlier test may
 * have left lines or settings behind.
 */
using System;
using System.IO;
using Crestron.SimplSharp.CrestronLogger;
using Xunit;

namespace SimplSharpCore.Tests
{
    public class LoggerTests
    {
        private static readonly string LogFolder = "/rm/Log/App01";
        private static readonly string LogFile = Path.Combine(LogFolder, "Log.log");

        public LoggerTests() { TestHost.Start(); }

        /// <summary>
        /// An absent file reads as empty, as after Clear(false) or re-initialization.
        /// </summary>
        private static string LogText() { return File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty; }

        [Fact]
        public void WritesUpToItsLevelToTheRemovableMediaAndConsoleByMode()
        {
            foreach (var mode in new[] { LoggerModeEnum.RM, LoggerModeEnum.CONSOLE, LoggerModeEnum.CONSOLE_RM })
            {
                // Level 5 lets the level-3 line through and holds back the level-7 one.
                CrestronLogger.Initialize(5, mode);
                Assert.True(CrestronLogger.Clear(true));
                string console = TestHost.Capture(() =>
                {
                    Assert.True(CrestronLogger.WriteToLog("low " + mode, 3));
                    Assert.True(CrestronLogger.WriteToLog("high " + mode, 7));
                    // ForceFlush writes buffered lines out before the file is read.
                    Assert.True(CrestronLogger.ForceFlush());
                });
                // RM and CONSOLE_RM write the file, CONSOLE and CONSOLE_RM write the console, and
                // each line ends in CRLF.
                Assert.Equal(mode != LoggerModeEnum.CONSOLE, LogText().Contains("]: low " + mode + "\r\n"));
                Assert.Equal(mode != LoggerModeEnum.RM, console.Contains("]: low " + mode + "\r\n"));
                Assert.DoesNotContain("high", LogText() + console);
            }
            // Clear(true) empties the file on every pass, so only the last pass's line remains, in
            // the form L:level [timestamp]: text.
            Assert.Matches(@"^L:03 \[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\]: low CONSOLE_RM\r\n$", LogText());
        }

        [Fact]
        public void PrintsClearsAndShutsDown()
        {
            CrestronLogger.Initialize(2, LoggerModeEnum.RM);
            CrestronLogger.Clear(true);
            CrestronLogger.WriteToLog("one", 1);
            CrestronLogger.ForceFlush();
            CrestronLogger.WriteToLog("two", 2);
            // "two" was written after the flush but is listed too, so the listing includes lines
            // not yet flushed.
            var lines = CrestronLogger.PrintTheLog(false);
            Assert.Equal(2, lines.Count);
            Assert.EndsWith("]: one", lines[0].TrimEnd('\r'));
            Assert.EndsWith("]: two", lines[1].TrimEnd('\r'));

            // Clear(false) leaves no file and nothing to print.
            Assert.True(CrestronLogger.Clear(false));
            Assert.Empty(CrestronLogger.PrintTheLog(true));
            Assert.False(File.Exists(LogFile));

            CrestronLogger.WriteToLog("three", 1);
            // Shutting down flushes "three" to the file; after it, writes fail and the logger
            // reports itself uninitialized.
            CrestronLogger.ShutdownLogger();
            Assert.Contains("]: three", LogText());
            Assert.False(CrestronLogger.WriteToLog("four", 1));
            Assert.False(CrestronLogger.LoggerInitialized);
        }

        [Fact]
        public void BufferSizeAndBackupCountAreKeptInTheSettings()
        {
            CrestronLogger.Initialize(1);
            CrestronLogger.LoggerBufferSize = 2;
            CrestronLogger.LoggerNumBackupLogs = 3;
            // Right after the oversized set the value reads 512000, but re-initializing brings
            // back 2048, from the 2 set first, and the backup count 3.
            CrestronLogger.LoggerBufferSize = CrestronLogger.MaxBufferSizeInKB + 1;
            Assert.Equal(512000u, CrestronLogger.LoggerBufferSize);
            CrestronLogger.Initialize(1);
            Assert.Equal(2048u, CrestronLogger.LoggerBufferSize);
            Assert.Equal(3u, CrestronLogger.LoggerNumBackupLogs);
            // The settings outlast the test, so they are set back to 100 and 1 for the other
            // tests.
            CrestronLogger.LoggerBufferSize = 100;
            CrestronLogger.LoggerNumBackupLogs = 1;
        }

        [Fact]
        public void ReinitializingKeepsTheLastLogAsTheBackup()
        {
            CrestronLogger.Initialize(1, LoggerModeEnum.RM);
            CrestronLogger.Clear(true);
            CrestronLogger.WriteToLog("first", 1);
            CrestronLogger.ForceFlush();
            // Each Initialize moves the current log away, so after the third there is no Log.log
            // and a single .bac file holding "second"; the backup holding "first" is gone.
            CrestronLogger.Initialize(1, LoggerModeEnum.RM);
            CrestronLogger.WriteToLog("second", 1);
            CrestronLogger.ForceFlush();
            CrestronLogger.Initialize(1, LoggerModeEnum.RM);
            Assert.False(File.Exists(LogFile));
            var backups = Directory.GetFiles(LogFolder, "Log-*.bac");
            Assert.Single(backups);
            Assert.Contains("]: second", File.ReadAllText(backups[0]));
        }

        [Fact]
        public void LevelAndModeRules()
        {
            // Modes just outside the enum range are refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => CrestronLogger.Mode = LoggerModeEnum.CONSOLE_RM + 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => CrestronLogger.Mode = LoggerModeEnum.RM - 1);
            CrestronLogger.Initialize(5, true, LoggerModeEnum.CONSOLE);
            // 11 is not taken, so the level stays 5.
            CrestronLogger.DebugLevel = 11;
            Assert.Equal(5u, CrestronLogger.DebugLevel);
            // With this three-argument Initialize, the level-4 line is not printed but the level-5
            // line is.
            string console = TestHost.Capture(() =>
            {
                CrestronLogger.WriteToLog("at four", 4);
                CrestronLogger.WriteToLog("at five", 5);
            });
            Assert.DoesNotContain("at four", console);
            Assert.Contains("at five", console);
            CrestronLogger.DebugLevel = 0;
            // At level 0 writes return false.
            Assert.False(CrestronLogger.WriteToLog("off", 0));
        }
    }
}
