/*
 * One LCR-meter reading is kept here: the requested condition (frequency), the parsed :MEAS?
 * values along with their original strings, the :MONI? voltage and current, a status and a time
 * stamp. Each class's Copy writes fields into the existing sub-objects. ClearOut and Clear instead
 * replace sub-objects with new ones. TimeStamp also serves as the "reading present" flag:
 * DateTime.MinValue means no reading. Code that stores a reading must set TimeStamp, or IsSet
 * keeps returning false.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCRメータ測定値クラス（測定条件、測定値、モニタ値）
    /// </summary>
    class DataMeasLCR
    {
        /// <summary>測定条件（周波数）</summary>
        public DataLcrIn InValue { get; set; } = new DataLcrIn();
        /// <summary>測定値</summary>
        public DataLcrOutVal18 Values { get; set; } = new DataLcrOutVal18();
        /// <summary>モニタ値</summary>
        public DataLcrMoni Moni { get; set; } = new DataLcrMoni();
        /// <summary>測定ステータス</summary>
        public E_MEAS_VAL_ERR_LCR Status { get; set; }
        /// <summary>測定時刻</summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// コピー操作
        /// </summary>
        public void Copy(DataMeasLCR src)
        {
            // Copies into this instance's own InValue, Values and Moni, so no sub-object is shared
            // with src. src and its three sub-objects must all be non-null.
            InValue.Copy(src.InValue);
            Values.Copy(src.Values);
            Moni.Copy(src.Moni);
            Status = src.Status;
            TimeStamp = src.TimeStamp;
        }

        /// <summary>
        /// 測定結果のクリア（測定条件は残す）
        /// </summary>
        public void ClearOut()
        {
            // Replaces Values and Moni rather than clearing them, so a reference taken earlier
            // still shows the previous reading. InValue is left alone so the same frequency can be
            // measured again.
            Values = new DataLcrOutVal18();
            Moni = new DataLcrMoni();
            // NORMAL is the status of a cleared reading.
            Status = E_MEAS_VAL_ERR_LCR.NORMAL;
            // Putting TimeStamp back to MinValue is what makes IsSet return false after a clear.
            TimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// 値クリア
        /// </summary>
        public void Clear()
        {
            // Clear resets the condition first and then reuses ClearOut for the rest, so
            // afterwards every part is reset.
            InValue = new DataLcrIn();
            ClearOut();
        }

        /// <summary>
        /// 設定済みかどうかの判定（測定時刻が設定されているか）
        /// </summary>
        public bool IsSet()
        {
            // Only the time stamp is checked. A reading with filled-in values but TimeStamp still
            // at MinValue counts as not set.
            return TimeStamp != DateTime.MinValue;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            // InValue is not part of the text. Values and Moni appear in parentheses using their
            // own ToString, for example "Values=(0,1.0,2.0,2.2,63.4), Moni=(…)".
            return $"{nameof(Values)}=({Values}), {nameof(Moni)}=({Moni}), {nameof(Status)}={Status}, {nameof(TimeStamp)}={TimeStamp}";
        }
    }

    /// <summary>
    /// LCRメータ測定条件
    /// </summary>
    class DataLcrIn
    {
        /// <summary>周波数[Hz]</summary>
        public double Frequency { get; set; }
        /// <summary>周波数を設定するか</summary>
        public bool IsSet { get; set; }

        /// <summary>
        /// コピー操作
        /// </summary>
        public void Copy(DataLcrIn src)
        {
            // This IsSet is a property of the condition, separate from DataMeasLCR.IsSet(), which
            // looks at the time stamp.
            Frequency = src.Frequency;
            IsSet = src.IsSet;
        }
    }

    /// <summary>
    /// LCRメータ測定値（:MEAS? の応答：ステータス, Rs, X, Z, θ）
    /// </summary>
    class DataLcrOutVal18
    {
        /// <summary>計測器の応答</summary>
        public string OrgAsciiResponse { get; set; } = "";
        /// <summary>測定ステータス（計測器の生の値）</summary>
        public int Status { get; set; }
        /// <summary>測定ステータス文字列</summary>
        public string StatusStr { get; set; } = "";
        /// <summary>周波数[Hz]</summary>
        public double Frequency { get; set; }
        /// <summary>周波数文字列</summary>
        public string FrequencyStr { get; set; } = "";
        /// <summary>Z[Ω]</summary>
        public double Z { get; set; }
        /// <summary>Z文字列</summary>
        public string ZStr { get; set; } = "";
        /// <summary>θ[deg]</summary>
        public double Theta { get; set; }
        /// <summary>θ文字列</summary>
        public string ThetaStr { get; set; } = "";
        /// <summary>Rs[Ω]</summary>
        public double Rs { get; set; }
        /// <summary>Rs文字列</summary>
        public string RsStr { get; set; } = "";
        /// <summary>X[Ω]</summary>
        public double X { get; set; }
        /// <summary>X文字列</summary>
        public string XStr { get; set; } = "";

        /// <summary>
        /// コピー操作
        /// </summary>
        public void Copy(DataLcrOutVal18 src)
        {
            // Strings are immutable, so sharing string references with src is harmless.
            OrgAsciiResponse = src.OrgAsciiResponse;
            Status = src.Status;
            StatusStr = src.StatusStr;
            Frequency = src.Frequency;
            FrequencyStr = src.FrequencyStr;
            Z = src.Z;
            ZStr = src.ZStr;
            Theta = src.Theta;
            ThetaStr = src.ThetaStr;
            Rs = src.Rs;
            RsStr = src.RsStr;
            X = src.X;
            XStr = src.XStr;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            // Field order is Status, Rs, X, Z, θ, built from the string forms. This differs from
            // the declaration order, and Frequency and OrgAsciiResponse are left out. Example:
            // Status 0, RsStr "1.0", XStr "2.0", ZStr "2.2", ThetaStr "63.4" gives
            // "0,1.0,2.0,2.2,63.4".
            return $"{Status},{RsStr},{XStr},{ZStr},{ThetaStr}";
        }
    }

    /// <summary>
    /// LCRメータのモニタ値（:MONI? の応答）
    /// </summary>
    class DataLcrMoni
    {
        /// <summary>計測器の応答</summary>
        public string OrgAsciiResponse { get; set; } = "";
        /// <summary>電圧モニタ値[V]</summary>
        public double Vmoni { get; set; }
        /// <summary>電圧モニタ値文字列</summary>
        public string VmoniStr { get; set; } = "";
        /// <summary>電流モニタ値[A]</summary>
        public double Imoni { get; set; }
        /// <summary>電流モニタ値文字列</summary>
        public string ImoniStr { get; set; } = "";

        /// <summary>
        /// コピー操作
        /// </summary>
        public void Copy(DataLcrMoni src)
        {
            // Copies every field, including the raw response text.
            OrgAsciiResponse = src.OrgAsciiResponse;
            Vmoni = src.Vmoni;
            VmoniStr = src.VmoniStr;
            Imoni = src.Imoni;
            ImoniStr = src.ImoniStr;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            // Only the string forms are joined, voltage first and then current.
            return $"{VmoniStr},{ImoniStr}";
        }
    }
}
