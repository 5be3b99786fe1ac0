using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 荷重測定値クラス
    /// </summary>
    class DataMeasPressMeter
    {
        /// <summary>
        /// 荷重測定時刻
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.MinValue;
        /// <summary>
        /// 荷重測定値
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// 荷重測定文字列
        /// </summary>
        public string ValueStr { get; set; }
        /// <summary>
        /// 荷重測定(単位MPa換算)値
        /// </summary>
        public double ValueMPa { get; set; }
        /// <summary>
        /// 荷重測定ステータス
        /// </summary>
        public E_MEAS_VAL_ERR_PM Status { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasPressMeter()
        {

        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="src"></param>
        public DataMeasPressMeter(DataMeasPressMeter src)
        {
            // Delegates to Copy, so a null src throws NullReferenceException there.
            Copy(src);
        }
        /// <summary>
        /// コピー操作
        /// </summary>
        /// <param name="src"></param>
        public void Copy(DataMeasPressMeter src)
        {
            // Every field is taken, TimeStamp included, so a copy of a set reading also answers
            // true from IsSet.
            Value = src.Value;
            ValueStr = src.ValueStr;
            ValueMPa = src.ValueMPa;
            Status = src.Status;
            TimeStamp = src.TimeStamp;
        }
        /// <summary>
        /// 値クリア
        /// </summary>
        public void Clear()
        {
            // Resetting TimeStamp to DateTime.MinValue is what makes IsSet return false
            // afterwards.
            Value = 0;
            ValueStr = "";
            Status = E_MEAS_VAL_ERR_PM.NORMAL;
            TimeStamp = DateTime.MinValue;
        }
        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{nameof(TimeStamp)}={TimeStamp}, {nameof(Value)}={Value} ({ValueStr}), {nameof(Status)}={Status}";
        }
        /// <summary>
        /// 設定済みかどうかの判定
        /// </summary>
        /// <returns></returns>
        public bool IsSet()
        {
            // DateTime.MinValue is the "never set" marker. A reading stamped with exactly that
            // time would also count as unset.
            if (TimeStamp == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }
    }
}
