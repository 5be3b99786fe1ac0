/*
 * Holds one reading from the display device: the raw number, the raw text returned, the
 * origin-corrected value, a status and a time stamp. It has no locking of its own and relies on
 * DataCtrlMeas to guard access. A TimeStamp of DateTime.MinValue marks the reading as not yet
 * taken; Clear restores that value and IsSet checks it.
 */
using DS.Tools;
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定データクラス_表示装置
    /// </summary>
    /// <remarks>
    /// スレッド間の排他を実装しない
    /// </remarks>
    class DataMeasDispMeter
    {
        #region プロパティ
        /// <summary>
        /// 測定装置から取得した値
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// 測定装置から取得した値(無処理で文字列で返された値)
        /// </summary>
        public string ValueStr { get; set; }

        /// <summary>
        /// 測定原点補正後の値
        /// </summary>
        public double CorrectValue { get; set; }

        /// <summary>
        /// 測定状態
        /// </summary>
        public E_MEAS_VAL_ERR_DM Status { get; set; }

        /// <summary>
        /// 測定時刻
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;
        #endregion プロパティ

        #region 構築/消滅

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasDispMeter()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasDispMeter(DataMeasDispMeter src)
        {
            // Copies every member from src, which must not be null.
            Copy(src);
        }
        #endregion 構築/消滅

        #region publicメソッド
        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataMeasDispMeter src)
        {
            Value = src.Value;
            ValueStr = src.ValueStr;
            CorrectValue = src.CorrectValue;
            Status = src.Status;
            TimeStamp = src.TimeStamp;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Clear()
        {
            // Resets to an empty reading with NORMAL status. Afterwards IsSet returns false,
            // because TimeStamp is MinValue again.
            Value = 0;
            ValueStr = "";
            CorrectValue = 0;
            Status = E_MEAS_VAL_ERR_DM.NORMAL;
            TimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// 内容を文字列に変換
        /// </summary>
        public override string ToString()
        {
            // Example output: TimeStamp=..., Value=1.5 (1.50), CorrectValue=1.2, Status=NORMAL,
            // with the raw text shown in parentheses.
            return
                    $"{nameof(TimeStamp)}={TimeStamp}, "
                    + $"{nameof(Value)}={Value} ({ValueStr}), "
                    + $"{nameof(CorrectValue)}={CorrectValue}, "
                    + $"{nameof(Status)}={Status}";
        }

        /// <summary>
        /// 設定済みの確認
        /// </summary>
        public bool IsSet()
        {
            // Only the time stamp decides. A zero Value with a real time stamp still counts as
            // set.
            if (TimeStamp == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }
        #endregion publicメソッド
    }
}
