/*
 * Declares the app's shared enumerations: logging targets, settings screens, CSV format choices,
 * measurement conditions, device identity, connection and command errors, and the status codes
 * each instrument reports. Most members take implicit values from 0 in declaration order, so the
 * first member is each type's default, and inserting or reordering members shifts every later
 * value. The instrument-status enums instead pin explicit numbers, and each gives NORMAL a second
 * name, STAT_VALID, with the same value 0.
 */
using System;

namespace PowdImpedMeasApp
{
    #region ログ・画面

    /// <summary>ログ種別（複数指定可）</summary>
    [Flags]
    public enum E_LOG_ID
    {
        /// <summary>アプリケーションログ</summary>
        APP = 0x1,
        /// <summary>データ収録ログ</summary>
        DATA_ACQ = 0x2,
        /// <summary>解析ログ</summary>
        ANALYSIS = 0x4,
        /// <summary>インスタンスの既定のログ</summary>
        DEFAULT = 0x8,
    }

    /// <summary>設定画面（設定XMLファイルの種別）</summary>
    public enum E_SCREEN_TYPE
    {
        /// <summary>測定条件設定</summary>
        SETTING,
        /// <summary>校正</summary>
        CALIB,
        /// <summary>アプリ設定</summary>
        APP_SETTING,
        /// <summary>計測器通信設定</summary>
        COMM_SETTING,
    }

    /// <summary>フォントの太さ</summary>
    public enum E_FONT_WEIGHT
    {
        /// <summary>
        /// Each name matches a WPF FontWeights property. In WPF several pairs are the same weight,
        /// such as Normal and Regular or Black and Heavy, yet here they are distinct values: 4 and
        /// 5, and 12 and 13.
        /// </summary>
        Thin, ExtraLight, UltraLight, Light, Normal, Regular, Medium, DemiBold,
        SemiBold, Bold, ExtraBold, UltraBold, Black, Heavy, ExtraBlack, UltraBlack,
    }

    /// <summary>CSV区切り文字</summary>
    public enum E_CSV_DELIMITERS
    {
        /// <summary>
        /// COMMA is 0 and therefore the default delimiter; PERIOD is 2.
        /// </summary>
        COMMA,
        SEMICOLON,
        PERIOD,
    }

    /// <summary>CSV小数点区切り文字</summary>
    public enum E_CSV_DECIMAL_SEPARATOR
    {
        /// <summary>
        /// Here PERIOD is 0 and COMMA is 1, so the same names carry different numbers than in the
        /// delimiter enum, and the two types cannot be converted into each other by number.
        /// </summary>
        PERIOD,
        COMMA,
    }

    /// <summary>デバッグ機能</summary>
    public enum E_DEBUG_FUNCTION
    {
        /// <summary>なし</summary>
        NONE,
        /// <summary>計算結果のCSVダンプ</summary>
        FUNC_CSVDUMP,
        /// <summary>厚さ補正時のデータダンプ</summary>
        DUMP_CORRECT_THICKNESS,
    }

    /// <summary>処理結果ステータス</summary>
    public enum E_STATUS
    {
        /// <summary>
        /// SUCCESS is 0, so an unset E_STATUS reads as success.
        /// </summary>
        SUCCESS,
        WARNING,
        ERROR,
    }
    #endregion

    #region 測定条件

    /// <summary>オン・オフ</summary>
    public enum E_ON_OFF
    {
        /// <summary>
        /// OFF is 0 and ON is 1, so casting the integers 0 and 1 gives OFF and ON.
        /// </summary>
        OFF,
        ON,
    }

    /// <summary>測定モード</summary>
    public enum E_MEAS_MODE
    {
        /// <summary>AC周波数スイープ</summary>
        AC_SWEEP,
        /// <summary>AC周波数連続</summary>
        AC_CONT,
        /// <summary>DC</summary>
        DC,
    }

    /// <summary>測定レベル</summary>
    public enum E_MEAS_LEVEL
    {
        /// <summary>自動（AutoCV）</summary>
        AUTO,
        /// <summary>手動（固定レベル）</summary>
        MANUAL,
    }

    /// <summary>LCRメータ励起モード</summary>
    public enum E_LCR_SIGNAL_MODE
    {
        V,
        CV,
        CC,
    }

    /// <summary>LCRメータ測定速度</summary>
    public enum E_LCR_SPEED
    {
        /// <summary>
        /// The LCR and resistance-meter speed enums differ in their third name, SLOW versus SLOW1,
        /// though both run from 0 to 3.
        /// </summary>
        FAST,
        MEDIUM,
        SLOW,
        SLOW2,
    }

    /// <summary>抵抗計測定速度</summary>
    public enum E_RM_SPEED
    {
        FAST,
        MEDIUM,
        SLOW1,
        SLOW2,
    }

    /// <summary>測定トリガ</summary>
    public enum E_MEAS_TRIGGER
    {
        /// <summary>即時開始</summary>
        START_IMMEDIATELY,
        /// <summary>変位の変動量</summary>
        FLUCTUATION_AMOUNT,
        /// <summary>一定間隔</summary>
        FIXED_INTERVAL,
    }

    /// <summary>R再編集の計算方法</summary>
    public enum E_REDIT_COMMON_CALC_TYPE
    {
        FITTING,
        AVERAGE,
        ONE_POINT,
    }
    #endregion

    #region デバイス

    /// <summary>デバイス種別</summary>
    public enum E_DEVTYP_NO
    {
        /// <summary>
        /// DNO_NON is 0, the default for an unset device type, and the four instruments follow as 1
        /// to 4.
        /// </summary>
        DNO_NON,
        /// <summary>変位計</summary>
        DNO_DISP_MET,
        /// <summary>圧力計</summary>
        DNO_PRESS_MET,
        /// <summary>LCRメータ</summary>
        DNO_LCR_MET,
        /// <summary>抵抗計</summary>
        DNO_RES_MET,
    }
    /// <summary>デバイスの接続方式</summary>
    public enum E_CONNECT_TYPE
    {
        /// <summary>USB(シリアル)</summary>
        SERIAL_USB,
    }

    /// <summary>COMポートの状態</summary>
    public enum E_COM_STATUS
    {
        /// <summary>不明</summary>
        UNKNOWN,
        /// <summary>接続中</summary>
        CONNECT,
        /// <summary>切断を検知</summary>
        KNOW_DISCONNECT,
    }

    /// <summary>通信エラー</summary>
    public enum E_ERR_COMM
    {
        /// <summary>
        /// NONE is 0, so a default E_ERR_COMM means no error.
        /// </summary>
        NONE,
        CONNECT_FAILED,
        NOT_FOUND_PORT,
        NOT_OPEN_PORT,
        SEND_FAILED,
        SEND_TIMEOUT,
        RECV_FAILED,
        RECV_TIMEOUT,
        RECV_STOP,
        CHKEC_DEVICE_FAILED,
        PROG_ERR,
    }

    /// <summary>デバイスコマンドのエラー</summary>
    public enum E_DEV_CMD_ERR
    {
        /// <summary>
        /// ERR_INTERNAL is 0 here, unlike E_ERR_COMM and E_MEAS_ERR, so a default E_DEV_CMD_ERR
        /// reads as an internal error rather than success.
        /// </summary>
        ERR_INTERNAL,
        ERR_NOT_CONN,
        ERR_DEVICE_SET,
        ERR_DEVICE_PREMEAS,
        ERR_DEVICE_MEAS,
        ERR_DEVICE_CHECK_CALIB,
        ERR_DEVICE_CALIB,
        ERR_DEVICE_CALIB_RESULT,
        ERR_DEVICE_CANCEL_CALIB,
    }

    /// <summary>校正の種類</summary>
    public enum E_CALIB_TYPE
    {
        /// <summary>ロードセル</summary>
        LOAD_CELL,
        /// <summary>厚み（軽荷重）</summary>
        THICKNESS_LIGHT,
        /// <summary>厚み（重荷重）</summary>
        THICKNESS_HEAVY,
        /// <summary>LCR開放補正</summary>
        LCR_OPEN,
        /// <summary>LCR短絡補正</summary>
        LCR_SHORT,
        /// <summary>抵抗計ゼロアジャスト</summary>
        RM,
    }
    #endregion

    #region 測定値のステータス（計測器の生のステータス値と一致させる。STAT_VALID は有効値＝NORMAL）

    /// <summary>LCRメータの測定ステータス（計測器の応答の先頭の値）</summary>
    public enum E_MEAS_VAL_ERR_LCR
    {
        /// <summary>
        /// The values leave gaps (6, 8, 10, 11). Casting an unlisted raw code still yields a value,
        /// just one with no name, because C# enum casts do not validate.
        /// </summary>
        NORMAL = 0,
        /// <summary>
        /// With two names on 0, Enum.ToString for 0 may return either one, so compare values rather
        /// than strings.
        /// </summary>
        STAT_VALID = NORMAL,
        NO_MEAS = 1,
        REF_VAL_OUT = 2,
        DISP_OUT = 3,
        LEVEL_ERR = 4,
        HI_Z_OUT = 5,
        PLUS_OVER = 7,
        MINUS_OVER = -7,
        SAMPLE_ERR = 9,
        NC_B_H = 12,
        NC_B_L = 13,
        NC_B_HL = 14,
        NC_A_H = 15,
        NC_A_L = 16,
        NC_A_HL = 17,
        TC_ERR = 18,
        OVER_CURR = 19,
        /// <summary>その他（計測器が返さない値）</summary>
        OTHER_ERR = -1,
    }

    /// <summary>抵抗計の測定ステータス</summary>
    public enum E_MEAS_VAL_ERR_RM
    {
        NORMAL = 0,
        STAT_VALID = NORMAL,
        OVER_RANGE = 1,
        MEAS_ERR = 2,
        /// <summary>
        /// OTHER_ERR is 3 here, not -1 as for the LCR meter; each status enum numbers its catch-all
        /// differently, with 3 for the pressure meter and 5 for the displacement meter.
        /// </summary>
        OTHER_ERR = 3,
    }

    /// <summary>圧力計の測定ステータス</summary>
    public enum E_MEAS_VAL_ERR_PM
    {
        NORMAL = 0,
        STAT_VALID = NORMAL,
        PLUS_OVER = 1,
        MINUS_OVER = 2,
        OTHER_ERR = 3,
    }

    /// <summary>変位計の測定ステータス</summary>
    public enum E_MEAS_VAL_ERR_DM
    {
        NORMAL = 0,
        STAT_VALID = NORMAL,
        AMP_ERR = 1,
        PLUS_OVER = 2,
        MINUS_OVER = 3,
        DISP_ERR = 4,
        OTHER_ERR = 5,
    }
    #endregion

    #region 測定

    /// <summary>測定エラー</summary>
    public enum E_MEAS_ERR
    {
        /// <summary>
        /// SUCCESS is 0, so a default E_MEAS_ERR means success.
        /// </summary>
        SUCCESS,
        UNKNOWN,
        NOT_CONNECT,
        FAILED_COMMUNICATION,
        FAILED_MEASURE,
        AUTO_CV_RETRY_MAX,
        AUTO_CV_MIN_REACHED,
        AUTO_CV_MONI_VOLT_ERR,
        PRESSURE_OVER,
        FAILED_GET_SETTINGS,
        FAILED_SAVE_CSV,
        INTERNAL,
    }

    /// <summary>AutoCVのエラー</summary>
    public enum E_AUTO_CV_ERR
    {
        /// <summary>
        /// As in E_MEAS_ERR, SUCCESS is 0.
        /// </summary>
        SUCCESS,
        NOT_CONNECT,
        FAILED_SET_VOLT,
        FAILED_MEAS,
        FAILED_GET_MEAS,
        FAILED_ERR_MONCV,
        REACH_MIN,
        REACH_UPPER_LIMIT,
        INTERNAL,
    }

    /// <summary>Rの再編集状態（測定CSVのフッター）</summary>
    public enum E_REDIT_MODE
    {
        /// <summary>未編集</summary>
        NON_EDIT = 0,
        /// <summary>再編集済み</summary>
        EDIT = 1,
    }

    /// <summary>DCRのデータ抽出方法</summary>
    public enum E_DCR_EXTRA_METHOD
    {
        /// <summary>自動抽出</summary>
        AUTO,
        /// <summary>再編集（F1/F2指定）</summary>
        REDIT,
    }

    /// <summary>DCRの円の適合方法</summary>
    public enum E_DCR_FITTING_METHOD
    {
        /// <summary>最小二乗法</summary>
        NORMAL,
    }
    #endregion
}
