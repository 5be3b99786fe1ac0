/*
 * Wraps a numeric setting with its allowed range, step and display format, so a view can bind to
 * the value and its limits together. Value, MinValue and MaxValue go through SetProperty, while
 * Step, Format and IsReadOnly are plain properties. Initialize stores all six as given, Copy
 * reuses Initialize, and ToString formats Value with Format.
 */
using System;
using DS.Helper;
using DS.Tools;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 範囲・増減幅・表示書式を持つ設定値
    /// </summary>
    public class DataExpansion<T> : CNotificationObject where T : IFormattable
    {
        #region メンバ変数
        private T m_value;
        private T m_minValue;
        private T m_maxValue;
        #endregion

        #region プロパティ
        /// <summary>値</summary>
        public T Value
        {
            get { return m_value; }
            set { SetProperty(ref m_value, value); }
        }

        /// <summary>最小値</summary>
        public T MinValue
        {
            get { return m_minValue; }
            set { SetProperty(ref m_minValue, value); }
        }

        /// <summary>最大値</summary>
        public T MaxValue
        {
            get { return m_maxValue; }
            set { SetProperty(ref m_maxValue, value); }
        }

        /// <summary>増減幅</summary>
        public T Step { get; set; }

        /// <summary>表示書式</summary>
        public string Format { get; set; } = "";

        /// <summary>読み取り専用</summary>
        public bool IsReadOnly { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(T value, T minValue, T maxValue, T step, string format, bool isReadOnly = false)
        {
            // Values are stored as passed, and nothing here compares Value with MinValue or
            // MaxValue.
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
        public void Copy(DataExpansion<T> src)
        {
            // Because the copy goes through Initialize, it sets the same properties in the same
            // way as a fresh initialization.
            Initialize(src.Value, src.MinValue, src.MaxValue, src.Step, src.Format, src.IsReadOnly);
        }

        /// <summary>
        /// 表示書式の文字列
        /// </summary>
        public override string ToString()
        {
            // The IFormattable constraint on T allows this call. A null provider means the current
            // culture is used, so 0.05 with "F2" gives "0.05" or "0,05" depending on that culture,
            // and the int 6 with "D" gives "6".
            return Value.ToString(Format, null);
        }
        #endregion
    }

    /// <summary>
    /// 範囲・増減幅・表示書式を持つ設定値（実数）
    /// </summary>
    public class DataExpansionDouble : DataExpansion<double>
    {
        /// <summary>
        /// 小数点「.」の文字列（計測器へのコマンド用）
        /// </summary>
        public string DoubleToStringPeriod()
        {
            // Delegates to the DoubleToStringPeriod extension method, whereas ToString follows the
            // current culture.
            return Value.DoubleToStringPeriod();
        }
    }

    /// <summary>
    /// 範囲・増減幅・表示書式を持つ設定値（整数）
    /// </summary>
    public class DataExpansionInt : DataExpansion<int>
    {
    }
}
