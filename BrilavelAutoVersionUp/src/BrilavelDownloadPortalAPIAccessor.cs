/*
 * Wraps an HTTP download portal's item endpoints: checking that the server answers, reading an
 * item's latest version, version list and size, and downloading a zip, plus helpers that write
 * bytes to disk and pull one chosen file out of a zip. Each plain method returns only the first
 * element of its Detail counterpart's tuple. Each Detail method builds a fresh HttpClient from the
 * selected server's base address and Timeout, sends one GET, and disposes the client. Exceptions
 * are swallowed into a null, false or zero result, with the response also returned when one
 * arrived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Brilavel.AutoVersionUp;

public class BrilavelDownloadPortalAPIAccessor
{
    public enum ServerType
    {
        ProductionGlobal,
        ProductionCn,
        Test,
        TestCn
    }

    public enum AppType
    {
        App,
        LoginApp
    }

    /// <summary>
    /// Set only by the constructors, so BaseUrl and every client built later point at the same
    /// server for the object's lifetime.
    /// </summary>
    public ServerType Server { get; }
    /// <summary>
    /// An enum value outside the four named cases throws here; because Client is first read inside
    /// each Detail method's try block, that exception surfaces as a failed result rather than
    /// escaping.
    /// </summary>
    public string BaseUrl
    {
        get
        {
            switch (Server)
            {
                case ServerType.ProductionGlobal:
                    return "https://cloud.portal.example/";
                case ServerType.ProductionCn:
                    return "https://portal-cn.example/";
                case ServerType.Test:
                    return "https://cloud-dev.portal.example/";
                case ServerType.TestCn:
                    return "https://cloud-test.portal-cn.example/";
                default:
                    throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Every read creates a new HttpClient, so each caller must dispose it, as the Detail methods
    /// do with using. Timeout is copied at creation, so changing it affects only later calls.
    /// </summary>
    private HttpClient Client => new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = Timeout };
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(600);



    public BrilavelDownloadPortalAPIAccessor(ServerType serverType)
    {
        Server = serverType;
    }

    public BrilavelDownloadPortalAPIAccessor(ServerType serverType, TimeSpan timeout) : this(serverType)
    {
        Timeout = timeout;
    }



    public async Task<bool> IsServerAvailableAsync(CancellationToken token = default)
    {
        return (await IsServerAvailableDetailAsync(token)).Item1;
    }

    /// <summary>
    /// Success means a 2xx status from a GET on the root path. Network errors, timeouts and
    /// cancellation all yield (false, null). The returned response is not disposed here.
    /// </summary>
    public async Task<(bool, HttpResponseMessage?)> IsServerAvailableDetailAsync(CancellationToken token = default)
    {
        try
        {
            using var client = Client;
            var response = await client.GetAsync("/", token);
            return (response.IsSuccessStatusCode, response);
        }
        catch (Exception)
        {
            return (false, default);
        }
    }



    public async Task<string?> GetItemLatestVersionAsync(string model, AppType type = AppType.App,CancellationToken token = default)
    {
        return (await GetItemLatestVersionDetailAsync(model, type, token)).Item1;
    }

    /// <summary>
    /// Sends the query model=X&amp;type=app (or login_app) and reads the "version" property. A
    /// non-2xx status or a missing property gives (null, response); invalid JSON throws inside the
    /// try and gives (null, null).
    /// </summary>
    public async Task<(string?, HttpResponseMessage?)> GetItemLatestVersionDetailAsync(string model, AppType type = AppType.App, CancellationToken token = default)
    {
        try
        {
            using var client = Client;
            var uri = $"model={model}";
            uri += $"&type={ToString(type)}";
            // The leading slash makes the path resolve from the host root of the base address.
            var response = await client.GetAsync($"/api/items/latest_version?{uri}", token);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                using var json = JsonDocument.Parse(responseString);
                var root = json.RootElement;

                if (root.TryGetProperty("version", out var version))
                {
                    // A JSON null yields a null string; a number or other non-string value throws
                    // and is caught, giving (null, null).
                    return (version.GetString(), response);
                }
            }
            return (default, response);
        }
        catch (Exception)
        {
            return (default, default);
        }
    }



    public async Task<IList<string>?> GetItemVersionsAsync(string model, AppType type = AppType.App, CancellationToken token = default)
    {
        return (await GetItemVersionsDetailAsync(model, type, token)).Item1;
    }

    public async Task<(IList<string>?, HttpResponseMessage?)> GetItemVersionsDetailAsync(string model, AppType type = AppType.App, CancellationToken token = default)
    {
        try
        {
            using var client = Client;
            var uri = $"model={model}";
            uri += $"&type={ToString(type)}";
            var response = await client.GetAsync($"/api/items/versions?{uri}", token);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                using var json = JsonDocument.Parse(responseString);
                var root = json.RootElement;

                // "versions" must be a JSON array; any other kind falls through to (null,
                // response).
                if (root.TryGetProperty("versions", out var versions) && versions.ValueKind == JsonValueKind.Array)
                {
                    var versionList = new List<string>();
                    foreach (var version in versions.EnumerateArray())
                    {
                        // A null array element is added as null despite the null-forgiving
                        // operator, and a non-string element throws, so the whole call returns
                        // (null, null).
                        versionList.Add(version.GetString()!);
                    }
                    return (versionList, response);
                }
            }
            return (default,  response);
        }
        catch (Exception)
        {
            return (default, null);
        }
    }





    public async Task<byte[]?> GetItemPublicDownloadAsync(string model, string? version, AppType type = AppType.App, IProgress<double>? progress = default,CancellationToken token = default)
    {
        return (await GetItemPublicDownloadDetailAsync(model, version, type, progress, token)).Item1;
    }

    /// <summary>
    /// Version is left out of the query when null or empty. ResponseHeadersRead lets the body be
    /// read as a stream, in 8192-byte chunks, into memory instead of being buffered by HttpClient
    /// first.
    /// </summary>
    public async Task<(byte[]?, HttpResponseMessage?)> GetItemPublicDownloadDetailAsync(string model, string? version, AppType type = AppType.App, IProgress<double>? progress = null,CancellationToken token = default)
    {
        try
        {
            using var client = Client;
            client.BaseAddress = new Uri(BaseUrl);
            var uri = $"model={model}";
            if (!string.IsNullOrEmpty(version)) uri += $"&version={version}";
            uri += $"&type={ToString(type)}";
            uri += "&form=zip";
            var response = await client.GetAsync($"/api/items/public/download?{uri}", HttpCompletionOption.ResponseHeadersRead, token);

            if (response.IsSuccessStatusCode)
            {
                var contentLength = response.Content.Headers.ContentLength;
                using var stream = await response.Content.ReadAsStreamAsync();
                using var memoryStream = new MemoryStream();

                byte[] buffer = new byte[8192];
                int bytesRead;
                long totalRead = 0;

                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    memoryStream.Write(buffer, 0, bytesRead);
                    totalRead += bytesRead;

                    if (contentLength.HasValue && progress != null)
                    {
                        // Percent of the declared Content-Length; for example 20000 declared bytes
                        // and a first read of 8192 report 40.96. Without that header, or without a
                        // progress sink, nothing is reported.
                        double progressPercentage = (double)totalRead / contentLength.Value * 100;
                        progress.Report(progressPercentage);
                    }
                }

                return (memoryStream.ToArray(), response);
            }
            return (default, response);
        }
        catch
        {
            // Any failure, including cancellation through the token, returns (null, null).
            return default;
        }
    }



    public async Task<long> GetItemSizeAsync(string model, string version, AppType type = AppType.App, CancellationToken token = default)
    {
        return (await GetItemSizeDetailAsync(model, version, type, token)).Item1;
    }

    /// <summary>
    /// Follows the same query pattern as the download, but without the zip form parameter.
    /// </summary>
    public async Task<(long, HttpResponseMessage?)> GetItemSizeDetailAsync(string model, string version, AppType type = AppType.App, CancellationToken token = default)
    {
        try
        {
            using var client = Client;
            client.BaseAddress = new Uri(BaseUrl);
            var uri = $"model={model}";
            if (!string.IsNullOrEmpty(version)) uri += $"&version={version}";
            uri += $"&type={ToString(type)}";
            var response = await client.GetAsync($"/api/items/size?{uri}", token);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                using var json = JsonDocument.Parse(responseString);
                var root = json.RootElement;

                if (root.TryGetProperty("size", out var sizeElement))
                {
                    // ToString gives the raw number text, or a string's value, so 1234 and "1234"
                    // both parse to 1234; a decimal such as 12.5 or non-numeric text becomes 0.
                    // Because a missing property and a failed request also return 0, a zero size
                    // cannot be told apart from an error.
                    if (!long.TryParse(sizeElement.ToString(), out var size))
                    {
                        size = 0;
                    }

                    return (size, response);
                }
            }
            return (0, response);
        }
        catch (Exception)
        {
            return (0, default);
        }
    }




    /// <summary>
    /// Overwrites any existing file. Unlike the network methods, exceptions propagate to the
    /// caller.
    /// </summary>
    public void SaveByteArrayToFile(string filePath, byte[] data)
    {
        File.WriteAllBytes(filePath, data);
    }

    /// <summary>
    /// Writes the bytes to a zip in a random temp folder, extracts it, and passes the full paths of
    /// all extracted files, including those in subfolders, to the callback. Returns saveFilePath
    /// when the copy succeeds. Returns an empty string if nothing is selected, the selected file
    /// does not exist, or any step throws.
    /// </summary>
    public string? UnzipByteArrayAndSaveAFile(string saveFilePath, byte[] data, Func<IList<string>, string?> selectFileFunc)
    {
        var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        try
        {
            Directory.CreateDirectory(tempDir);
            var tempZipPath = Path.Combine(tempDir, $"temp.zip");
            File.WriteAllBytes(tempZipPath, data);

            var extractPath = Path.Combine(tempDir, "extracted");
            ZipFile.ExtractToDirectory(tempZipPath, extractPath);

            var files = Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories);
            var selectFile = selectFileFunc.Invoke(files);
            if (string.IsNullOrEmpty(selectFile)) return "";

            // Path.Combine returns the second argument unchanged when it is absolute. The callback
            // may therefore return one of the listed full paths or a path relative to the
            // extraction folder.
            var extractFile = Path.Combine(extractPath, selectFile);
            if (!File.Exists(extractFile)) return "";

            File.Copy(extractFile, saveFilePath, true);
            return saveFilePath;
        }
        catch
        {
            return "";
        }
        finally
        {
            // Runs after every return path, removing the zip and the extracted files whether or
            // not the copy succeeded.
            Directory.Delete(tempDir, true);
        }
    }






    /// <summary>
    /// Produces the type values used in the query strings. An undefined value throws, which the
    /// calling Detail methods catch as a failed request.
    /// </summary>
    private string ToString(AppType type)
    {
        switch (type)
        {
            case AppType.App:
                return "app";
            case AppType.LoginApp:
                return "login_app";
            default:
                throw new NotImplementedException();
        }
    }

}
