/*
 * Keeps the current thread's decimal separator in line with the CSV separator chosen in the app
 * settings. SetApp installs a cloned culture with the chosen separator and records which value it
 * applied. IsChangeApp compares that record with the setting, so it reports a change until SetApp
 * has run with the current setting.
 */
using System.Globalization;
using System.Threading;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 小数点区切り文字を管理する
    /// </summary>    
    class CDecimalSeparator
    {
        /// <summary>
        /// Before the first SetApp call, this holds the enum's default value.
        /// </summary>
        private static E_CSV_DECIMAL_SEPARATOR CurrentSeparator { get; set; }

        /// <summary>
        /// App設定値と現状が異なるか判定
        /// </summary>
        /// <returns>true:異なる</returns>
        public static bool IsChangeApp()
        {
            E_CSV_DECIMAL_SEPARATOR appSetValue = App.AppSettingsData.Csv.DecimalSeparator;
            if (CurrentSeparator != appSetValue) { return true; }
            return false;
        }

        /// <summary>
        /// App編集設定値をAppに反映
        /// </summary>
        public static void SetApp()
        {
            // App.xamlで設定していると日本地域のWindows以外TextBlockのTextが「.」になるっぽいのでコードで設定
            // また、WPFで作られたアプリ同士でプロセス間通信した値には期待した修正が入らなかった。

            E_CSV_DECIMAL_SEPARATOR appSetValue = App.AppSettingsData.Csv.DecimalSeparator;
            string sepStr = GetSepStr(appSetValue);

            // The current culture may be read-only, so it is cloned before its number format is
            // edited.
            CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            ci.NumberFormat.CurrencyDecimalSeparator = sepStr;
            ci.NumberFormat.NumberDecimalSeparator = sepStr;
            ci.NumberFormat.NaNSymbol = "NaN";  // MeasView(CS有り）でマルチ無限行にするのに使用する

            // Only the calling thread changes; other threads keep their own culture.
            Thread.CurrentThread.CurrentCulture = ci;

            CurrentSeparator = appSetValue;
            return;
        }

        public static string GetSepStr(E_CSV_DECIMAL_SEPARATOR sep)
        {
            switch (sep)
            {
                case E_CSV_DECIMAL_SEPARATOR.PERIOD:
                    return ".";
                case E_CSV_DECIMAL_SEPARATOR.COMMA:
                    return ",";
            }
            // Any value other than PERIOD or COMMA falls back to ".".
            return ".";
        }
    }
}
