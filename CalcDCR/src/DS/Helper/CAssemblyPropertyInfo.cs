using System.Reflection;

namespace CalcDCR.DS.Helper
{
    /// <summary>
    /// アセンブリ情報取得クラス
    /// </summary>
    public static class CAssemblyPropertyInfo
    {
        /// <summary>
        /// アセンブリバージョン
        /// </summary>
        public static string AssemblyVersion => typeof(CAssemblyPropertyInfo).Assembly.GetName().Version.ToString();
    }
}
