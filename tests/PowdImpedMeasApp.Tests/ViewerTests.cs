/*
 * Tests the viewer page data. DataPageViewerFile groups added files under folder nodes. It
 * propagates check state between a folder and its files and raises ChekedFilesChanged with the
 * checked files. The tree must survive an XML round trip followed by Copy. CChartEditData takes
 * legend titles and sample names from file paths. Each test gets a temp folder with a SampleA
 * subfolder, which is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DS.Helper;
using DS.LogSpace;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>閲覧ページ：測定ファイルの一覧（チェックの伝搬と保存）、凡例・試料名</summary>
    public class ViewerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "PowdImpedMeasViewerTest_" + Guid.NewGuid().ToString("N"));

        public ViewerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "SampleA"));
            CLocalLogWrapper.RegistLogger(new CLocalLog("APP"), new CLocalLog("DATA_ACQ"), new CLocalLog("ANALYSIS"));
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private string FilePath(string name)
        {
            return Path.Combine(m_dir, "SampleA", name);
        }

        [Fact]
        public void CheckFolder_ChecksItsFilesAndNotifiesTheRoot()
        {
            var root = new DataPageViewerFile();
            var notified = new List<DataPageViewerFile[]>();
            root.ChekedFilesChanged += (s, e) => notified.Add(e.Files);
            // Both files sit in the same folder, so the root has one folder node holding them.
            var files = root.AddFiles(new[] { FilePath("SampleA_SWEEP_1kN_20240101000000.csv"), FilePath("SampleA_SWEEP_2kN_20240101000100.csv") });
            var folder = (DataPageViewerFile)root.Child.Single();

            files[0].Property.IsChecked = true;
            // Checking one file raises one notification that holds just that file.
            Assert.Null(folder.Property.IsChecked);                 // 一部だけチェック：フォルダは不定
            Assert.Equal(new[] { files[0] }, notified.Last());

            folder.Property.IsChecked = true;
            Assert.All(files, f => Assert.True(f.Property.IsChecked));
            // Checking the folder checks both files and raises a single notification with both.
            Assert.Equal(files, notified.Last());

            files[1].Property.IsChecked = false;
            Assert.Null(folder.Property.IsChecked);
            // There were three changes and three notifications in all, so the folder's cascade to
            // two files did not notify once per file.
            Assert.Equal(3, notified.Count);
        }

        [Fact]
        public void FileList_WriteThenRead_RestoresFoldersAndFiles()
        {
            string xml = Path.Combine(m_dir, "viewer.xml");
            var saved = new DataPageViewerFile();
            saved.AddFiles(new[] { FilePath("a.csv"), FilePath("b.csv") });
            saved.GetFiles()[1].Property.IsREdit = true;

            Assert.True(CRwXml.WriteObjectData(saved, xml));
            Assert.True(CRwXml.ReadObjectData(out DataPageViewerFile read, xml));
            var root = new DataPageViewerFile();
            // The tree read from XML is copied into a fresh root, and the handler is attached to
            // that root after the copy.
            root.Copy(read);

            var folder = (DataPageViewerFile)root.Child.Single();
            Assert.Equal(Path.Combine(m_dir, "SampleA"), folder.Property.Path);
            Assert.Equal(new[] { "a.csv", "b.csv" }, root.GetFiles().Select(f => f.Property.Text));
            Assert.True(root.GetFiles()[1].Property.IsREdit);
            DataPageViewerFile[] notified = null;
            root.ChekedFilesChanged += (s, e) => notified = e.Files;
            folder.Property.IsChecked = true;
            // Checking the restored folder still cascades to the copied files and notifies the
            // root.
            Assert.Equal(root.GetFiles(), notified);
        }

        [Fact]
        public void LegendAndSampleName_ComeFromTheMeasurementFilePath()
        {
            string path = FilePath("SampleA_SWEEP_10kN_20240102030405.csv");

            // The trailing underscore and 14-digit timestamp are removed, along with the
            // extension.
            Assert.Equal("SampleA_SWEEP_10kN", CChartEditData.GetLegendTitleFromFileName(path));
            // SampleA is both the parent folder name and the first part of the file name.
            Assert.Equal("SampleA", CChartEditData.GetSampleNameFromFilePath(path));
            Assert.Equal("log_x", CChartEditData.GetLegendTitleFromFileName(FilePath("log_x.csv")));   // 日時なし：そのまま
        }
    }
}
