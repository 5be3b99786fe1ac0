/*
 * Reads the server type and model from the arguments, defaulting to Test and PowdImpedMeas, then
 * calls the portal accessor in a fixed order: availability, latest version, version list, size,
 * download, save, extract. Everything from the size query onwards depends on a latest version
 * being found. The downloaded bytes are saved as "<model>-<version>.zip" in the current directory,
 * and one file is extracted from the same bytes. The exit code is 1 if there is no latest version,
 * no data or no extracted file, and 0 otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brilavel.AutoVersionUp;

namespace BrilavelAutoVersionUp.Example
{
    /// <summary>
    /// ダウンロードポータルの各公開メソッドを呼び、返った値を表示する
    /// 使い方: BrilavelAutoVersionUp.Example [サーバー種別(Test)] [モデル(PowdImpedMeas)] [取り出すファイル名(PowdImpedMeasApp.ini)]
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // Enum.Parse is case-sensitive here and throws for a name that is not a ServerType
            // member.
            var server = args.Length > 0 ? Enum.Parse<BrilavelDownloadPortalAPIAccessor.ServerType>(args[0]) : BrilavelDownloadPortalAPIAccessor.ServerType.Test;
            var model = args.Length > 1 ? args[1] : "PowdImpedMeas";
            var accessor = new BrilavelDownloadPortalAPIAccessor(server);

            Console.WriteLine($"server    : {server} {accessor.BaseUrl}");
            Console.WriteLine($"available : {await accessor.IsServerAvailableAsync()}");
            var latest = await accessor.GetItemLatestVersionAsync(model);
            Console.WriteLine($"latest    : {latest ?? "(null)"}");
            var versions = await accessor.GetItemVersionsAsync(model);
            Console.WriteLine($"versions  : {(versions == null ? "(null)" : string.Join(", ", versions))}");
            if (latest == null) return 1;

            Console.WriteLine($"size      : {await accessor.GetItemSizeAsync(model, latest)} bytes");
            var data = await accessor.GetItemPublicDownloadAsync(model, latest, progress: new CConsoleProgress());
            // Progress lines start with "\r" and overwrite each other, so this WriteLine moves the
            // output off the progress line.
            Console.WriteLine();
            if (data == null) return 1;
            Console.WriteLine($"download  : {data.Length} bytes");

            var zipPath = Path.GetFullPath($"{model}-{latest}.zip");
            accessor.SaveByteArrayToFile(zipPath, data);
            Console.WriteLine($"saved     : {zipPath}");

            // ZIP内の指定名のファイルを作業フォルダに取り出す
            var pick = args.Length > 2 ? args[2] : "PowdImpedMeasApp.ini";
            // The selector compares only the file-name part of each entry, ordinally, so a
            // matching name in any folder qualifies and the first match wins; if nothing matches,
            // FirstOrDefault gives null.
            var saved = accessor.UnzipByteArrayAndSaveAFile(Path.GetFullPath(pick), data, files => files.FirstOrDefault(f => Path.GetFileName(f) == pick));
            Console.WriteLine($"unzipped  : {(string.IsNullOrEmpty(saved) ? "(none)" : $"{saved} ({new FileInfo(saved).Length} bytes)")}");
            return string.IsNullOrEmpty(saved) ? 1 : 0;
        }

        /// <summary>
        /// 進捗(%)をその場で表示する
        /// </summary>
        private sealed class CConsoleProgress : IProgress<double>
        {
            /// <summary>
            /// "\r" returns the cursor to the line start, so 42.5 shows as "progress  : 42.5 %"
            /// over the previous value.
            /// </summary>
            public void Report(double value) => Console.Write($"\rprogress  : {value:F1} %");
        }
    }
}
