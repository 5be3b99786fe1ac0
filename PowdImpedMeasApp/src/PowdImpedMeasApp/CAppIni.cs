/*
 * Holds the app's startup options as read-only properties with built-in defaults: comm logging,
 * dummy-device switches, per-instrument serial timeouts and retries, thickness-correction and
 * frequency defaults, viewer limits and auto-update locations. Read fills them from one INI file,
 * and each key is spelled exactly as its property's name through nameof, so renaming a property
 * changes the key it looks up. Each read passes the property's current value as the fallback, so a
 * second Read call layers over what the first left. Integers, booleans and strings go through
 * CRwIni directly, and real numbers go through the local ReadDouble.
 */
using DS.Helper;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリケーション初期化ファイル（PowdImpedMeasApp.ini の [App] セクション、キーはプロパティ名）
    /// </summary>
    public class CAppIni
    {
        #region 定数
        /// <summary>セクション名</summary>
        private const string SECTION = "App";
        #endregion

        #region プロパティ
        /// <summary>通信ログ出力</summary>
        public bool EnableCommLog { get; private set; } = CGDefine.DEFAULT_ENABLE_COMM_LOG;
        /// <summary>接続時の通信ログ出力</summary>
        public bool EnableCommLog_Connect { get; private set; }

        /// <summary>ダミーデバイス使用（変位計）</summary>
        public bool Debug_UseDummyDeviceDM { get; private set; }
        /// <summary>ダミーデバイス使用（圧力計）</summary>
        public bool Debug_UseDummyDevicePM { get; private set; }
        /// <summary>ダミーデバイス使用（LCRメータ）</summary>
        public bool Debug_UseDummyDeviceLCR { get; private set; }
        /// <summary>ダミーデバイス使用（抵抗計）</summary>
        public bool Debug_UseDummyDeviceRM { get; private set; }
        /// <summary>デバッグデータ出力フォルダ（データフォルダからの相対パス）</summary>
        public string Debug_DebugDataFolder { get; private set; } = @".\Debug";
        /// <summary>全測定点の粉体計算パラメータのダンプ（0:しない）</summary>
        public int Debug_DumpAllPointPowderParams { get; private set; }

        /// <summary>変位計：通信タイムアウト[ms]</summary>
        public int DevDispMet_CommTimeoutMs { get; private set; } = CGDefine.DEAFAULT_SERIAL_COMM_TIMEOUT;
        /// <summary>変位計：接続リトライ回数</summary>
        public int DevDispMet_ConnectRetryCount { get; private set; } = 3;
        /// <summary>変位計：接続リトライ間隔[ms]</summary>
        public int DevDispMet_ConnectRetryIntervalMs { get; private set; } = 1000;
        /// <summary>変位計：厚み補正 F1 初期値[kN]</summary>
        public double DevDispMet_CorrectF1Default { get; private set; } = 0.1;
        /// <summary>変位計：厚み補正 F2 初期値[kN]</summary>
        public double DevDispMet_CorrectF2Default { get; private set; } = 10.0;
        /// <summary>変位計：厚み補正 u2 初期値[mm]</summary>
        public double DevDispMet_CorrectU2Default { get; private set; }

        /// <summary>圧力計：通信タイムアウト[ms]</summary>
        public int DevPressMet_CommTimeoutMs { get; private set; } = CGDefine.DEAFAULT_SERIAL_COMM_TIMEOUT;
        /// <summary>圧力計：接続リトライ回数</summary>
        public int DevPressMet_ConnectRetryCount { get; private set; } = 3;
        /// <summary>圧力計：接続リトライ間隔[ms]</summary>
        public int DevPressMet_ConnectRetryIntervalMs { get; private set; } = 1000;

        /// <summary>LCRメータ：通信タイムアウト[ms]</summary>
        public int DevLcrMet_CommTimeoutMs { get; private set; } = CGDefine.DEAFAULT_SERIAL_COMM_TIMEOUT;
        /// <summary>LCRメータ：測定タイムアウト[ms]</summary>
        public int DevLcrMet_MeasTimeoutMs { get; private set; } = 30000;

        /// <summary>抵抗計：通信タイムアウト[ms]</summary>
        public int DevResistMet_CommTimeoutMs { get; private set; } = CGDefine.DEAFAULT_SERIAL_COMM_TIMEOUT;
        /// <summary>抵抗計：測定タイムアウト[ms]</summary>
        public int DevResistMet_MeasTimeoutMs { get; private set; } = 30000;

        /// <summary>測定条件初期値：連続測定の周波数[Hz]</summary>
        public double MeasSettingDefault_Continuous_Frequency { get; private set; } = 1000;
        /// <summary>測定条件初期値：スイープ開始周波数[Hz]</summary>
        public double MeasSettingDefault_Sweep_StartFrequency { get; private set; } = 4;
        /// <summary>測定条件初期値：スイープ終了周波数[Hz]</summary>
        public double MeasSettingDefault_Sweep_StopFrequency { get; private set; } = 1000000;

        /// <summary>ビューア：概観グラフの最大表示数</summary>
        public int Viewer_OverViewMaxCount { get; private set; } = 10;
        /// <summary>ビューア：比較グラフの最大表示数</summary>
        public int Viewer_CompareViewMaxCount { get; private set; } = 10;
        /// <summary>ビューア：ファイル一覧のチェック可能なフォルダ数</summary>
        public int Viewer_FileList_CheckedFolderMaxCount { get; private set; } = 10;
        /// <summary>ビューア：ファイル一覧のフォルダごとのチェック可能なファイル数</summary>
        public int Viewer_FileList_CheckedFileMaxCount { get; private set; } = 10;

        /// <summary>自動更新：インターネット接続確認URI</summary>
        public string AutoUpdate_UriCheckInternet { get; private set; } = "";
        /// <summary>自動更新：最新セットアップの置き場所URI</summary>
        public string AutoUpdate_UriLatestSetupRoot { get; private set; } = "";
        /// <summary>自動更新：サーバーのバージョンファイル名</summary>
        public string AutoUpdate_VersionFileNameRemote { get; private set; } = "";
        /// <summary>自動更新：ローカルのバージョンファイル名</summary>
        public string AutoUpdate_VersionFileNameLocal { get; private set; } = "";
        #endregion

        #region メソッド
        /// <summary>
        /// INIファイルを読み込む（ファイル・キーがない項目は初期値のまま）
        /// </summary>
        /// <param name="path">INIファイルパス</param>
        public void Read(string path)
        {
            // Every call below follows one pattern: the key is the property name and the fallback
            // is the current value. No value depends on another, so the order of these reads does
            // not matter.
            EnableCommLog = CRwIni.ReadBoolean(path, SECTION, nameof(EnableCommLog), EnableCommLog);
            // The connect-time log switch has no initializer, so it stays false unless the INI
            // sets it.
            EnableCommLog_Connect = CRwIni.ReadBoolean(path, SECTION, nameof(EnableCommLog_Connect), EnableCommLog_Connect);

            // The four dummy-device flags are independent keys, each false until the INI turns it
            // on.
            Debug_UseDummyDeviceDM = CRwIni.ReadBoolean(path, SECTION, nameof(Debug_UseDummyDeviceDM), Debug_UseDummyDeviceDM);
            Debug_UseDummyDevicePM = CRwIni.ReadBoolean(path, SECTION, nameof(Debug_UseDummyDevicePM), Debug_UseDummyDevicePM);
            Debug_UseDummyDeviceLCR = CRwIni.ReadBoolean(path, SECTION, nameof(Debug_UseDummyDeviceLCR), Debug_UseDummyDeviceLCR);
            Debug_UseDummyDeviceRM = CRwIni.ReadBoolean(path, SECTION, nameof(Debug_UseDummyDeviceRM), Debug_UseDummyDeviceRM);
            // The relative default ".\Debug" is stored exactly as read; it is not resolved to a
            // full path here.
            Debug_DebugDataFolder = CRwIni.ReadString(path, SECTION, nameof(Debug_DebugDataFolder), Debug_DebugDataFolder);
            // Read as an int rather than a bool, and any nonzero number is stored unchanged
            // without a range check.
            Debug_DumpAllPointPowderParams = CRwIni.ReadInt(path, SECTION, nameof(Debug_DumpAllPointPowderParams), Debug_DumpAllPointPowderParams);

            // Timeouts and retry settings are stored without range checks, so a zero or negative
            // INI value reaches the device code unchanged.
            DevDispMet_CommTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevDispMet_CommTimeoutMs), DevDispMet_CommTimeoutMs);
            // Retry count and interval default to 3 and 1000 ms here, and the pressure-meter
            // settings further down use the same defaults under their own keys.
            DevDispMet_ConnectRetryCount = CRwIni.ReadInt(path, SECTION, nameof(DevDispMet_ConnectRetryCount), DevDispMet_ConnectRetryCount);
            DevDispMet_ConnectRetryIntervalMs = CRwIni.ReadInt(path, SECTION, nameof(DevDispMet_ConnectRetryIntervalMs), DevDispMet_ConnectRetryIntervalMs);
            // The thickness-correction defaults go through ReadDouble so a decimal point reads the
            // same under any OS locale. F1 and F2 start at 0.1 and 10.0, and U2 has no
            // initializer, so it starts at 0.0.
            DevDispMet_CorrectF1Default = ReadDouble(path, nameof(DevDispMet_CorrectF1Default), DevDispMet_CorrectF1Default);
            DevDispMet_CorrectF2Default = ReadDouble(path, nameof(DevDispMet_CorrectF2Default), DevDispMet_CorrectF2Default);
            DevDispMet_CorrectU2Default = ReadDouble(path, nameof(DevDispMet_CorrectU2Default), DevDispMet_CorrectU2Default);

            DevPressMet_CommTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevPressMet_CommTimeoutMs), DevPressMet_CommTimeoutMs);
            DevPressMet_ConnectRetryCount = CRwIni.ReadInt(path, SECTION, nameof(DevPressMet_ConnectRetryCount), DevPressMet_ConnectRetryCount);
            DevPressMet_ConnectRetryIntervalMs = CRwIni.ReadInt(path, SECTION, nameof(DevPressMet_ConnectRetryIntervalMs), DevPressMet_ConnectRetryIntervalMs);

            // The LCR and resistance meters each have a communication timeout plus a separate
            // measurement timeout that defaults to 30000 ms.
            DevLcrMet_CommTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevLcrMet_CommTimeoutMs), DevLcrMet_CommTimeoutMs);
            DevLcrMet_MeasTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevLcrMet_MeasTimeoutMs), DevLcrMet_MeasTimeoutMs);
            DevResistMet_CommTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevResistMet_CommTimeoutMs), DevResistMet_CommTimeoutMs);
            DevResistMet_MeasTimeoutMs = CRwIni.ReadInt(path, SECTION, nameof(DevResistMet_MeasTimeoutMs), DevResistMet_MeasTimeoutMs);

            // Because ReadDouble accepts exponent form, a StopFrequency entry of 1e6 parses to
            // 1000000, which is the same as the built-in default.
            MeasSettingDefault_Continuous_Frequency = ReadDouble(path, nameof(MeasSettingDefault_Continuous_Frequency), MeasSettingDefault_Continuous_Frequency);
            MeasSettingDefault_Sweep_StartFrequency = ReadDouble(path, nameof(MeasSettingDefault_Sweep_StartFrequency), MeasSettingDefault_Sweep_StartFrequency);
            // Start and stop are read independently, with no ordering check between them; the
            // defaults are 4 and 1000000 Hz.
            MeasSettingDefault_Sweep_StopFrequency = ReadDouble(path, nameof(MeasSettingDefault_Sweep_StopFrequency), MeasSettingDefault_Sweep_StopFrequency);

            // The four viewer limits are plain ints defaulting to 10, and a 0 or negative INI
            // value is stored as is.
            Viewer_OverViewMaxCount = CRwIni.ReadInt(path, SECTION, nameof(Viewer_OverViewMaxCount), Viewer_OverViewMaxCount);
            Viewer_CompareViewMaxCount = CRwIni.ReadInt(path, SECTION, nameof(Viewer_CompareViewMaxCount), Viewer_CompareViewMaxCount);
            Viewer_FileList_CheckedFolderMaxCount = CRwIni.ReadInt(path, SECTION, nameof(Viewer_FileList_CheckedFolderMaxCount), Viewer_FileList_CheckedFolderMaxCount);
            Viewer_FileList_CheckedFileMaxCount = CRwIni.ReadInt(path, SECTION, nameof(Viewer_FileList_CheckedFileMaxCount), Viewer_FileList_CheckedFileMaxCount);

            // Auto-update strings default to empty, so an INI without these keys leaves all four
            // as empty strings.
            AutoUpdate_UriCheckInternet = CRwIni.ReadString(path, SECTION, nameof(AutoUpdate_UriCheckInternet), AutoUpdate_UriCheckInternet);
            AutoUpdate_UriLatestSetupRoot = CRwIni.ReadString(path, SECTION, nameof(AutoUpdate_UriLatestSetupRoot), AutoUpdate_UriLatestSetupRoot);
            AutoUpdate_VersionFileNameRemote = CRwIni.ReadString(path, SECTION, nameof(AutoUpdate_VersionFileNameRemote), AutoUpdate_VersionFileNameRemote);
            AutoUpdate_VersionFileNameLocal = CRwIni.ReadString(path, SECTION, nameof(AutoUpdate_VersionFileNameLocal), AutoUpdate_VersionFileNameLocal);
        }

        /// <summary>
        /// 実数値を読み込む（小数点は「.」）
        /// </summary>
        private static double ReadDouble(string path, string key, double defaultValue)
        {
            // A missing key yields the empty fallback, which fails the parse below, so control
            // falls to defaultValue.
            string value = CRwIni.ReadString(path, SECTION, key, "");
            // Parses with NumberStyles.Float and the invariant culture, so "0.25" gives 0.25
            // whatever the Windows locale. "0,25" is rejected and the caller's default is returned
            // instead, for example 0.1 for F1. A leading sign, surrounding spaces and exponents
            // are accepted.
            return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? number : defaultValue;
        }
        #endregion
    }
}
