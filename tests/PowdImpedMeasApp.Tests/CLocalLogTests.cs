/*
 * Tests how CLocalLog reads its INI section and filters log lines by level. Each test gets its own
 * temp folder, created in the constructor and deleted recursively in Dispose.
 */
using System;
using System.IO;
using DS.LogSpace;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    public class CLocalLogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test a separate
        /// folder.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "PowdImpedMeasLogTest_" + Guid.NewGuid().ToString("N"));

        public CLocalLogTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void ReadFile_WritesOnlyLevelsUpToTheIniLevel()
        {
            // Log.ini と同じ形式：LEVEL=2 (INFO) まで出力
            File.WriteAllText(Path.Combine(m_dir, "Log.ini"),
                "[GENERAL]\nDELETE_TIME=3\n[APP]\nPATH=" + m_dir + "\nLEVEL=2\nSRC_INFO=0\n");
            var log = new CLocalLog("APP");

            Assert.True(log.ReadFile(m_dir, "Log.ini", "APP", "Test", out string err), err);
            log.Info("Mod", "info line");
            log.Err("Mod", "error line");
            log.Trace("Mod", "trace line");

            // The file name is expected to start with the fourth and third ReadFile arguments,
            // Test and APP. Exactly one such file must exist.
            string[] files = Directory.GetFiles(log.LogDirPath, "Test_APP*.log");
            string text = File.ReadAllText(Assert.Single(files));
            Assert.Contains("<INF>,[Mod]", text);
            Assert.Contains("\"info line\"", text);
            Assert.Contains("<ERR>", text);
            // A trace line is above level 2, so it is dropped.
            Assert.DoesNotContain("trace line", text);
        }

        [Fact]
        public void ReadFile_WithoutIni_ReportsItAndUsesDefaults()
        {
            var log = new CLocalLog("APP");

            Assert.False(log.ReadFile(m_dir, "Missing.ini", "APP", "Test", out string err));
            Assert.Equal("Log setting file not found.", err);
            // Even though ReadFile fails, the logger keeps its default level 2.
            Assert.Equal(2, log.LogLevel);
        }
    }
}
