using DS.Helper;
using DS.Tools;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 範囲・増減幅・表示書式を持つ設定値（実数）
    /// </summary>
    public class DataExpansionDouble : CNotificationObject
    {
        #region メンバ変数
        private double m_value;
        private double m_minValue;
        private double m_maxValue;
        #endregion

        #region プロパティ
        /// <summary>値</summary>
        public double Value
        {
            get { return m_value; }
            set { SetProperty(ref m_value, value); }
        }

        /// <summary>最小値</summary>
        public double MinValue
        {
            get { return m_minValue; }
            set { SetProperty(ref m_minValue, value); }
        }

        /// <summary>最大値</summary>
        public double MaxValue
        {
            get { return m_maxValue; }
            set { SetProperty(ref m_maxValue, value); }
        }

        /// <summary>増減幅</summary>
        public double Step { get; set; }

        /// <summary>表示書式</summary>
        public string Format { get; set; } = "";

        /// <summary>読み取り専用</summary>
        public bool IsReadOnly { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(double value, double minValue, double maxValue, double step, string format, bool isReadOnly = false)
        {
            Value = value;
            MinValue = minValue;
            MaxValue = maxValue;
            Step = step;
            Format = format;
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataExpansionDouble src)
        {
            Initialize(src.Value, src.MinValue, src.MaxValue, src.Step, src.Format, src.IsReadOnly);
        }

        /// <summary>
        /// 小数点「.」の文字列（計測器へのコマンド用）
        /// </summary>
        public string DoubleToStringPeriod()
        {
            return CTools.DoubleToStringPeriod(Value);
        }

        /// <summary>
        /// 表示書式の文字列
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(Format);
        }
        #endregion
    }

    /// <summary>
    /// 範囲・増減幅・表示書式を持つ設定値（整数）
    /// </summary>
    public class DataExpansionInt : CNotificationObject
    {
        #region メンバ変数
        private int m_value;
        private int m_minValue;
        private int m_maxValue;
        #endregion

        #region プロパティ
        /// <summary>値</summary>
        public int Value
        {
            get { return m_value; }
            set { SetProperty(ref m_value, value); }
        }

        /// <summary>最小値</summary>
        public int MinValue
        {
            get { return m_minValue; }
            set { SetProperty(ref m_minValue, value); }
        }

        /// <summary>最大値</summary>
        public int MaxValue
        {
            get { return m_maxValue; }
            set { SetProperty(ref m_maxValue, value); }
        }

        /// <summary>増減幅</summary>
        public int Step { get; set; }

        /// <summary>表示書式</summary>
        public string Format { get; set; } = "";

        /// <summary>読み取り専用</summary>
        public bool IsReadOnly { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(int value, int minValue, int maxValue, int step, string format, bool isReadOnly = false)
        {
            Value = value;
            MinValue = minValue;
            MaxValue = maxValue;
            Step = step;
            Format = format;
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataExpansionInt src)
        {
            Initialize(src.Value, src.MinValue, src.MaxValue, src.Step, src.Format, src.IsReadOnly);
        }

        /// <summary>
        /// 表示書式の文字列
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(Format);
        }
        #endregion
    }
}
