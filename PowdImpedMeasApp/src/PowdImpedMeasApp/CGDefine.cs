/*
 * Gathers application-wide constants, enum-to-text tables and the location of the running
 * executable, all as static members. Field initializers run first, in declaration order. They
 * build DevNoToNameTbl, the CSV and calc-type tables and the signal-level ranges. The static
 * constructor then fills the display-string and font tables and reads the entry assembly to set
 * AppBinDirectory, AppBinName and DesktopDirectory. Other classes read these members directly;
 * CCommLog, for example, uses AppBinDirectory for its fallback log folder. The first access to any
 * member triggers this setup.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using DS.Helper;
using DS.Tools;

namespace PowdImpedMeasApp
{
    public static class CGDefine
    {
        #region ファイル名

        /// <summary>アプリケーション初期化ファイル名</summary>
        public const string APPLICATION_INI_FILE_NAME = "PowdImpedMeasApp.ini";
        /// <summary>ｼｽﾃﾑ設定初期化ファイル名</summary>
        public const string SYSTEM_SETTING_DEFAULT_FILE_NAME = "SystemSetting.ini";

        /// <summary>測定条件設定ファイル名</summary>
        public const string SETTINGS_XML_MEAS = "MeasSettings.xml";

        /// <summary>表示設定ファイル名</summary>
        public const string SETTINGS_XML_VIEWER = "ViewerSettings.xml";

        /// <summary>試料・治具設定ファイル名</summary>
        public const string SETTINGS_XML_SETUP = "SetupSettings.xml";

        /// <summary>BIAS値設定ファイル名</summary>
        public const string SETTINGS_XML_CALIBRATION = "CalibSettings.xml";

        /// <summary>アプリ設定ファイル名</summary>
        public const string SETTINGS_XML_APP_SETUP = "AppSetupSettings.xml";

        /// <summary>計測器設定ファイル名</summary>
        public const string SETTINGS_XML_COMM_SETUP = "CommSetupSettings.xml";

        /// <summary>管理者設定ファイル名</summary>
        public const string SETTINGS_XML_MANAGER = "ManagerSettings.xml";

        /// <summary>インストールサーバー選択設定ファイル名</summary>
        public const string SETTINGS_XML_SELECT_INSTALLER_SERVER = "SelectInstallerServerSettings.xml";

        #endregion ファイル名

        #region ディレクトリ名

        /// <summary>PowdImpedMeasApp.exe/...</summary>
        public const string SPEC_DIRECTORY_NAME = "Spec";

        #endregion ディレクトリ名

        #region ログ仕様

        /// <summary>
        /// Const values are embedded in each referencing assembly at its compile time, so a change
        /// reaches other assemblies only when they are rebuilt.
        /// </summary>
        public const string LOG_FILE_TYPE_APP = "APP";
        public const string LOG_FILE_TYPE_OPERATION = "OPERATION";
        /// <summary>
        /// A fixed absolute path, exposed unchanged through AppDataPath, independent of
        /// AppBinDirectory.
        /// </summary>
        private const string APP_DATA_DIR_PATH = @"C:\PowdImpedMeas\Data";

        public const string METER_TYPE_FILE_DIR = "MeterTypes";

        /// <summary>ログ設定用iniファイル名</summary>
        public const string LOG_CONF_FILE = "Log.ini";

        /// <summary>ログ設定iniファイル-セクション名</summary>
        public const string LOG_SECT_APP = "APP";

        /// <summary>ログ設定iniファイル-セクション名</summary>
        public const string LOG_SECT_ERROR = "ERROR";

        /// <summary>ログ設定iniファイル-セクション名</summary>
        public const string LOG_SECT_DATA_ACQ = "DATA_ACQ";

        /// <summary>ログ設定iniファイル-セクション名</summary>
        public const string LOG_SECT_ANALYSIS = "ANALYSIS";
        #endregion ログ仕様

        #region 単位記号文字列

        public const string UNIT_DISPLACER = "mm";
        public const string UNIT_PRESSURE_N = "kN";
        public const string UNIT_PRESSURE_PA = "MPa";

        #endregion 単位記号文字列

        public const double APP_FONT_SCALE = 1.2;

        public const int DEAFAULT_SERIAL_COMM_TIMEOUT = 5000;
        /// <summary>
        /// Relative, so it resolves against the process's current directory when used, which need
        /// not be AppBinDirectory.
        /// </summary>
        public const string DEFAULT_SETTINGS_FOLDER = @".\Settings";
        public const int DEFAULT_DISALBE_USB_SECURITY = 0;
        public const bool DEFAULT_ENABLE_COMM_LOG = false;
        public const WindowState DEFAULT_WINDOW_STATE = WindowState.Normal;
        public const double DEFAULT_WINDOW_WIDTH = 1332;
        public const double DEFAULT_WINDOW_HEIGHT = 750;
        public const double DEFAULT_WINDOW_LEFT = 0;
        public const double DEFAULT_WINDOW_TOP = 0;
        public const string DEFAULT_VERSION = "1.00.0.0";

        /// <summary>オン・オフ</summary>
        public static Dictionary<E_ON_OFF, string> OnOffEnum;
        /// <summary>LCRメータ励起モード列挙定義 文字列</summary>
        public static Dictionary<E_LCR_SIGNAL_MODE, string> LcrSignalModeEnum;
        /// <summary>LCRメータ測定速度列挙定義 文字列</summary>
        public static Dictionary<E_LCR_SPEED, string> LcrSpeedEnum;
        /// <summary>RSメータ測定速度列挙定義 文字列</summary>
        public static Dictionary<E_RM_SPEED, string> RmSpeedEnum;
        /// <summary>シナリオ編集ウィンドウ列挙定義 文字列</summary>
        public static Dictionary<E_FONT_WEIGHT, string> FontWeightEnum;
        /// <summary>シナリオ編集ウィンドウ列挙定義 フォントの太さ</summary>
        public static Dictionary<E_FONT_WEIGHT, FontWeight> FontWeightTable;

        public const string DEV_NAME_DISP_MET = "Displacement Meter";
        public const string DEV_NAME_PRESS_MET = "Pressure Meter";
        public const string DEV_NAME_LCR_MET = "LCR Meter";
        public const string DEV_NAME_RES_MET = "Resist Meter";
        /// <summary>
        /// Readonly only blocks reassigning the field. The dictionary stays mutable and shared.
        /// Looking up a key not listed here makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<E_DEVTYP_NO, string> DevNoToNameTbl = new Dictionary<E_DEVTYP_NO, string>
        {
            {E_DEVTYP_NO.DNO_DISP_MET , DEV_NAME_DISP_MET},
            {E_DEVTYP_NO.DNO_PRESS_MET, DEV_NAME_PRESS_MET},
            {E_DEVTYP_NO.DNO_LCR_MET  , DEV_NAME_LCR_MET},
            {E_DEVTYP_NO.DNO_RES_MET  , DEV_NAME_RES_MET}
        };

        /// <summary>
        /// This field is not readonly, so any code can replace the table. Its strings drop
        /// prefixes; for example, AC_SWEEP maps to "SWEEP".
        /// </summary>
        public static Dictionary<E_MEAS_MODE, string> MeasModeToCsvStrTbl = new Dictionary<E_MEAS_MODE, string>()
        {
            {E_MEAS_MODE.AC_SWEEP, "SWEEP"},
            {E_MEAS_MODE.AC_CONT,  "CONT"},
            {E_MEAS_MODE.DC,       "DC"}
        };

        /// <summary>
        /// The texts are not the enum names (ONE_POINT becomes "1point"), so text lookups must
        /// match these lower-case values.
        /// </summary>
        public static Dictionary<E_REDIT_COMMON_CALC_TYPE, string> CalcTypeToStrTbl = new Dictionary
            <E_REDIT_COMMON_CALC_TYPE, string>
        {
            { E_REDIT_COMMON_CALC_TYPE.FITTING, "fitting" },
            { E_REDIT_COMMON_CALC_TYPE.AVERAGE, "average" },
            { E_REDIT_COMMON_CALC_TYPE.ONE_POINT, "1point" }
        };

        /// <summary>
        /// Static initializers run top to bottom, so these must stay above RangeLevelSignalTbl;
        /// placed below it, the table would capture null. V and CV are separate instances built
        /// from 10.0E-3 and 1; CC is built from 10.0E-6 and 10.0E-3.
        /// </summary>
        public static readonly CRangeValue<double> RANGE_LEVEL_V  = new CRangeValue<double>(10.0E-3, 1);
        public static readonly CRangeValue<double> RANGE_LEVEL_CV = new CRangeValue<double>(10.0E-3, 1);
        public static readonly CRangeValue<double> RANGE_LEVEL_CC = new CRangeValue<double>(10.0E-6, 10.0E-3);

        public static readonly Dictionary<E_LCR_SIGNAL_MODE, CRangeValue<double>> RangeLevelSignalTbl =
            new Dictionary<E_LCR_SIGNAL_MODE, CRangeValue<double>>()
        {
            {E_LCR_SIGNAL_MODE.V , RANGE_LEVEL_V},
            {E_LCR_SIGNAL_MODE.CV, RANGE_LEVEL_CV},
            {E_LCR_SIGNAL_MODE.CC, RANGE_LEVEL_CC}
        };

        /// <summary>
        /// Starts as "" and changes only through SetAssemblyName, since the setter is private.
        /// </summary>
        public static string AppAssemblyName { get; private set; } = "";
        /// <summary>
        /// These three stay "" when Assembly.GetEntryAssembly returns null, as it does when the
        /// process was not started from a managed executable; paths built from them then become
        /// relative.
        /// </summary>
        public static readonly string AppBinDirectory = "";
        public static readonly string AppBinName = "";
        public static readonly string DesktopDirectory = "";
        public static void SetAssemblyName(string strAssemblyName)
        {
            AppAssemblyName = strAssemblyName;
        }

        /// <summary>
        /// Runs once, after all field initializers above and before first use of any static member;
        /// only here can the readonly path fields be assigned.
        /// </summary>
        static CGDefine()
        {
            OnOffEnum = new Dictionary<E_ON_OFF, string>
            {
                { E_ON_OFF.ON , "ON" },
                { E_ON_OFF.OFF, "OFF" }
            };
            
            LcrSignalModeEnum = new Dictionary<E_LCR_SIGNAL_MODE, string>
            {
                { E_LCR_SIGNAL_MODE.V , "V" },
                { E_LCR_SIGNAL_MODE.CV, "CV" },
                { E_LCR_SIGNAL_MODE.CC, "CC" }
            };
            
            // MEDIUM maps to "MED", so these texts are not always the enum names. RmSpeedEnum does
            // the same, while keeping SLOW1 and SLOW2 as written.
            LcrSpeedEnum = new Dictionary<E_LCR_SPEED, string>
            {
                { E_LCR_SPEED.FAST  , "FAST" },
                { E_LCR_SPEED.MEDIUM, "MED" },
                { E_LCR_SPEED.SLOW  , "SLOW" },
                { E_LCR_SPEED.SLOW2 , "SLOW2" }
            };
            
            RmSpeedEnum = new Dictionary<E_RM_SPEED, string>
            {
                { E_RM_SPEED.FAST , "FAST" },
                { E_RM_SPEED.MEDIUM, "MED" },
                { E_RM_SPEED.SLOW1, "SLOW1" },
                { E_RM_SPEED.SLOW2, "SLOW2" }
            };
           
            // Here each string equals its member name, unlike the speed tables.
            FontWeightEnum = new Dictionary<E_FONT_WEIGHT, string>
            {
                { E_FONT_WEIGHT.Thin       , "Thin" },
                { E_FONT_WEIGHT.ExtraLight , "ExtraLight" },
                { E_FONT_WEIGHT.UltraLight , "UltraLight" },
                { E_FONT_WEIGHT.Light      , "Light" },
                { E_FONT_WEIGHT.Normal     , "Normal" },
                { E_FONT_WEIGHT.Regular    , "Regular" },
                { E_FONT_WEIGHT.Medium     , "Medium" },
                { E_FONT_WEIGHT.DemiBold   , "DemiBold" },
                { E_FONT_WEIGHT.SemiBold   , "SemiBold" },
                { E_FONT_WEIGHT.Bold       , "Bold" },
                { E_FONT_WEIGHT.ExtraBold  , "ExtraBold" },
                { E_FONT_WEIGHT.UltraBold  , "UltraBold" },
                { E_FONT_WEIGHT.Black      , "Black" },
                { E_FONT_WEIGHT.Heavy      , "Heavy" },
                { E_FONT_WEIGHT.ExtraBlack , "ExtraBlack" },
                { E_FONT_WEIGHT.UltraBlack , "UltraBlack" }
            };

            // In WPF several of these are aliases of one weight, such as ExtraLight and
            // UltraLight, Normal and Regular, or Black and Heavy, so mapping a FontWeight back to
            // a key is not unique.
            FontWeightTable = new Dictionary<E_FONT_WEIGHT, FontWeight>
            {
                { E_FONT_WEIGHT.Thin       , FontWeights.Thin },
                { E_FONT_WEIGHT.ExtraLight , FontWeights.ExtraLight },
                { E_FONT_WEIGHT.UltraLight , FontWeights.UltraLight },
                { E_FONT_WEIGHT.Light      , FontWeights.Light },
                { E_FONT_WEIGHT.Normal     , FontWeights.Normal },
                { E_FONT_WEIGHT.Regular    , FontWeights.Regular },
                { E_FONT_WEIGHT.Medium     , FontWeights.Medium },
                { E_FONT_WEIGHT.DemiBold   , FontWeights.DemiBold },
                { E_FONT_WEIGHT.SemiBold   , FontWeights.SemiBold },
                { E_FONT_WEIGHT.Bold       , FontWeights.Bold },
                { E_FONT_WEIGHT.ExtraBold  , FontWeights.ExtraBold },
                { E_FONT_WEIGHT.UltraBold  , FontWeights.UltraBold },
                { E_FONT_WEIGHT.Black      , FontWeights.Black },
                { E_FONT_WEIGHT.Heavy      , FontWeights.Heavy },
                { E_FONT_WEIGHT.ExtraBlack , FontWeights.ExtraBlack },
                { E_FONT_WEIGHT.UltraBlack , FontWeights.UltraBlack }
           };

            Assembly app = Assembly.GetEntryAssembly();
            if (app != null)
            {
                // Location is the full file path of the entry executable, so this is its folder,
                // and AppBinName is its file name without the extension.
                AppBinDirectory = Path.GetDirectoryName(app.Location);
                AppBinName = Path.GetFileNameWithoutExtension(app.Location);
                // Set only inside this block, so it also stays "" without an entry assembly, even
                // though it does not depend on one.
                DesktopDirectory =
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
        }

        /// <summary>保存場所情報</summary>
        public static string AppDataPath
        {
            // Returns the fixed constant whatever folder the application runs from.
            get { return APP_DATA_DIR_PATH; }
        }

        /// <summary>アプリケーションタイトル</summary>
        public static string AppTitle
        {
            get
            {
                // Dereferences Application.Current, so this needs a running WPF Application. A
                // resource keyed "Application.Title" takes priority, and ToString is applied
                // whatever the resource's type.
                if (Application.Current.Resources.Contains("Application.Title"))
                {
                    return Application.Current.Resources["Application.Title"].ToString();
                }
                // Fallback when the application resources have no such key.
                return CAssemblyPropertyInfo.AssemblyProduct;
            }
        }
    }
}
