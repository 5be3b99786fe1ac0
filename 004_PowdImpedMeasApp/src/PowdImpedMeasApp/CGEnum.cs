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
        Thin, ExtraLight, UltraLight, Light, Normal, Regular, Medium, DemiBold,
        SemiBold, Bold, ExtraBold, UltraBold, Black, Heavy, ExtraBlack, UltraBlack,
    }

    /// <summary>CSV区切り文字</summary>
    public enum E_CSV_DELIMITERS
    {
        COMMA,
        SEMICOLON,
        PERIOD,
    }

    /// <summary>CSV小数点区切り文字</summary>
    public enum E_CSV_DECIMAL_SEPARATOR
    {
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
        SUCCESS,
        WARNING,
        ERROR,
    }
    #endregion

    #region 測定条件

    /// <summary>オン・オフ</summary>
    public enum E_ON_OFF
    {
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
    #endregion
}
