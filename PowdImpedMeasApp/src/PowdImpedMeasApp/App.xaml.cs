/*
 * Starts the application by building shared state in a fixed order and stops it in roughly the
 * reverse order. OnStartup reads the INI file, sets up logging, loads meter type files and setting
 * XML files into static properties that the rest of the program reads through App, applies
 * separator and font settings, starts three task objects and shows the main window. OnExit stops
 * the tasks, writes a last log line and shuts logging down. ReadSetting turns missing files into
 * default objects, and ReadMeterTypes skips files that fail to read, so startup continues.
 */
using DS.LogSpace;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリケーション（起動時に設定・ログ・タスクを準備し、メインウィンドウを表示する）
    /// </summary>
    public partial class App : Application
    {
        #region アプリケーション共通データ
        /// <summary>アプリケーション初期化ファイル</summary>
        public static CAppIni AppIni { get; } = new CAppIni();
        /// <summary>メッセージ一覧</summary>
        public static CAppMessage AppMessage { get; private set; }
        /// <summary>ログ管理</summary>
        public static CLogManager LogManager { get; private set; }
        /// <summary>管理者設定</summary>
        public static DataManager ManagerData { get; private set; }
        /// <summary>測定条件設定</summary>
        public static DataMeasSetup MeasSetupData { get; private set; }
        /// <summary>測定参考設定（測定に使う測定条件）</summary>
        public static DataMeasRefSetup MeasRefSetupData { get; private set; }
        /// <summary>アプリ設定</summary>
        public static DataAppSettings AppSettingsData { get; private set; }
        /// <summary>計測器通信設定</summary>
        public static DataCommunicationSettings CommunicationSettingsData { get; private set; }
        /// <summary>校正結果</summary>
        public static DataCalib CalibData { get; private set; }
        /// <summary>測定ページの設定（試料・保存先・測定モード）</summary>
        public static DataPageMeas PageMeasSetting { get; private set; }
        /// <summary>閲覧ページの設定（閲覧ファイルの一覧・比較チャートの軸）</summary>
        public static DataPageViewer PageViewerSetting { get; private set; }
        /// <summary>LCRメータ機種情報（既定）</summary>
        public static DataLcrType LcrTypeDefault { get; private set; }
        /// <summary>LCRメータ機種情報（MeterTypes フォルダ）</summary>
        public static List<DataLcrType> LcrTypeInfos { get; private set; }
        /// <summary>抵抗計機種情報（既定）</summary>
        public static DataRmType RmTypeDefault { get; private set; }
        /// <summary>抵抗計機種情報（MeterTypes フォルダ）</summary>
        public static List<DataRmType> RmTypeInfos { get; private set; }
        /// <summary>デバイス接続タスク</summary>
        internal static CTaskConnect DevConnManager { get; private set; }
        /// <summary>測定タスク</summary>
        internal static CTaskMeas DevMeasTask { get; private set; }
        /// <summary>メインウィンドウ</summary>
        public static Window TopWindow { get; private set; }
        #endregion

        #region メンバ
        /// <summary>ログ</summary>
        private CLocalLogWrapper m_wlog;
        /// <summary>認証タスク</summary>
        private CTaskSecurity m_taskSecurity;
        #endregion

        #region 起動・終了
        /// <summary>
        /// 起動
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Calling the base first raises the Startup event before the setup below.
            base.OnStartup(e);

            // アプリケーション初期化ファイル（インストーラがデータフォルダに置く）
            AppIni.Read(Path.Combine(CGDefine.AppDataPath, CGDefine.APPLICATION_INI_FILE_NAME));
            // AppIni is filled before everything else because later steps, such as LcrTypeDefault,
            // take values from it.
            AppMessage = new CAppMessage();

            // ログ（DataCommon を作る前に登録する）
            LogManager = new CLogManager();
            // A logging setup failure is reported through the result and logErr but does not stop
            // startup; the loggers are registered either way, and the error then goes out through
            // the wrapper.
            bool isLogReady = LogManager.Initialize(CGDefine.AppBinDirectory, CGDefine.LOG_CONF_FILE, out string logErr);
            CLocalLogWrapper.RegistLogger(LogManager.App, LogManager.DataAcq, LogManager.Analysis);
            m_wlog = new CLocalLogWrapper(nameof(App), E_LOG_ID.APP);
            if (!isLogReady)
            {
                m_wlog.LogErr(logErr);
            }
            m_wlog.LogInf("Start application.");

            // 計測器の機種情報（LcrTypeDefault は AppIni の既定周波数を使う）
            LcrTypeDefault = new DataLcrType();
            // Only file names matching the pattern are read, so LCR and resistance meter files can
            // share one folder.
            LcrTypeInfos = ReadMeterTypes<DataLcrType>("LCR_*.xml");
            RmTypeDefault = new DataRmType();
            RmTypeInfos = ReadMeterTypes<DataRmType>("RM_*.xml");

            // 設定ファイル（ないものは既定値）
            ManagerData = ReadSetting<DataManager>(CGFunc.GetSettingXmlFilePath(CGDefine.SETTINGS_XML_MANAGER));
            // Each setting goes through ReadSetting, so a missing file leaves the default object
            // in place.
            MeasSetupData = ReadSetting<DataMeasSetup>(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.SETTING));
            // MeasRefSetupData is filled from MeasSetupData through Copy, so it must come after
            // the line that reads MeasSetupData.
            MeasRefSetupData = new DataMeasRefSetup();
            MeasRefSetupData.Copy(MeasSetupData);
            AppSettingsData = ReadSetting<DataAppSettings>(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.APP_SETTING));
            CommunicationSettingsData = ReadSetting<DataCommunicationSettings>(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.COMM_SETTING));
            CalibData = ReadSetting<DataCalib>(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.CALIB));
            PageMeasSetting = ReadSetting<DataPageMeas>(CGFunc.GetSettingXmlFilePath(CGDefine.SETTINGS_XML_SETUP));
            PageViewerSetting = ReadSetting<DataPageViewer>(CGFunc.GetSettingXmlFilePath(CGDefine.SETTINGS_XML_VIEWER));

            // Runs only after every setting object has been loaded.
            CDecimalSeparator.SetApp();
            CResourceDictionaryHelper.SetFontScale(CGDefine.APP_FONT_SCALE);

            // タスク
            m_taskSecurity = new CTaskSecurity(LogManager.App);
            // The tasks start in the order security, connection, measurement, each with
            // LogManager.App, and OnExit stops them in the opposite order.
            m_taskSecurity.TaskStart();
            DevConnManager = new CTaskConnect(LogManager.App);
            DevConnManager.TaskStart();
            DevMeasTask = new CTaskMeas(LogManager.App);
            DevMeasTask.TaskStart();

            // The window is created last, after all the static properties above are set.
            TopWindow = new MainWindow();
            TopWindow.Show();
        }

        /// <summary>
        /// 終了
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // The null-conditional calls skip anything startup never created, for example when it
            // stopped early with an exception.
            DevMeasTask?.TaskStop();
            DevConnManager?.TaskStop();
            m_taskSecurity?.TaskStop();
            m_wlog?.LogInf("Exit application.");
            // Logging shuts down after the exit message has been logged.
            LogManager?.Terminate();
            base.OnExit(e);
        }
        #endregion

        #region 設定ファイル
        /// <summary>
        /// 設定XMLファイルを読み込む（ファイルがない・読めない場合は既定値）
        /// </summary>
        private static T ReadSetting<T>(string path) where T : DataCommon<T>, new()
        {
            // The object starts default-constructed, and ReadXml runs only when the file exists;
            // its result is not checked here, so the object comes back in whatever state ReadXml
            // leaves it.
            T data = new T();
            if (File.Exists(path))
            {
                data.ReadXml(path);
            }
            return data;
        }

        /// <summary>
        /// 計測器の機種情報ファイル（実行フォルダの MeterTypes）を読み込む
        /// </summary>
        private static List<T> ReadMeterTypes<T>(string pattern) where T : DataCommon<T>, new()
        {
            string dir = Path.Combine(CGDefine.AppBinDirectory, CGDefine.METER_TYPE_FILE_DIR);
            // A missing MeterTypes folder gives an empty list, not an exception.
            if (!Directory.Exists(dir))
            {
                return new List<T>();
            }
            // Each matching file is read into a fresh object, and files whose ReadXml returns
            // false are dropped; the list follows Directory.GetFiles order, which is not
            // guaranteed to be sorted.
            return Directory.GetFiles(dir, pattern)
                .Select(path => { T data = new T(); return data.ReadXml(path) ? data : null; })
                .Where(data => data != null)
                .ToList();
        }
        #endregion
    }
}
