/*
 * Describes one connected instrument by its port and the identity fields from its *IDN? reply,
 * plus a slot for model-specific data. OptionObject is marked XmlIgnore, so XML serialization
 * writes only the string fields and the slot is not restored on load.
 */
using System.Xml.Serialization;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイス情報（ポートと *IDN? の応答）
    /// </summary>
    public class DataDevInfo : DataCommon<DataDevInfo>
    {
        #region プロパティ
        /// <summary>ポート名</summary>
        public string Port { get; set; }
        /// <summary>メーカー</summary>
        public string Maker { get; set; }
        /// <summary>機種名</summary>
        public string DtlName { get; set; }
        /// <summary>シリアル番号</summary>
        public string SerialNo { get; set; }
        /// <summary>バージョン</summary>
        public string Version { get; set; }
        /// <summary>機種固有情報（DataLcrType / DataRmType）</summary>
        [XmlIgnore]
        public object OptionObject { get; set; }
        #endregion

        #region 構築
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataDevInfo()
        {
        }

        /// <summary>
        /// コンストラクタ（コピー）
        /// </summary>
        public DataDevInfo(DataDevInfo src) : base(src)
        {
        }
        #endregion

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Port = "";
            Maker = "";
            DtlName = "";
            SerialNo = "";
            Version = "";
            OptionObject = null;
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataDevInfo src)
        {
            Port = src.Port;
            Maker = src.Maker;
            DtlName = src.DtlName;
            SerialNo = src.SerialNo;
            Version = src.Version;
            // OptionObject is copied by reference, so both instances share the same model-specific
            // object.
            OptionObject = src.OptionObject;
        }

        /// <summary>
        /// 機種名の短縮形（型番の「-」以降の派生番号を除く）
        /// </summary>
        /// <param name="isRemoveSuffix">true:派生番号を除く</param>
        public string GetShortDtlName(bool isRemoveSuffix)
        {
            // Returns DtlName unchanged when the suffix is kept or when the name is null or empty.
            // Otherwise it cuts at the first hyphen: "AB123-01" gives "AB123", and a name with no
            // hyphen is returned whole.
            if (!isRemoveSuffix || string.IsNullOrEmpty(DtlName))
            {
                return DtlName;
            }
            int pos = DtlName.IndexOf('-');
            return pos < 0 ? DtlName : DtlName.Substring(0, pos);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            // Joins the five text fields with commas in a fixed order and leaves OptionObject out;
            // a null field becomes an empty entry.
            return $"{Port},{Maker},{DtlName},{SerialNo},{Version}";
        }
        #endregion
    }
}
