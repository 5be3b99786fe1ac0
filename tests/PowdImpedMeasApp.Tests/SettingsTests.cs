/*
 * Tests reading the startup settings. CAppIni reads the INI shipped next to the tests, and missing
 * files leave the defaults. DataManager is written to XML and read back. The loggers are
 * registered before any settings object is created, and each test uses its own temp folder, which
 * is removed in Dispose.
 */
using System;
using System.IO;
using DS.LogSpace;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>起動時に読む設定（INI、設定XML）</summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps every test instance apart.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "PowdImpedMeasSettingsTest_" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(m_dir);
            // DataCommon を作る前にロガーを登録する（起動と同じ順序）
            CLocalLogWrapper.RegistLogger(new CLocalLog("APP"), new CLocalLog("DATA_ACQ"), new CLocalLog("ANALYSIS"));
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void AppIni_ShippedIni_SelectsDummyDevices()
        {
            var ini = new CAppIni();

            // The INI is read from the test output folder, so the shipped copy must be deployed
            // there.
            ini.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CGDefine.APPLICATION_INI_FILE_NAME));

            Assert.True(ini.Debug_UseDummyDeviceDM && ini.Debug_UseDummyDevicePM && ini.Debug_UseDummyDeviceLCR && ini.Debug_UseDummyDeviceRM);
            Assert.Equal(200000, ini.MeasSettingDefault_Sweep_StopFrequency);
            Assert.Equal(@".\Debug", ini.Debug_DebugDataFolder);
        }

        [Fact]
        public void AppIni_MissingFile_KeepsDefaults()
        {
            var ini = new CAppIni();

            // The file does not exist, so every property keeps its built-in default.
            ini.Read(Path.Combine(m_dir, "none.ini"));

            Assert.False(ini.Debug_UseDummyDeviceLCR);
            Assert.Equal(CGDefine.DEAFAULT_SERIAL_COMM_TIMEOUT, ini.DevLcrMet_CommTimeoutMs);
        }

        [Fact]
        public void DataManager_WriteThenRead_RestoresSettings()
        {
            // Only m_dir exists, so WriteXml has to create the Settings subfolder for the write to
            // succeed.
            string path = Path.Combine(m_dir, "Settings", CGDefine.SETTINGS_XML_MANAGER);
            var saved = new DataManager();
            saved.Dcr.ExtractedDataCount.Value = 25;
            saved.Other.Debug.DebugFunction = E_DEBUG_FUNCTION.FUNC_CSVDUMP;

            Assert.True(saved.WriteXml(path));
            var loaded = new DataManager();
            Assert.True(loaded.ReadXml(path));

            Assert.Equal(25, loaded.Dcr.ExtractedDataCount.Value);
            Assert.Equal(E_DEBUG_FUNCTION.FUNC_CSVDUMP, loaded.Other.Debug.DebugFunction);
            // Reading a missing XML file returns false instead of throwing.
            Assert.False(new DataManager().ReadXml(Path.Combine(m_dir, "none.xml")));
        }
    }
}
