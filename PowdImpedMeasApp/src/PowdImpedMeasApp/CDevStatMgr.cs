/*
 * Translates device measurement-value error codes into fixed display messages, overall statuses
 * and display priorities, and translates measurement error codes into dialog messages. Each device
 * family (displacement meter, pressure, LCR, resistance meter) has one message table and one
 * status table keyed by its own enum. The position of a key in the message table doubles as its
 * display priority, which the comparison methods use. For an unlisted value, messages fall back to
 * string.Empty, statuses to ERROR, priorities to -1, and reverse message lookups to NORMAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイスエラー参照管理クラスです。
    /// </summary>
    internal class CDevStatMgr
    {
        // 各エラー値に対する標準メッセージを決定する。
        // （設定において、変更不可とする。切換可能とする場合は、ユーザーリソースを追加して別方式とする。）
        /// <summary>変位計：増幅器エラーを示す標準メッセージ</summary>
        private const string ERR_MSG_DM_AMP = "Displacer Amp Error";
        /// <summary>変位計：+に超過を示す標準メッセージ</summary>
        private const string ERR_MSG_DM_P_OVER = "+OVER";
        /// <summary>変位計：-に超過を示す標準メッセージ</summary>
        private const string ERR_MSG_DM_M_OVER = "-OVER";
        /// <summary>変位計：その他エラーを示す標準メッセージ</summary>
        private const string ERR_MSG_DM_DISP = "Displacer Error";

        /// <summary>圧力：+に超過を示す標準メッセージ</summary>
        private const string ERR_MSG_PM_P_OVER = "+OVER";
        /// <summary>圧力：-に超過を示す標準メッセージ</summary>
        private const string ERR_MSG_PM_M_OVER = "-OVER";
        /// <summary>圧力：その他エラーを示す標準メッセージ</summary>
        private const string ERR_MSG_PM_PRESS = "Pressure Error";

        /// <summary>LCR：サンプリングに命令を受け取れなかったことを示す標準メッセージ</summary>
        private const string ERR_MSG_LCR_SAMPLING = "Err001: Sampling Error";
        /// <summary>LCR：測定端子に大きな電流を検出したことを示す標準メッセージ</summary>
        private const string ERR_MSG_LCR_OVER_CUR = "Err002: Over Current Error";
        /// <summary>LCR：測定端子の接触不良を検出したことを示す標準メッセージ</summary>
        private const string ERR_MSG_LCR_CONTACT = "Err003: Contact Error";
        /// <summary>LCR：負の方向に超過したことを示す標準メッセージ</summary>
        private const string ERR_MSG_LCR_UNDER_FLOW = "Err004: Under Flow";
        /// <summary>LCR：正の方向に超過したことを示す標準メッセージ</summary>
        private const string ERR_MSG_LCR_OVER_FLOW = "Err005: Over Flow";

        /// <summary>抵抗測定器：正負の方向に超過したことを示す標準メッセージ</summary>
        private const string ERR_MSG_RM_OVER = "Err015: ±OverRange";
        /// <summary>抵抗測定器：抵抗測定エラーを示す標準メッセージ</summary>
        private const string ERR_MSG_RM_MEAS = "Err011: RM Meas Error";

        /// <summary>
        /// 特定のエラー値（変位計）に対する標準メッセージを取得する。
        /// </summary>
        /// <param name="status">エラー値</param>
        /// <returns>標準メッセージ</returns>
        public static string GetMeasStatMsg(E_MEAS_VAL_ERR_DM status)
        {
            // Only values listed in the displacement meter message table have a message. Any other
            // value, such as an integer cast to the enum with no member, gives string.Empty, the
            // same text NORMAL maps to. DISP_ERR and OTHER_ERR share the "Displacer Error" text.
            if (m_measErrToStrDmTbl.TryGetValue(status, out var ret) == false)
            {
                ret = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（圧力）に対する標準メッセージを取得する。
        /// </summary>
        /// <param name="status">エラー値</param>
        /// <returns>標準メッセージ</returns>
        public static string GetMeasStatMsg(E_MEAS_VAL_ERR_PM status)
        {
            // The pressure table uses the same "+OVER" and "-OVER" strings as the displacement
            // meter table, so the text alone does not show which family it came from.
            if (m_measErrToStrPmTbl.TryGetValue(status, out var ret) == false)
            {
                ret = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（LCR）に対する標準メッセージを取得する。
        /// </summary>
        /// <param name="status">エラー値</param>
        /// <returns>標準メッセージ</returns>
        public static string GetMeasStatMsg(E_MEAS_VAL_ERR_LCR status)
        {
            // All six NC_A_* and NC_B_* contact codes share one contact error message. The codes
            // listed after PLUS_OVER, from HI_Z_OUT to OTHER_ERR, map to empty text like NORMAL.
            if (m_measErrToStrLcrTbl.TryGetValue(status, out var ret) == false)
            {
                ret = string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（抵抗測定器）に対する標準メッセージを取得する。
        /// </summary>
        /// <param name="status">エラー値</param>
        /// <returns>標準メッセージ</returns>
        public static string GetMeasStatMsg(E_MEAS_VAL_ERR_RM status)
        {
            // MEAS_ERR and OTHER_ERR share the resistance measurement error message, and
            // OVER_RANGE stands for both directions.
            if (m_measErrToStrRmTbl.TryGetValue(status, out var ret) == false)
            {
                ret = string.Empty;
            }
            return ret;
        }


        /// <summary>
        /// 標準メッセージ（変位計）に紐づくエラー値を取得する。
        /// </summary>
        /// <param name="msg">標準メッセージ</param>
        /// <returns>エラー値</returns>
        public static E_MEAS_VAL_ERR_DM GetStatMsgToMeasCodeDm(string msg)
        {
            // Scans the displacement meter message table for an exact, case-sensitive match.
            // Because DISP_ERR and OTHER_ERR share "Displacer Error", that text maps back to only
            // one of them: the first the table enumerates.
            var ret = m_measErrToStrDmTbl.Where(item => item.Value == msg);
            if (ret.Any() == false)
            {
                // Text that matches no entry is treated as a normal value, not as an error.
                return E_MEAS_VAL_ERR_DM.NORMAL;
            }
            // When several keys match, only the first in enumeration order is returned.
            return ret.First().Key;
        }

        /// <summary>
        /// 標準メッセージ（圧力）に紐づくエラー値を取得する。
        /// </summary>
        /// <param name="msg">標準メッセージ</param>
        /// <returns>エラー値</returns>
        public static E_MEAS_VAL_ERR_PM GetStatMsgToMeasCodePm(string msg)
        {
            // In the pressure table, "+OVER" and "-OVER" each appear once, so they map back to
            // PLUS_OVER and MINUS_OVER without ambiguity. Any unmatched text gives NORMAL.
            var ret = m_measErrToStrPmTbl.Where(item => item.Value == msg);
            if (ret.Any() == false)
            {
                return E_MEAS_VAL_ERR_PM.NORMAL;
            }
            return ret.First().Key;
        }
        /// <summary>
        /// 特定のエラー値（変位計）に紐づくステータスを取得する。
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（変位計）</param>
        /// <returns>ステータス</returns>
        public static E_STATUS GetStatus(E_MEAS_VAL_ERR_DM valueStatus)
        {
            // Every displacement meter error maps to WARNING and NORMAL maps to SUCCESS. A value
            // missing from the status table is reported as ERROR.
            if (m_measErrToStatDmTbl.TryGetValue(valueStatus, out var ret) == false)
            {
                ret = E_STATUS.ERROR;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（圧力計）に紐づくステータスを取得する。
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（圧力）</param>
        /// <returns>ステータス</returns>
        public static E_STATUS GetStatus(E_MEAS_VAL_ERR_PM valueStatus)
        {
            // Pressure follows the same rule: every listed error is WARNING, NORMAL is SUCCESS,
            // and an unlisted value gives ERROR.
            if (m_measErrToStatPmTbl.TryGetValue(valueStatus, out var ret) == false)
            {
                ret = E_STATUS.ERROR;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（LCR）に紐づくステータスを取得する。
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（LCR）</param>
        /// <returns>ステータス</returns>
        public static E_STATUS GetStatus(E_MEAS_VAL_ERR_LCR valueStatus)
        {
            // LCR statuses are mixed. Sampling, over-current, the six contact codes, NO_MEAS and
            // OTHER_ERR give ERROR. MINUS_OVER and PLUS_OVER give WARNING. HI_Z_OUT, LEVEL_ERR,
            // DISP_OUT, TC_ERR and REF_VAL_OUT count as SUCCESS.
            if (m_measErrToStatLcrTbl.TryGetValue(valueStatus, out var ret) == false)
            {
                ret = E_STATUS.ERROR;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（LCR）に紐づくステータスを取得する。
        /// </summary>
        /// <param name="valueStatusLcr">特定のエラー値（LCR）</param>
        /// <returns>ステータス</returns>
        public static E_STATUS GetStatusLcr(int valueStatusLcr)
        {
            try
            {
                // Casting an int to the enum does not check the value. An integer with no enum
                // member therefore misses the status table and gets ERROR from GetStatus; it does
                // not go through the catch.
                return GetStatus((E_MEAS_VAL_ERR_LCR)valueStatusLcr);
            }
            catch (Exception)
            {
                return E_STATUS.ERROR;
            }
        }

        /// <summary>
        /// 特定のエラー値（抵抗測定器）に紐づくステータスを取得する。
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（抵抗測定器）</param>
        /// <returns>ステータス</returns>
        public static E_STATUS GetStatus(E_MEAS_VAL_ERR_RM valueStatus)
        {
            // For the resistance meter, OVER_RANGE is WARNING, while MEAS_ERR and OTHER_ERR are
            // ERROR.
            if (m_measErrToStatRmTbl.TryGetValue(valueStatus, out var ret) == false)
            {
                ret = E_STATUS.ERROR;
            }
            return ret;
        }

        /// <summary>
        /// 特定のエラー値（変位計）に紐づく表示優先度を取得する
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（変位計）</param>
        /// <returns>順序値（リストにない値は-1）</returns>
        public static int GetMeasValOrder(E_MEAS_VAL_ERR_DM valueStatus)
        {
            // Priority is the key's index in the message table's keys, which are copied to a new
            // list on each call; the table's own note ties display order to its listing. In the
            // listing, AMP_ERR is entry 0 and NORMAL entry 5, and a value not in the table gives
            // -1.
            return m_measErrToStrDmTbl.Keys.ToList().FindIndex(item => item == valueStatus);
        }

        /// <summary>
        /// 特定のエラー値（圧力計）に紐づく表示優先度を取得する
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（圧力）</param>
        /// <returns>順序値（リストにない値は-1）</returns>
        public static int GetMeasValOrder(E_MEAS_VAL_ERR_PM valueStatus)
        {
            // The pressure listing gives PLUS_OVER 0, MINUS_OVER 1, OTHER_ERR 2 and NORMAL 3.
            return m_measErrToStrPmTbl.Keys.ToList().FindIndex(item => item == valueStatus);
        }

        /// <summary>
        /// 特定のエラー値（LCR）に紐づく表示優先度を取得する
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（LCR）</param>
        /// <returns>順序値（リストにない値は-1）</returns>
        public static int GetMeasValOrder(E_MEAS_VAL_ERR_LCR valueStatus)
        {
            // The LCR table lists 18 keys, from SAMPLE_ERR at 0 to NORMAL at 17. The codes that
            // only occur on the resistance meter are listed too, so they get an index rather than
            // -1.
            return m_measErrToStrLcrTbl.Keys.ToList().FindIndex(item => item == valueStatus);
        }

        /// <summary>
        /// 特定のエラー値（抵抗測定器）に紐づく表示優先度を取得する
        /// </summary>
        /// <param name="valueStatus">特定のエラー値（抵抗測定器）</param>
        /// <returns>順序値（リストにない値は-1）</returns>
        public static int GetMeasValOrder(E_MEAS_VAL_ERR_RM valueStatus)
        {
            // The resistance meter listing gives OVER_RANGE 0, MEAS_ERR 1, OTHER_ERR 2 and NORMAL
            // 3.
            return m_measErrToStrRmTbl.Keys.ToList().FindIndex(item => item == valueStatus);
        }

        /// <summary>
        /// 表示優先度を比較する
        /// </summary>
        /// <param name="stat1">特定のエラー値（変位計）左辺</param>
        /// <param name="stat2">特定のエラー値（変位計）右辺</param>
        /// <returns>
        /// -1: stat1 優先度低
        ///  0: stat1 stat2 優先度同等
        ///  1: stat1 優先度高</returns>
        public static int CompareMeasValOrder(E_MEAS_VAL_ERR_DM stat1, E_MEAS_VAL_ERR_DM stat2)
        {
            // Raw indices are compared, so a value listed earlier in the message table gives -1
            // against one listed later. For example, AMP_ERR (0) against NORMAL (5) gives -1, and
            // the reverse gives 1. An unlisted value has index -1, so it gives -1 against every
            // listed value.
            var stat1Ord = GetMeasValOrder(stat1);
            var stat2Ord = GetMeasValOrder(stat2);

            // Indices can only be equal for the same value or for two unlisted values, since
            // dictionary keys are unique; then the result stays 0.
            var ret = 0;
            if (stat1Ord < stat2Ord)
            {
                ret = -1;
            }
            else if (stat1Ord > stat2Ord)
            {
                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// 表示優先度を比較する
        /// </summary>
        /// <param name="stat1">特定のエラー値（圧力）左辺</param>
        /// <param name="stat2">特定のエラー値（圧力）右辺</param>
        /// <returns>
        /// -1: stat1 優先度低
        ///  0: stat1 stat2 優先度同等
        ///  1: stat1 優先度高</returns>
        public static int CompareMeasValOrder(E_MEAS_VAL_ERR_PM stat1, E_MEAS_VAL_ERR_PM stat2)
        {
            // Pressure values follow the same rule. For example, PLUS_OVER (0) against NORMAL (3)
            // gives -1.
            var stat1Ord = GetMeasValOrder(stat1);
            var stat2Ord = GetMeasValOrder(stat2);

            var ret = 0;
            if (stat1Ord < stat2Ord)
            {
                ret = -1;
            }
            else if (stat1Ord > stat2Ord)
            {
                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// 表示優先度を比較する
        /// </summary>
        /// <param name="stat1">特定のエラー値（LCR）左辺</param>
        /// <param name="stat2">特定のエラー値（LCR）右辺</param>
        /// <returns>
        /// -1: stat1 優先度低
        ///  0: stat1 stat2 優先度同等
        ///  1: stat1 優先度高</returns>
        public static int CompareMeasValOrder(E_MEAS_VAL_ERR_LCR stat1, E_MEAS_VAL_ERR_LCR stat2)
        {
            // For example, SAMPLE_ERR (0) against PLUS_OVER (9) gives -1. Contact codes that share
            // a message still compare by their own indices, so NC_A_HL (2) against NC_B_H (7)
            // gives -1.
            var stat1Ord = GetMeasValOrder(stat1);
            var stat2Ord = GetMeasValOrder(stat2);

            var ret = 0;
            if (stat1Ord < stat2Ord)
            {
                ret = -1;
            }
            else if (stat1Ord > stat2Ord)
            {
                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// 表示優先度を比較する
        /// </summary>
        /// <param name="stat1">特定のエラー値（抵抗測定器）左辺</param>
        /// <param name="stat2">特定のエラー値（抵抗測定器）右辺</param>
        /// <returns>
        /// -1: stat1 優先度低
        ///  0: stat1 stat2 優先度同等
        ///  1: stat1 優先度高</returns>
        public static int CompareMeasValOrder(E_MEAS_VAL_ERR_RM stat1, E_MEAS_VAL_ERR_RM stat2)
        {
            // For example, MEAS_ERR (1) against OVER_RANGE (0) gives 1, and OTHER_ERR (2) against
            // MEAS_ERR (1) also gives 1.
            var stat1Ord = GetMeasValOrder(stat1);
            var stat2Ord = GetMeasValOrder(stat2);

            var ret = 0;
            if (stat1Ord < stat2Ord)
            {
                ret = -1;
            }
            else if (stat1Ord > stat2Ord)
            {
                ret = 1;
            }

            return ret;
        }

        /// <summary>
        /// 表示用エラー値（測定エラー値）から、ダイアログに表示するメッセージを取得する
        /// </summary>
        /// <param name="errCode">測定エラー値</param>
        /// <returns>対応する表示用メッセージ</returns>
        public static string GetErrDialogMessage(E_MEAS_ERR errCode)
        {
            // This id is used for codes missing from the table and as the last fallback below;
            // UNKNOWN also maps to it in the table.
            string errMsgId = "ERR011-999";

            // Ids need not be unique: AUTO_CV_RETRY_MAX and AUTO_CV_MONI_VOLT_ERR map to the same
            // id and so show the same dialog text.
            if (m_measErrToMsgTbl.ContainsKey(errCode))
            {
                errMsgId = m_measErrToMsgTbl[errCode];
            }

            // The table holds message ids, not display text; the text is resolved through the
            // application message store.
            string retMsg = App.AppMessage.GetMessage(errMsgId);

            // If the mapped id yields null or empty text, the generic id is tried once. Its result
            // is returned as it is, even if it is empty too.
            if (string.IsNullOrEmpty(retMsg))
            {
                retMsg = App.AppMessage.GetMessage("ERR011-999");
            }

            return retMsg;
        }

        /// <summary>
        /// 特定のエラー値（変位計）に対する標準メッセージ参照テーブル（※表示順は参照テーブルに依存）
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_DM, string> m_measErrToStrDmTbl = new Dictionary<E_MEAS_VAL_ERR_DM, string>
            {
                {E_MEAS_VAL_ERR_DM.AMP_ERR  , ERR_MSG_DM_AMP},     ///<変位計：増幅器エラー
                {E_MEAS_VAL_ERR_DM.PLUS_OVER, ERR_MSG_DM_P_OVER},  ///<変位計：+に超過
                {E_MEAS_VAL_ERR_DM.MINUS_OVER, ERR_MSG_DM_M_OVER}, ///<変位計：-に超過
                {E_MEAS_VAL_ERR_DM.DISP_ERR , ERR_MSG_DM_DISP},    ///<変位計：デバイスエラー
                {E_MEAS_VAL_ERR_DM.OTHER_ERR, ERR_MSG_DM_DISP},    ///<変位計：その他エラー
                {E_MEAS_VAL_ERR_DM.NORMAL   , ""},                 ///<正常
            };

        /// <summary>
        /// 特定のエラー値（圧力）に対する標準メッセージ参照テーブル（※表示順は参照テーブルに依存）
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_PM, string> m_measErrToStrPmTbl = new Dictionary<E_MEAS_VAL_ERR_PM, string>
            {
                {E_MEAS_VAL_ERR_PM.PLUS_OVER, ERR_MSG_PM_P_OVER},  ///<圧力：+に超過
                {E_MEAS_VAL_ERR_PM.MINUS_OVER, ERR_MSG_PM_M_OVER}, ///<圧力：-に超過
                {E_MEAS_VAL_ERR_PM.OTHER_ERR , ERR_MSG_PM_PRESS},  ///<圧力：その他エラー
                {E_MEAS_VAL_ERR_PM.NORMAL   , ""},                 ///<正常
            };

        /// <summary>
        /// 特定のエラー値（LCR）に対する標準メッセージ参照テーブル（※表示順は参照テーブルに依存）
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_LCR, string> m_measErrToStrLcrTbl = new Dictionary<E_MEAS_VAL_ERR_LCR, string>
            {
                {E_MEAS_VAL_ERR_LCR.SAMPLE_ERR, ERR_MSG_LCR_SAMPLING},///<LCR：サンプリングに命令を受け取れなかったことを示す標準メッセージ
                {E_MEAS_VAL_ERR_LCR.OVER_CURR, ERR_MSG_LCR_OVER_CUR}, ///<LCR：測定端子に大きな電流を検出
                {E_MEAS_VAL_ERR_LCR.NC_A_HL, ERR_MSG_LCR_CONTACT },   ///<LCR：測定端子のソースの接触不良
                {E_MEAS_VAL_ERR_LCR.NC_A_L, ERR_MSG_LCR_CONTACT },    ///<LCR：測定端子のソースの低側の接触不良
                {E_MEAS_VAL_ERR_LCR.NC_A_H, ERR_MSG_LCR_CONTACT },    ///<LCR：測定端子のソースの高側の接触不良
                {E_MEAS_VAL_ERR_LCR.NC_B_HL, ERR_MSG_LCR_CONTACT},    ///<LCR：測定端子のレシーブの接触不良
                {E_MEAS_VAL_ERR_LCR.NC_B_L, ERR_MSG_LCR_CONTACT},     ///<LCR：測定端子のレシーブの低側の接触不良
                {E_MEAS_VAL_ERR_LCR.NC_B_H, ERR_MSG_LCR_CONTACT},     ///<LCR：測定端子のレシーブの高側の接触不良
                {E_MEAS_VAL_ERR_LCR.MINUS_OVER, ERR_MSG_LCR_UNDER_FLOW},///<LCR：負の方向に超過
                {E_MEAS_VAL_ERR_LCR.PLUS_OVER , ERR_MSG_LCR_OVER_FLOW}, ///<LCR：正の方向に超過

                // 以降、抵抗測定器の防止用（フロント側に実装無し）
                {E_MEAS_VAL_ERR_LCR.HI_Z_OUT, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.LEVEL_ERR, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.DISP_OUT, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.TC_ERR, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.REF_VAL_OUT, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.NO_MEAS, ""}, ///<抵抗測定器でのみ発生するエラー値
                {E_MEAS_VAL_ERR_LCR.OTHER_ERR, ""}, ///<抵抗測定器でのみ発生するエラー値

                {E_MEAS_VAL_ERR_LCR.NORMAL, ""},                       ///<正常
            };

        /// <summary>
        /// 特定のエラー値（抵抗測定器）に対する標準メッセージ参照テーブル（※表示順は参照テーブルに依存）
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_RM, string> m_measErrToStrRmTbl = new Dictionary<E_MEAS_VAL_ERR_RM, string>
            {
                {E_MEAS_VAL_ERR_RM.OVER_RANGE, ERR_MSG_RM_OVER},///<抵抗測定器：正の方向または、負の方向に超過
                {E_MEAS_VAL_ERR_RM.MEAS_ERR, ERR_MSG_RM_MEAS},   ///<抵抗測定器：抵抗測定エラー
                {E_MEAS_VAL_ERR_RM.OTHER_ERR, ERR_MSG_RM_MEAS},   ///<抵抗測定器：その他エラー
                {E_MEAS_VAL_ERR_RM.NORMAL, ""},                       ///<正常
            };


        /// <summary>
        /// エラーコード（変位計）とステータスの参照テーブル
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_DM, E_STATUS> m_measErrToStatDmTbl = new Dictionary<E_MEAS_VAL_ERR_DM, E_STATUS>
            {
                {E_MEAS_VAL_ERR_DM.NORMAL        , E_STATUS.SUCCESS      },///<正常
                {E_MEAS_VAL_ERR_DM.AMP_ERR       , E_STATUS.WARNING      },///<変位計：増幅器エラー ※ 警告
                {E_MEAS_VAL_ERR_DM.PLUS_OVER     , E_STATUS.WARNING      },///<変位計：+に超過 ※ 警告
                {E_MEAS_VAL_ERR_DM.MINUS_OVER    , E_STATUS.WARNING      },///<変位計：-に超過 ※ 警告
                {E_MEAS_VAL_ERR_DM.DISP_ERR      , E_STATUS.WARNING      },///<変位計：デバイスエラー ※ 警告
                {E_MEAS_VAL_ERR_DM.OTHER_ERR     , E_STATUS.WARNING      },///<変位計：その他エラー ※ 警告
            };

        /// <summary>
        /// エラーコード（圧力・温度）とステータスの参照テーブル
        /// LCRに倣い、エラーを警告に変換して参照テーブルを作る
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_PM, E_STATUS> m_measErrToStatPmTbl = new Dictionary<E_MEAS_VAL_ERR_PM, E_STATUS>
            {
                {E_MEAS_VAL_ERR_PM.NORMAL        , E_STATUS.SUCCESS},///<正常
                {E_MEAS_VAL_ERR_PM.PLUS_OVER     , E_STATUS.WARNING},///<圧力:+に超過 ※ 警告
                {E_MEAS_VAL_ERR_PM.MINUS_OVER    , E_STATUS.WARNING},///<圧力:-に超過 ※ 警告
                {E_MEAS_VAL_ERR_PM.OTHER_ERR     , E_STATUS.WARNING},///<圧力:エラー ※ 警告
            };

        /// <summary>
        /// エラーコード（LCR）とステータスの参照テーブル
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_LCR, E_STATUS> m_measErrToStatLcrTbl = new Dictionary<E_MEAS_VAL_ERR_LCR, E_STATUS>
            {
                {E_MEAS_VAL_ERR_LCR.NORMAL        , E_STATUS.SUCCESS},///<正常
                {E_MEAS_VAL_ERR_LCR.SAMPLE_ERR    , E_STATUS.ERROR  },///<LCR:サンプルエラー
                {E_MEAS_VAL_ERR_LCR.OVER_CURR     , E_STATUS.ERROR  },///<LCR:過電流
                {E_MEAS_VAL_ERR_LCR.NC_A_HL       , E_STATUS.ERROR  },///<LCR:異常高インピーダンスB（電位差計）を検出
                {E_MEAS_VAL_ERR_LCR.NC_A_L        , E_STATUS.ERROR  },///<LCR:異常に低いインピーダンスB（電位差計）を検出
                {E_MEAS_VAL_ERR_LCR.NC_A_H        , E_STATUS.ERROR  },///<LCR:異常に高いインピーダンスB（電位差計）を検出
                {E_MEAS_VAL_ERR_LCR.NC_B_HL       , E_STATUS.ERROR  },///<LCR:異常なインピーダンスB（電流計）を検出
                {E_MEAS_VAL_ERR_LCR.NC_B_L        , E_STATUS.ERROR  },///<LCR:異常に低いインピーダンスB（電流計）を検出
                {E_MEAS_VAL_ERR_LCR.NC_B_H        , E_STATUS.ERROR  },///<LCR:異常に高いインピーダンスB（電流計）を検出
                {E_MEAS_VAL_ERR_LCR.MINUS_OVER    , E_STATUS.WARNING},///<LCR:負の方向に値が測定範囲を超えた ※ 警告
                {E_MEAS_VAL_ERR_LCR.PLUS_OVER     , E_STATUS.WARNING},///<LCR:正の方向の値が測定範囲を超えたことを示す ※ 警告
                {E_MEAS_VAL_ERR_LCR.HI_Z_OUT      , E_STATUS.SUCCESS},///<LCR:ハイ・インピーダンス出力 ※ 正常
                {E_MEAS_VAL_ERR_LCR.LEVEL_ERR     , E_STATUS.SUCCESS},///<LCR:レベルエラー ※ 正常
                {E_MEAS_VAL_ERR_LCR.DISP_OUT      , E_STATUS.SUCCESS},///<LCR:測定値やパラメータ値が設定された値を超えた ※ 正常
                {E_MEAS_VAL_ERR_LCR.TC_ERR        , E_STATUS.SUCCESS},///<LCR:温度計数エラー ※ 正常
                {E_MEAS_VAL_ERR_LCR.REF_VAL_OUT   , E_STATUS.SUCCESS},///<LCR:参照値が範囲外 ※ 正常
                {E_MEAS_VAL_ERR_LCR.NO_MEAS       , E_STATUS.ERROR  },///<LCR:測定していない ※ エラー
                {E_MEAS_VAL_ERR_LCR.OTHER_ERR     , E_STATUS.ERROR  },///<LCR:その他のエラー ※ エラー
            };

        /// <summary>
        /// エラーコード（抵抗測定器）とステータスの参照テーブル
        /// </summary>
        private static readonly Dictionary<E_MEAS_VAL_ERR_RM, E_STATUS> m_measErrToStatRmTbl = new Dictionary<E_MEAS_VAL_ERR_RM, E_STATUS>
            {
                {E_MEAS_VAL_ERR_RM.NORMAL        , E_STATUS.SUCCESS},///<正常
                {E_MEAS_VAL_ERR_RM.OVER_RANGE    , E_STATUS.WARNING},///<抵抗測定器：負の方向または、正の方向に値が測定範囲を超えた ※ 警告
                {E_MEAS_VAL_ERR_RM.MEAS_ERR      , E_STATUS.ERROR  },///<抵抗測定器：抵抗測定エラー ※ エラー
                {E_MEAS_VAL_ERR_RM.OTHER_ERR     , E_STATUS.ERROR  },///<抵抗測定器：その他の異常 ※ エラー

            };

        /// <summary>
        /// エラーコード（測定エラー）とメッセージ参照テーブル
        /// </summary>
        static readonly Dictionary<E_MEAS_ERR, string> m_measErrToMsgTbl = new Dictionary<E_MEAS_ERR, string>
        {
            {E_MEAS_ERR.SUCCESS, "MSG011-002"},                   ///<正常
            {E_MEAS_ERR.UNKNOWN, "ERR011-999"},                   ///<測定エラー
            {E_MEAS_ERR.NOT_CONNECT, "ERR011-008"},               ///<測定エラー
            {E_MEAS_ERR.FAILED_COMMUNICATION, "ERR011-007"},      ///<測定エラー
            {E_MEAS_ERR.FAILED_MEASURE, "ERR011-006"},            ///<測定エラー
            {E_MEAS_ERR.AUTO_CV_RETRY_MAX, "ERR011-003"},         ///<測定エラー
            {E_MEAS_ERR.AUTO_CV_MIN_REACHED, "ERR011-004"},       ///<測定エラー
            {E_MEAS_ERR.AUTO_CV_MONI_VOLT_ERR, "ERR011-003"},     ///<測定エラー
            {E_MEAS_ERR.PRESSURE_OVER, "ERR011-005"},             ///<測定エラー
            {E_MEAS_ERR.FAILED_GET_SETTINGS, "ERR011-009"},       ///<測定エラー
            {E_MEAS_ERR.FAILED_SAVE_CSV, "ERR011-010"},           ///<測定エラー
            {E_MEAS_ERR.INTERNAL, "ERR000-001"},                  ///<測定エラー
        };
    }
}
