/*
 * Static helpers used across the application: a table of readable names for the 256 byte values,
 * range checks, conversions between numbers and text under the invariant or current culture,
 * format building, a force-to-pressure conversion, checked enum casts and file-name checks. The
 * functions share no state, and ASCII_CODE is built once by its static initializer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DS.Tools
{
    /// <summary>
    /// 汎用ツール
    /// </summary>
    public static class CTools
    {
        #region 文字コード
        /// <summary>
        /// 1バイト文字の表記（制御文字は &lt;名称&gt;、それ以外は文字そのもの）
        /// </summary>
        public static readonly string[] ASCII_CODE = Enumerable.Range(0, 256).Select(code =>
        {
            // Names for codes 0 to 31 in order, so the code itself indexes the array.
            string[] controls =
            {
                "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
                "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US",
            };
            if (code < controls.Length) { return "<" + controls[code] + ">"; }
            if (code == 0x7F) { return "<DEL>"; }
            // Codes 0x80 to 0xFF show as two hex digits, e.g. 200 gives <C8>.
            if (0x7F < code) { return $"<{code:X2}>"; }
            // The remaining codes, 32 to 126, map to the character itself, e.g. 65 gives A.
            return ((char)code).ToString();
        }).ToArray();
        #endregion

        #region 範囲
        /// <summary>
        /// 範囲判定
        /// </summary>
        /// <param name="isInclude">true:境界値を範囲内とする</param>
        /// <returns>-1:最小値未満、0:範囲内、1:最大値超過</returns>
        public static int InRange<T>(T value, T min, T max, bool isInclude) where T : IComparable
        {
            // Both comparisons call the value's own CompareTo, so value must not be null.
            int lower = value.CompareTo(min);
            int upper = value.CompareTo(max);
            // With min 5 and max 10, a value of 5 gives 0 when isInclude is true but -1 when it is
            // false; 11 gives 1 either way.
            if (lower < 0 || (!isInclude && lower == 0)) { return -1; }
            if (0 < upper || (!isInclude && upper == 0)) { return 1; }
            return 0;
        }

        /// <summary>
        /// 値を範囲内に丸める
        /// </summary>
        public static int GetRange(int value, int min, int max)
        {
            // When min exceeds max the result is max, e.g. GetRange(5, 10, 3) returns 3.
            return Math.Min(Math.Max(value, min), max);
        }
        #endregion

        #region 数値変換
        /// <summary>
        /// 計測器の数値文字列の小数点区切り文字を現在のカルチャの区切り文字に変換する
        /// </summary>
        /// <param name="value">数値文字列</param>
        /// <param name="separator">数値文字列の小数点区切り文字</param>
        public static string ConvertDecimalSeparator(this string value, string separator)
        {
            // Every occurrence is replaced, e.g. "1,5" with separator "," becomes "1.5" under a
            // culture using a period; an empty separator makes Replace throw ArgumentException.
            return value.Replace(separator, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }

        /// <summary>
        /// 小数点が「.」の数値文字列を数値に変換する
        /// </summary>
        /// <param name="value">数値文字列</param>
        /// <param name="trimmedValue">変換元の文字列（前後の空白を除く）</param>
        /// <returns>数値（変換できない場合は NaN）</returns>
        public static double StringPeriodToDouble(string value, out string trimmedValue)
        {
            trimmedValue = value.Trim();
            // NumberStyles.Float allows surrounding white space, a sign, a decimal point and an
            // exponent but no group separators, so "1.5E3" gives 1500 and "1,5" gives NaN.
            return double.TryParse(trimmedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : double.NaN;
        }

        /// <summary>
        /// 数値を小数点「.」の文字列にする
        /// </summary>
        public static string DoubleToStringPeriod(this double value, string format = null)
        {
            // A null format gives the general form, e.g. 0.5 becomes "0.5" under any current
            // culture.
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 現在のカルチャで数値に変換する（nanStr と一致する文字列は NaN とする）
        /// </summary>
        public static bool TryParseDoubleSupportUniqNaN(string value, out double result, string nanStr)
        {
            // A null or empty nanStr turns this check off; a match returns true with NaN instead
            // of failing the parse.
            if (!string.IsNullOrEmpty(nanStr) && value == nanStr)
            {
                result = double.NaN;
                return true;
            }
            // Other text parses with the current culture's separators, so "1.5" and "1,5" give
            // different results between cultures.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// 有効桁数の指数表記書式を作成する（例：4桁 → "0.000E+00"）
        /// </summary>
        public static string CreateSignifDigitExponentFormat(int digits)
        {
            // 4 digits give "0." plus three zeros plus "E+00", that is "0.000E+00"; 1 or fewer
            // give "0E+00".
            return (digits <= 1 ? "0" : "0." + new string('0', digits - 1)) + "E+00";
        }

        /// <summary>
        /// 荷重[N]を断面積[mm2]で割った圧力[MPa]
        /// </summary>
        public static double ConvertNewtonToPascal(double newton, double sectionalMM2)
        {
            // One newton per square millimetre is one megapascal, so 1000 N on 50 mm2 gives 20; a
            // zero area yields infinity or NaN instead of an exception.
            return newton / sectionalMM2;
        }

        /// <summary>
        /// 数値を列挙値にする
        /// </summary>
        /// <exception cref="ArgumentException">定義されていない値</exception>
        public static T EnumCast<T>(int value) where T : struct
        {
            // EnumCast<LOG_LEVEL>(2) returns INFO and EnumCast<LOG_LEVEL>(9) throws; combinations
            // of flag values that are not themselves declared also count as undefined.
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new ArgumentException($"{value} is not defined in {typeof(T).Name}.");
            }
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// 数値を列挙値にする（定義されていない値は既定値）
        /// </summary>
        public static T EnumCast<T>(int value, T defaultValue) where T : struct
        {
            // Same check, but an undefined value returns defaultValue instead of throwing.
            return Enum.IsDefined(typeof(T), value) ? (T)Enum.ToObject(typeof(T), value) : defaultValue;
        }
        #endregion

        #region パス
        /// <summary>
        /// ファイル名に使えない文字を含まないか
        /// </summary>
        public static bool IsValidFileNameChars(string fileName)
        {
            // '/' is invalid in file names on every platform, so a name holding a path separator
            // returns false.
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// パスに使えない文字を含まないか（空はfalse）
        /// </summary>
        public static bool IsValidPathChars(string path)
        {
            // Null and empty return false before the character check.
            return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        }
        #endregion
    }
}
