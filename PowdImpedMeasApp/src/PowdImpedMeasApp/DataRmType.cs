/*
 * Describes a resistance meter model: a file path, a display name, a response search key and an
 * ordered list of ranges. Each range pairs the screen name with the string sent to the instrument.
 * GetRangeValue and GetRangeName translate between the two by exact string match, taking the first
 * match. ConvertRange builds on GetRangeName and falls back to the first range, so a combo box
 * always gets a pair.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 抵抗測定機種レンジ情報
    /// </summary>
    public class DataRmTypeRangeItem : DataCommon<DataRmTypeRangeItem>
    {
        private string m_value = "";
        /// <summary> レンジの値(本体への送信文字列) </summary>
        public string Value { get => m_value; set { m_value = value; NotifyPropertyChanged(nameof(Value)); } }

        private string m_name = "";
        /// <summary> 画面での表示名 </summary>
        public string Name { get => m_name; set { m_name = value; NotifyPropertyChanged(nameof(Name)); } }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Value = "";
            Name = "";
        }
        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="src"></param>
        public override void Copy(DataRmTypeRangeItem src)
        {
            Value = src.Value;
            Name = src.Name;
        }
    }

    /// <summary>
    /// 抵抗測定機種情報
    /// </summary>
    public class DataRmType : DataCommon<DataRmType>
    {
        /// <summary>
        /// Until Initialize runs, these fields hold the placeholders "file", "name" and "key"
        /// rather than empty strings.
        /// </summary>
        private string m_filePath = "file";

        /// <summary> ファイルパス </summary>
        public string FilePath { get => m_filePath; set { m_filePath = value; NotifyPropertyChanged(nameof(FilePath)); } }

        private string m_name = "name";
        /// <summary> 機種名 </summary>
        public string Name { get => m_name; set { m_name = value; NotifyPropertyChanged(nameof(Name)); } }

        private string m_searchKey = "key";
        /// <summary> 機種取得時のレスポンス検索文字列 </summary>
        public string SearchKey { get => m_searchKey; set { m_searchKey = value; NotifyPropertyChanged(nameof(SearchKey)); } }

        private ObservableCollection<DataRmTypeRangeItem> m_ranges = new ObservableCollection<DataRmTypeRangeItem>();

        /// <summary> レンジ情報 </summary>
        public ObservableCollection<DataRmTypeRangeItem> Ranges { get => m_ranges; set { m_ranges = value; NotifyPropertyChanged(nameof(Ranges)); } }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public DataRmType()
        {

        }
        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="src"></param>
        public DataRmType(DataRmType src)
        {
            // A null source leaves a default-constructed object. Copy itself needs a non-null src.
            if (src == null) return;
            Copy(src);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            FilePath = "";
            Name = "";
            SearchKey = "";
            Ranges = new ObservableCollection<DataRmTypeRangeItem>();
        }
        /// <summary>
        /// テスト用
        /// </summary>
        public void SetTest()
        {
            FilePath = "FILE";
            Name = "Name";
            SearchKey = "Key";

            // SetTest appends without clearing Ranges, so a second call duplicates every entry.
            // The lookups below then return the first copy.
            Ranges.Add(new DataRmTypeRangeItem() { Name = "10mΩ", Value = "10.00000E-3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "100mΩ", Value = "100.0000E-3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "1Ω", Value = "1000.000E-3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "10Ω", Value = "10.00000E+0" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "100Ω", Value = "100.0000E+0" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "1kΩ", Value = "1000.000E+0" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "10kΩ", Value = "10.00000E+3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "100kΩ", Value = "100.0000E+3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "1MΩ", Value = "1000.000E+3" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "10MΩ", Value = "10.00000E+6" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "100MΩ", Value = "100.0000E+6" });
            Ranges.Add(new DataRmTypeRangeItem() { Name = "1GΩ", Value = "1000.000E+6" });

        }
        /// <summary>
        /// 機種情報のコピー
        /// </summary>
        /// <param name="src"></param>
        public override void Copy(DataRmType src)
        {
            FilePath = src.FilePath;
            Name = src.Name;
            SearchKey = src.SearchKey;
            // The collection is new, but it holds the same item objects as the source. Adding or
            // removing items is independent, while editing an item's Name or Value is seen by
            // both.
            Ranges = new ObservableCollection<DataRmTypeRangeItem>(src.Ranges);
        }
        /// <summary>
        /// 指定したレンジ名の取り扱いレンジの値を返します。
        /// </summary>
        /// <param name="rangeName"></param>
        /// <param name="defaultRangeValue">返却値が存在しなかった場合のデフォルト値</param>
        /// <param name="rmTypeInfo">別の機種として探索する場合は指定します。nullを指定した場合自身の機種情報として探索します</param>
        /// <returns>実際に取り扱っているレンジの値</returns>
        public string GetRangeValue(string rangeName, string defaultRangeValue = "", DataRmType rmTypeInfo = null)
        {
            // Passing another model runs the lookup against that model's ranges; this instance is
            // not used.
            if (rmTypeInfo == null) rmTypeInfo = this;

            if (rmTypeInfo.Ranges == null || rmTypeInfo.Ranges.Count <= 0)
            {
                return defaultRangeValue;
            }

            var ret = defaultRangeValue;
            // The comparison is an exact, case-sensitive string match. With SetTest data, "1kΩ"
            // gives "1000.000E+0", and an unknown name gives defaultRangeValue.
            var query = rmTypeInfo.Ranges.Where(item => item.Name == rangeName);
            if (query.Any())
            {
                ret = query.First().Value;
            }

            return ret;
        }
        /// <summary>
        /// 指定した取り扱いレンジの値のレンジ名を返します。
        /// </summary>
        /// <param name="rangeValue">受信した値（デバイス設定値と一致するかは呼び出し元判断）</param>
        /// <param name="defaultRangeName"></param>
        /// <param name="rmTypeInfo">別の機種として探索する場合は指定します。nullを指定した場合自身の機種情報として探索します</param>
        /// <returns></returns>
        public string GetRangeName(string rangeValue, string defaultRangeName = "", DataRmType rmTypeInfo = null)
        {
            if (rmTypeInfo == null) rmTypeInfo = this;

            if (rmTypeInfo.Ranges == null || rmTypeInfo.Ranges.Count <= 0)
            {
                return defaultRangeName;
            }

            var ret = defaultRangeName;
            // Values are compared as text, not numbers, so "1.000E+3" does not match "1000.000E+0"
            // even though they are equal in value.
            var query = rmTypeInfo.Ranges.Where(item => item.Value == rangeValue);
            if (query.Any())
            {
                ret = query.First().Name;
            }

            return ret;
        }

        /// <summary>
        /// 画面読込時にコンボ表示するレンジ情報の取得
        /// </summary>
        /// <param name="srcRangeValue"></param>
        /// <returns></returns>
        public (string value, string name) ConvertRange(string srcRangeValue)
        {
            string convName = "";

            string defValue = "";
            string defName = "";
            if(Ranges != null && 0 < Ranges.Count)
            {
                // The first range serves as the fallback. With no ranges, the fallback is an empty
                // value and an empty name.
                var range = Ranges[0];
                defValue = range.Value;
                defName = range.Name;
            }

            // The empty default lets a failed lookup be recognised below. A range whose Name is
            // empty also takes the fallback path.
            convName = GetRangeName(srcRangeValue, "", null);

            if(string.IsNullOrEmpty(convName)) //机内からの設定読込値をコンボ表示できなかったとき
            {
                // With SetTest data, an input of "999" returns ("10.00000E-3", "10mΩ"), while
                // "100.0000E+0" returns ("100.0000E+0", "100Ω").
                return (defValue, defName);
            }
            else
            {
                return (srcRangeValue, convName);
            }
        }

    }
}
