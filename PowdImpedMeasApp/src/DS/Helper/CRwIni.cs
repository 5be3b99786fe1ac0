/*
 * Reads single values from a UTF-8 INI file by scanning the whole file on every call; ReadInt and
 * ReadBoolean build on ReadString and fall back to their default when the text does not parse.
 */
using System;
using System.IO;
using System.Text;

namespace DS.Helper
{
    /// <summary>
    /// INIファイル読込クラス
    /// </summary>
    public static class CRwIni
    {
        /// <summary>
        /// 文字列を読み込む
        /// </summary>
        /// <param name="path">INIファイルパス</param>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="defaultValue">ファイル・セクション・キーがない場合の値</param>
        public static string ReadString(string path, string section, string key, string defaultValue)
        {
            // A missing file returns the default without an exception.
            if (!File.Exists(path))
            {
                return defaultValue;
            }

            // Stays null until the first section header, so keys above any header match only a
            // null section argument.
            string current = null;
            foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                // Only whole lines starting with ; or # are comments; text after a value is kept.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // [ Log ] gives the section name Log.
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // The first equals sign splits key and value, so a=b=c reads key a with value b=c.
                int pos = line.IndexOf('=');
                // Sections and keys are compared ignoring case, and the first matching key in the
                // file wins.
                if (pos < 0 || !string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // Trim('"') removes every leading and trailing quote, so "abc" reads as abc.
                    return line.Substring(pos + 1).Trim().Trim('"');
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 整数値を読み込む（数値でない場合は既定値）
        /// </summary>
        public static int ReadInt(string path, string section, string key, int defaultValue)
        {
            // The empty default makes a missing key fail TryParse and return defaultValue.
            return int.TryParse(ReadString(path, section, key, ""), out int value) ? value : defaultValue;
        }

        /// <summary>
        /// 真偽値を読み込む（0以外の数値、true を真とする）
        /// </summary>
        public static bool ReadBoolean(string path, string section, string key, bool defaultValue)
        {
            string value = ReadString(path, section, key, "");
            // Numbers are tried first, so 0 is false and 2 is true; otherwise True or false parse
            // as booleans, and anything else, such as yes, gives the default.
            if (int.TryParse(value, out int number))
            {
                return number != 0;
            }
            return bool.TryParse(value, out bool flag) ? flag : defaultValue;
        }
    }
}
