// Stand-in for the download portal server that BrilavelDownloadPortalAPIAccessor (003) calls.
// Usage: dotnet run --project stubs/DownloadPortalServer -- <folder of files>
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: DownloadPortalServer <root folder: root/model/type/version/files>");
    return 2;
}
DownloadPortalServer.CDownloadPortalServer.Build(Path.GetFullPath(args[0])).Run();
return 0;
