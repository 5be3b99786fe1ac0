/*
 * Describes one LCR meter model: its settings file path, name, search key, allowed frequency span,
 * the list of measurement ranges as name/value pairs, the accepted cable codes, and whether short
 * correction is cancelled when open correction fails. The range list links models together:
 * ConvertRange looks up a value's name in another model's list, then finds the value for that name
 * in this one, while GetRangeValue and GetRangeName each do a single lookup. ConvertFrequency
 * clamps a frequency setting into this model's span, and ConvertCableLength falls back to a
 * default when a cable code is not listed. Property setters raise change notification through the
 * DataCommon base.
 */
using DS.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCRメータのレンジ情報(アイテム)
    /// </summary>
    public class DataLcrTypeRangeItem : DataCommon<DataLcrTypeRangeItem>
    {
        private string m_value = "";
        private string m_name = "";

        #region プロパティ

        /// <summary>
        /// レンジ(値)
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Notification is raised on every assignment, including one that leaves the value
                // unchanged.
                m_value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// レンジ(名前)
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Value = "";
            Name = "";
        }
        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        /// <param name="src">コピー</param>
        public override void Copy(DataLcrTypeRangeItem src)
        {
            // This is a plain string copy. src must not be null.
            Value = src.Value;
            Name = src.Name;
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// LCRメータの機種に依存する情報クラス
    /// </summary>
    public class DataLcrType : DataCommon<DataLcrType>
    {
        private bool m_isCancelCalib;                                               //開放補正に失敗したとき、ショート補正の中止を行う。
        private string m_filePath = "file";                                         //設定ファイルパス
        private string m_name = "name";                                             //機種名
        private string m_searchKey = "key";                                         //機種検索キー
        /// <summary>
        /// FreqMin and FreqMax start as fresh objects so that Initialize and Copy can write into
        /// them in place.
        /// </summary>
        private DataExpansionDouble m_freqMin = new DataExpansionDouble();//周波数最小値
        private DataExpansionDouble m_freqMax = new DataExpansionDouble();//周波数最大値
        /// <summary>
        /// Copy and Initialize replace this collection with a new one, so a collection reference
        /// taken earlier stops tracking this object after either call.
        /// </summary>
        private ObservableCollection<DataLcrTypeRangeItem> m_ranges = new ObservableCollection<DataLcrTypeRangeItem>();//レンジ情報
        private ObservableCollection<string> m_cables = new ObservableCollection<string>();    //高確度４下専用ケーブル情報

        public DataLcrType()
        {
        }
        public DataLcrType(DataLcrType src)
        {
            // A null src leaves the field defaults in place ("file", "name", "key" and empty
            // lists) instead of throwing.
            if (src == null) return;
            Copy(src);
        }
        #region プロパティ

        /// <summary>
        /// 設定ファイルパス
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
            set
            {
                m_filePath = value;
                NotifyPropertyChanged(nameof(FilePath));
            }
        }

        /// <summary>
        /// 機種名
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// 機種検索キー
        /// </summary>
        public string SearchKey
        {
            get
            {
                return m_searchKey;
            }
            set
            {
                m_searchKey = value;
                NotifyPropertyChanged(nameof(SearchKey));
            }
        }

        /// <summary>
        /// 周波数最小値
        /// </summary>
        public DataExpansionDouble FreqMin
        {
            get
            {
                return m_freqMin;
            }
            set
            {
                m_freqMin = value;
                NotifyPropertyChanged(nameof(FreqMin));
            }
        }


        /// <summary>
        /// 周波数最大値
        /// </summary>
        public DataExpansionDouble FreqMax
        {
            get
            {
                return m_freqMax;
            }
            set
            {
                m_freqMax = value;
                NotifyPropertyChanged(nameof(FreqMax));
            }
        }

        /// <summary>
        /// レンジ情報
        /// </summary>
        public ObservableCollection<DataLcrTypeRangeItem> Ranges
        {
            get
            {
                return m_ranges;
            }
            set
            {
                m_ranges = value;
                NotifyPropertyChanged(nameof(Ranges));
            }
        }

        /// <summary>
        /// 高確度４下専用ケーブル情報
        /// </summary>
        public ObservableCollection<string> Cabels
        {
            get
            {
                return m_cables;
            }
            set
            {
                m_cables = value;
                NotifyPropertyChanged(nameof(Cabels));
            }
        }

        /// <summary>
        /// 開放補正に失敗したとき、ショート補正の中止フラグ
        /// </summary>
        public bool IsCalibCancel
        {
            get { return m_isCancelCalib; }
            set
            {
                m_isCancelCalib = value;
                NotifyPropertyChanged(nameof(IsCalibCancel));
            }
        }
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            FilePath = "";
            Name = "";
            SearchKey = "";
            // The frequency bounds are re-initialised in place from the application's sweep start
            // and stop defaults, so the same FreqMin and FreqMax objects stay attached.
            FreqMin.Initialize(App.AppIni.MeasSettingDefault_Sweep_StartFrequency, double.MinValue, double.MaxValue, 0.1, "0.0000E+00", false);
            FreqMax.Initialize(App.AppIni.MeasSettingDefault_Sweep_StopFrequency, double.MinValue, double.MaxValue, 0.1, "0.0000E+00", false);
            // New collections are assigned rather than clearing the old ones, so earlier holders
            // of the old lists keep their contents. The setters raise notification for the swap.
            Ranges = new ObservableCollection<DataLcrTypeRangeItem>();
            Cabels = new ObservableCollection<string>();
            IsCalibCancel = true;
        }

        /// <summary>
        /// 機種情報設定済み確認用
        /// </summary>
        private void SetTest()
        {
            FilePath = "FILE";
            Name = "Name";
            SearchKey = "Key";
            FreqMin.Value = 4;
            FreqMax.Value = 60000;
            Ranges.Add(new DataLcrTypeRangeItem { Name = "100mΩ", Value = "1" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "1Ω", Value = "2" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "10Ω", Value = "3" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "300Ω", Value = "4" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "1kΩ", Value = "5" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "3kΩ", Value = "6" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "10kΩ", Value = "7" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "30kΩ", Value = "8" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "100kΩ", Value = "9" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "1MΩ", Value = "10" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "10MΩ", Value = "11" });
            Ranges.Add(new DataLcrTypeRangeItem { Name = "100MΩ", Value = "12" });
            Cabels.Add("0");
            Cabels.Add("1");
            Cabels.Add("2");
            Cabels.Add("4");
            IsCalibCancel = true;
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        /// <param name="src">コピー</param>
        public override void Copy(DataLcrType src)
        {
            FilePath = src.FilePath;
            Name = src.Name;
            SearchKey = src.SearchKey;
            // The frequency bounds are copied into the existing objects rather than shared with
            // src.
            FreqMin.Copy(src.FreqMin);
            FreqMax.Copy(src.FreqMax);
            // The new collection holds the same DataLcrTypeRangeItem references as src, so editing
            // an item's Name or Value through either object changes both. Only list membership is
            // independent.
            Ranges = new ObservableCollection<DataLcrTypeRangeItem>(src.Ranges);
            // Cable codes are strings, so this copy does not depend on src afterwards.
            Cabels = new ObservableCollection<string>(src.Cabels);
            IsCalibCancel = src.IsCalibCancel;
        }
        #endregion 公開メソッド

        /// <summary>
        /// 周波数設定値をLCR周波数設定値に変換
        /// </summary>
        /// <param name="target">LCR周波数設定値の対象格納先</param>
        public bool ConvertFrequency(DataExpansionDouble target)
        {
            bool isChanged = false;
            // The allowed span is rebuilt from the current FreqMin and FreqMax values on each
            // call, and the target's own limits are overwritten with it before the check.
            CRangeValue<double> rangeChecker = new CRangeValue<double>(FreqMin.Value, FreqMax.Value);
            target.MinValue = rangeChecker.Min;
            target.MaxValue = rangeChecker.Max;
            // The InRange result is read by its sign: negative clamps the value to the minimum,
            // positive clamps it to the maximum, and zero leaves it unchanged. Example: if InRange
            // reports positive for 100000 against a span of 4 to 60000, the target becomes 60000
            // and the method returns true.
            int result = rangeChecker.InRange(target.Value);
            if (result != 0)
            {
                isChanged = true;
                if (result < 0)
                {
                    target.Value = rangeChecker.Min;
                }
                if (0 < result)
                {
                    target.Value = rangeChecker.Max;
                }
            }
            // The result is true only when the target value was clamped. Updating the limits alone
            // does not count as a change.
            return isChanged;
        }

        /// <summary>
        /// レンジ情報(値)の取得
        /// </summary>
        /// <param name="rangeName">レンジ情報(名前)</param>
        /// <param name="defaultRangeValue">取得できなかったときの値(デフォルト値)</param>
        /// <param name="lcrTypeInfo">レンジ情報(値)の対象情報(null:対象を自分自身にする)</param>
        public string GetRangeValue(string rangeName, string defaultRangeValue = "1", DataLcrType lcrTypeInfo = null)
        {
            // Passing another model lets ConvertRange use this same code to look up names in a
            // different model's list.
            if (lcrTypeInfo == null)
            {
                lcrTypeInfo = this;
            }
            // A null or empty list returns the default without searching.
            if (lcrTypeInfo.Ranges == null ||
                lcrTypeInfo.Ranges.Count <= 0)
            {
                return defaultRangeValue;
            }
            string rangeValue = defaultRangeValue;
            IEnumerable<DataLcrTypeRangeItem> matchedRanges =
                lcrTypeInfo.Ranges.Where(item => item.Name == rangeName);
            if (matchedRanges.Any())
            {
                rangeValue = matchedRanges.First().Value;
            }
            return rangeValue;
        }

        /// <summary>
        /// レンジ情報(名前)の取得
        /// </summary>
        /// <param name="rangeValue">レンジ情報(値)</param>
        /// <param name="defaultRangeName">取得できなかったときの値(デフォルト値)</param>
        /// <param name="lcrTypeInfo">レンジ情報(名前)の対象情報(null:対象を自分自身にする)</param>
        public string GetRangeName(string rangeValue, string defaultRangeName = "", DataLcrType lcrTypeInfo = null)
        {
            if (lcrTypeInfo == null)
            {
                lcrTypeInfo = this;
            }
            if (lcrTypeInfo.Ranges == null ||
                lcrTypeInfo.Ranges.Count <= 0)
            {
                return defaultRangeName;
            }
            string rangeName = defaultRangeName;
            IEnumerable<DataLcrTypeRangeItem> matchedRanges =
                lcrTypeInfo.Ranges.Where(item => item.Value == rangeValue);
            if (matchedRanges.Any())
            {
                rangeName = matchedRanges.First().Name;
            }
            return rangeName;
        }

        /// <summary>
        /// レンジ情報(値)をレンジ情報(値)に変換
        /// </summary>
        /// <param name="srcInfo">変換元の機種固有情報</param>
        /// <param name="rangeValue">レンジ情報(値)</param>
        /// <param name="defaultRangeValue">取得できなかったときの値(デフォルト値)</param>
        public string ConvertRange(DataLcrType srcInfo, string rangeValue, string defaultRangeValue = "1")
        {
            // rangeValue is trimmed before matching but must not be null. A null srcInfo means the
            // lookup runs against this model.
            string rangeName = GetRangeName(rangeValue.Trim(), "", srcInfo);
            // An unknown value and an item whose Name is empty both end here with the default.
            if (string.IsNullOrEmpty(rangeName))
            {
                return defaultRangeValue;
            }
            // The shared name is then resolved in this model's list. Example: srcInfo has
            // ("10Ω","3") and this model has ("10Ω","5"), so ConvertRange(srcInfo, " 3") finds
            // "10Ω" and returns "5".
            return GetRangeValue(rangeName, defaultRangeValue, null);
        }

        /// <summary>
        /// ケーブル長情報の変換
        /// </summary>
        /// <param name="cable">ケーブル長情報</param>
        /// <param name="defaultCable">取得できなかったときの値(デフォルト値)</param>
        public string ConvertCableLength(string cable, string defaultCable = "1")
        {
            // When there is no cable list, every input maps to the default.
            if (Cabels == null ||
                Cabels.Count <= 0)
            {
                return defaultCable;
            }
            // Matching uses the trimmed text, but the untrimmed argument is returned. Example:
            // with codes "0", "1", "2" and "4", the input " 2" returns " 2" and "3" returns the
            // default "1". A null cable throws at Trim.
            if (!Cabels.Contains(cable.Trim()))
            {
                return defaultCable;
            }
            return cable;
        }
    }
}
