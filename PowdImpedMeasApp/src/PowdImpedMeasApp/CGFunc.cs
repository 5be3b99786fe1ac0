/*
 * Shared helpers for resolving settings XML paths under the data folder, looking up string
 * resources with a key fallback, and quoting CSV fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリケーション共通関数
    /// </summary>
    public static class CGFunc
    {
        /// <summary>設定画面ごとの設定XMLファイル名</summary>
        private static readonly Dictionary<E_SCREEN_TYPE, string> SettingXmlFileTbl = new Dictionary<E_SCREEN_TYPE, string>
        {
            { E_SCREEN_TYPE.SETTING,      CGDefine.SETTINGS_XML_MEAS },
            { E_SCREEN_TYPE.CALIB,        CGDefine.SETTINGS_XML_CALIBRATION },
            { E_SCREEN_TYPE.APP_SETTING,  CGDefine.SETTINGS_XML_APP_SETUP },
            { E_SCREEN_TYPE.COMM_SETTING, CGDefine.SETTINGS_XML_COMM_SETUP },
        };

        /// <summary>
        /// 設定XMLファイルのパス（データフォルダの設定フォルダ内）
        /// </summary>
        public static string GetSettingXmlFilePath(E_SCREEN_TYPE screenType)
        {
            // Throws KeyNotFoundException for a screen type missing from SettingXmlFileTbl. All
            // four current E_SCREEN_TYPE members are present, so any new member needs an entry
            // there.
            return GetSettingXmlFilePath(SettingXmlFileTbl[screenType]);
        }

        /// <summary>
        /// 設定XMLファイルのパス（データフォルダの設定フォルダ内）
        /// </summary>
        public static string GetSettingXmlFilePath(string fileName)
        {
            return Path.Combine(CGDefine.AppDataPath, CGDefine.DEFAULT_SETTINGS_FOLDER, fileName);
        }

        /// <summary>
        /// アプリケーションのリソースの文字列（キーがなければキーそのもの）
        /// </summary>
        public static string GetResourceDictionaryString(string key)
        {
            // TryFindResource returns null for a missing key, and a non-string resource becomes
            // null through as, so both cases return the key itself.
            return Application.Current.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// ダブルクォートで囲む（CSV出力用）
        /// </summary>
        public static string Quote(string str)
        {
            // Concatenation treats null as empty, so a null str yields two quote marks.
            return "\"" + str + "\"";
        }
    }
}
