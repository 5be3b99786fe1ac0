/*
 * Tests the download portal accessor against the local portal server over HTTPS. A class fixture
 * writes two versions of one model folder into a temporary directory, starts CDownloadPortalServer
 * on it once for the whole test class, and removes it afterwards. The tests cover the success path
 * (listing, latest version, download with progress, size, extracting one file), a server that is
 * not running, and an unknown model.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Brilavel.AutoVersionUp;
using DownloadPortalServer;
using Microsoft.AspNetCore.Builder;
using Xunit;
using static Brilavel.AutoVersionUp.BrilavelDownloadPortalAPIAccessor;

namespace BrilavelAutoVersionUp.Tests
{
    /// <summary>
    /// ポータルの代替を 127.0.0.1:443 で起動する(一時フォルダに 1.0.0 と 1.1.0 を置く)。
    /// setup-local-portal.sh が名前解決と証明書を設定済みであること
    /// </summary>
    public sealed class CPortalFixture : IAsyncLifetime
    {
        /// <summary>
        /// A random folder name under the temp path, so separate runs do not share files.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private WebApplication? m_server;

        public async Task InitializeAsync()
        {
            foreach (var version in new[] { "1.0.0", "1.1.0" })
            {
                var dir = Directory.CreateDirectory(Path.Combine(Root, "PowdImpedMeas", "app", version)).FullName;
                // Each version's ini records its own version, so reading the extracted file shows
                // which version was downloaded.
                File.WriteAllText(Path.Combine(dir, "PowdImpedMeasApp.ini"), $"[App]\nVersion={version}\n");
                File.WriteAllText(Path.Combine(dir, "readme.txt"), "readme");
            }
            m_server = CDownloadPortalServer.Build(Root);
            // Started before any test in the class runs; every test shares this one server.
            await m_server.StartAsync();
        }

        public async Task DisposeAsync()
        {
            if (m_server != null) await m_server.DisposeAsync();
            // Deleted after the server is disposed; this also removes picked.ini written by a
            // test.
            Directory.Delete(Root, true);
        }
    }

    public class BrilavelDownloadPortalAPIAccessorTests : IClassFixture<CPortalFixture>
    {
        private const string MODEL = "PowdImpedMeas";
        private readonly CPortalFixture m_fixture;

        public BrilavelDownloadPortalAPIAccessorTests(CPortalFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>進捗の最後の値を同期で記録する</summary>
        private sealed class CLastProgress : IProgress<double>
        {
            public double Last { get; private set; }
            /// <summary>
            /// Report stores the value synchronously, so Last is already final when the awaited
            /// download returns.
            /// </summary>
            public void Report(double value) => Last = value;
        }

        [Fact]
        public async Task DownloadLatest_UnzipsAndPicksTheFile()
        {
            var accessor = new BrilavelDownloadPortalAPIAccessor(ServerType.Test);

            Assert.True(await accessor.IsServerAvailableAsync());
            // The server sorts folder names as versions, giving oldest first.
            Assert.Equal(new[] { "1.0.0", "1.1.0" }, await accessor.GetItemVersionsAsync(MODEL));
            var latest = await accessor.GetItemLatestVersionAsync(MODEL);
            Assert.Equal("1.1.0", latest);
            var progress = new CLastProgress();
            var data = await accessor.GetItemPublicDownloadAsync(MODEL, latest, progress: progress);
            Assert.NotNull(data);
            // The last progress report should be exactly 100.
            Assert.Equal(100, progress.Last);
            // The server computes the size by zipping the same folder again, so it should equal
            // the downloaded length.
            Assert.Equal(data!.Length, await accessor.GetItemSizeAsync(MODEL, latest!));

            var save = Path.Combine(m_fixture.Root, "picked.ini");
            // The selector picks the ini by file name from the zip's entries; on success the saved
            // path is returned.
            Assert.Equal(save, accessor.UnzipByteArrayAndSaveAFile(save, data, files => files.Single(f => Path.GetFileName(f) == "PowdImpedMeasApp.ini")));
            Assert.Equal("[App]\nVersion=1.1.0\n", File.ReadAllText(save));
            // A selector that returns null saves nothing and gives an empty string.
            Assert.Equal("", accessor.UnzipByteArrayAndSaveAFile(save, data, _ => null));
        }

        /// <summary>TestCn の名前は 127.0.0.2 を指し、そこでは何も待ち受けていない</summary>
        [Fact]
        public async Task ServerNotRunning_GivesFalseNullZero()
        {
            var accessor = new BrilavelDownloadPortalAPIAccessor(ServerType.TestCn);

            // Failures are expected to come back as false, null or 0 rather than as exceptions.
            Assert.False(await accessor.IsServerAvailableAsync());
            Assert.Null(await accessor.GetItemLatestVersionAsync(MODEL));
            Assert.Null(await accessor.GetItemVersionsAsync(MODEL));
            Assert.Equal(0, await accessor.GetItemSizeAsync(MODEL, "1.0.0"));
            Assert.Null(await accessor.GetItemPublicDownloadAsync(MODEL, null));
        }

        [Fact]
        public async Task UnknownModel_GivesNull()
        {
            var accessor = new BrilavelDownloadPortalAPIAccessor(ServerType.ProductionGlobal);

            // The detail variant also returns the HTTP response, so the test can check that the
            // server answered 404 for a model folder that does not exist.
            var (version, response) = await accessor.GetItemLatestVersionDetailAsync("NoSuchModel");
            Assert.Null(version);
            Assert.Equal(HttpStatusCode.NotFound, response!.StatusCode);
            Assert.Null(await accessor.GetItemVersionsAsync("NoSuchModel"));
            Assert.Equal(0, await accessor.GetItemSizeAsync("NoSuchModel", "1.0.0"));
            Assert.Null(await accessor.GetItemPublicDownloadAsync("NoSuchModel", null));
        }
    }
}
