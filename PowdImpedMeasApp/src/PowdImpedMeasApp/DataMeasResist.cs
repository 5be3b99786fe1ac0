/*
 * Holds one resistance reading: the parsed number, the text it was parsed from, the raw response,
 * a status and the time it was taken. A reading counts as present only once its timestamp differs
 * from DateTime.MinValue, which is also the state Clear restores. ValueStrReduceZeros gives a
 * display form of the text with redundant leading zeros removed.
 */
using System;
using System.Text.RegularExpressions;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 抵抗測定値クラス
    /// </summary>
    class DataMeasResist
    {
        /// <summary> 上限値 </summary>
        public const double MAXIMUM = 10000;

        /// <summary> 下限値 </summary>
        public const double MINIMUM = -10000;

        /// <summary>
        /// 抵抗測定オリジナルレスポンス
        /// </summary>
        public string OrgAsciiResponse { get; set; }
        /// <summary>
        /// 抵抗測定時刻
        /// </summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// 抵抗測定値
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// 抵抗測定時文字抵抗測定値列
        /// </summary>
        public string ValueStr { get; set; }
        /// <summary>
		/// 先頭の余分な0を取り除いて返します。(「-00.0001」を「-0.0001」、「0012」を「12」)
		/// </summary>
		public string ValueStrReduceZeros
        {
            get
            {
                // ValueStr must be non-null here, because Trim is called on it directly.
                string str = ValueStr.Trim();
                // The sign is set aside so the zero rules below see only digits. TrimStart removes
                // every leading minus, so "--5" comes back as "-5".
                bool isMinus = str.StartsWith("-");
                str = str.TrimStart('-');
                // A run of zeros before a decimal point or comma collapses to one zero. For
                // example, "-00.0001" becomes "0.0001" at this step and "-0.0001" once the sign is
                // restored.
                str = Regex.Replace(str, @"^0+\.", "0.");
                str = Regex.Replace(str, @"^0+\,", "0,");
                // Leading zeros are stripped only when a nonzero digit follows them, so "0012"
                // becomes "12", while "000" and "0.5" are left unchanged.
                if (Regex.IsMatch(str, @"^0+[1-9]"))
                {
                    str = str.TrimStart('0');
                }
                if (isMinus)
                {
                    str = "-" + str;
                }
                return str;
            }
        }
        /// <summary>
        /// 抵抗測定ステータス
        /// </summary>
        public E_MEAS_VAL_ERR_RM Status { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataMeasResist()
        {

        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="src"></param>
        public DataMeasResist(DataMeasResist src)
        {
            // With a null source the new instance keeps its defaults, so IsSet reports false.
            if (src == null) return;
            Copy(src);
        }
        /// <summary>
        /// コピー操作
        /// </summary>
        /// <param name="src"></param>
        public void Copy(DataMeasResist src)
        {
            Value = src.Value;
            ValueStr = src.ValueStr;
            Status = src.Status;
            TimeStamp = src.TimeStamp;
        }
        /// <summary>
        /// 値クリア
        /// </summary>
        public void Clear()
        {
            Value = 0;
            ValueStr = "";
            Status = E_MEAS_VAL_ERR_RM.NORMAL;
            TimeStamp = DateTime.MinValue;
        }
        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{nameof(Value)}={Value} ({ValueStr}), {nameof(Status)}={Status}, {nameof(TimeStamp)}={TimeStamp}";
        }
        /// <summary>
        /// 設定済みかどうかの判定
        /// </summary>
        /// <returns></returns>
        public bool IsSet()
        {
            // TimeStampデフォルト値のままなら、初めての取得と判別できる
            if (TimeStamp == DateTime.MinValue)
            {
                // A newly constructed instance holds default(DateTime), which equals MinValue, so
                // it stays unset until a timestamp is assigned.
                return false;
            }
            return true;
        }
    }
}
