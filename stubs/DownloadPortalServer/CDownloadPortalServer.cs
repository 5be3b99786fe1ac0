// Stand-in for the download portal server that BrilavelDownloadPortalAPIAccessor (003) calls.
// Written from the accessor's calls only: GET /, /api/items/latest_version, /api/items/versions,
// /api/items/size and /api/items/public/download (form=zip), each with model / type / version.
// It serves a folder of files laid out as <root>/<model>/<type>/<version>/<files...>: the versions are the
// folder names, a download is the version folder zipped on the fly, the size is that zip's length.
// An unknown model, type or version answers 404. HTTPS on 127.0.0.1:443 with the certificate that
// setup-local-portal.sh makes and trusts.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DownloadPortalServer;

/// <summary>
/// ダウンロードポータルサーバーの代替(フォルダのファイルを配信する)
/// </summary>
public static class CDownloadPortalServer
{
    #region 定数
    /// <summary>証明書(setup-local-portal.sh が作成しシステムに信頼させる)</summary>
    public const string CERT_PATH = "/usr/local/share/ca-certificates/powdimpedmeas-portal.crt";
    /// <summary>証明書の秘密鍵</summary>
    public const string KEY_PATH = "/etc/ssl/private/powdimpedmeas-portal.key";
    #endregion

    #region 公開メソッド
    /// <summary>
    /// 127.0.0.1:443 で待ち受けるサーバーを作成する
    /// </summary>
    /// <param name="root">配信するフォルダ(root/model/type/version/ファイル)</param>
    public static WebApplication Build(string root)
    {
        var builder = WebApplication.CreateSlimBuilder();
        var cert = X509Certificate2.CreateFromPemFile(CERT_PATH, KEY_PATH);
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert)));
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();

        app.MapGet("/", () => "download portal stand-in");
        app.MapGet("/api/items/latest_version", (string model, string type) =>
            GetVersions(root, model, type) is { Count: > 0 } v ? Results.Json(new { version = v[^1] }) : Results.NotFound());
        app.MapGet("/api/items/versions", (string model, string type) =>
            GetVersions(root, model, type) is { } v ? Results.Json(new { versions = v }) : Results.NotFound());
        app.MapGet("/api/items/size", (string model, string type, string? version) =>
            Zip(root, model, type, version) is { } z ? Results.Json(new { size = z.Length }) : Results.NotFound());
        app.MapGet("/api/items/public/download", (string model, string type, string? version, string form) =>
            form == "zip" && Zip(root, model, type, version) is { } z
                ? Results.File(z, "application/zip") : Results.NotFound());
        return app;
    }
    #endregion

    #region 内部メソッド
    /// <summary>
    /// バージョン一覧(フォルダ名を古い順に並べる)。モデルまたは種別が無ければ null
    /// </summary>
    private static List<string>? GetVersions(string root, string model, string type)
    {
        var dir = Path.Combine(root, model, type);
        if (!Directory.Exists(dir)) return null;
        return Directory.GetDirectories(dir).Select(Path.GetFileName).Select(n => n!)
            .OrderBy(n => Version.TryParse(n, out var v) ? v : new Version()).ThenBy(n => n, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// 指定バージョン(省略時は最新)のフォルダをZIPにする。無ければ null
    /// </summary>
    private static byte[]? Zip(string root, string model, string type, string? version)
    {
        version = string.IsNullOrEmpty(version) ? GetVersions(root, model, type)?.LastOrDefault() : version;
        var dir = version == null ? "" : Path.Combine(root, model, type, version);
        if (!Directory.Exists(dir)) return null;
        using var ms = new MemoryStream();
        ZipFile.CreateFromDirectory(dir, ms);
        return ms.ToArray();
    }
    #endregion
}
