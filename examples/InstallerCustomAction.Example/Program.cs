/*
 * Runs the custom action without an installer by building an InstallContext whose targetPath
 * parameter is the first argument, then calls Install with an empty state dictionary; any
 * exception from Install is not caught.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallerCustomActionExample
{
    /// <summary>
    /// インストーラーの代わりにカスタムアクションを実行する
    /// (targetPath パラメータを Context に渡して Install を呼ぶ)
    /// 使い方: InstallerCustomAction.Example.exe &lt;インストール先フォルダ&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: InstallerCustomAction.Example.exe <target folder>");
                return 2;
            }

            var action = new InstallerCustomAction();
            // A null log file path means no log file is written; "targetPath=..." becomes
            // Context.Parameters["targetPath"].
            action.Context = new InstallContext(null, new[] { "targetPath=" + args[0] });
            action.Install(new Hashtable());
            return 0;
        }
    }
}
