/*
 * Reports the product name and version of the application that started the process, falling back
 * to this library's assembly.
 */
using System.Reflection;

namespace DS.Helper
{
    /// <summary>
    /// アプリケーションのアセンブリ情報
    /// </summary>
    public static class CAssemblyPropertyInfo
    {
        /// <summary>
        /// GetEntryAssembly returns null when there is no managed entry point, and the executing
        /// assembly is used then.
        /// </summary>
        private static Assembly AppAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        /// <summary>製品名</summary>
        public static string AssemblyProduct => AppAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? AppAssembly.GetName().Name;

        /// <summary>バージョン</summary>
        public static string AssemblyVersion => AppAssembly.GetName().Version.ToString();
    }
}
