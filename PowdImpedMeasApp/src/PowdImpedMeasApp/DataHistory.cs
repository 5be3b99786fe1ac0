/*
 * Holds one history entry: a timestamp, a sample name, load and displacement values kept as
 * preformatted strings, and a load unit. Every property is assigned through SetProperty of the
 * notification base. Initialize clears all fields, Copy takes all five, and ToString builds the
 * one-line text for the entry. DataMonitor keeps these entries in its HistList and copies them one
 * by one.
 */
using DS.Helper;
using System;
using System.Linq;
using System.Text;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// 履歴データ
    /// </summary>
    public class DataHistory : DataCommon< DataHistory>
    {
        #region / Member

        /// <summary>
        /// Timestamp of the entry. Only its month, day and time appear in ToString.
        /// </summary>
        private DateTime m_date;
        /// <summary>
        /// 試料名
        /// </summary>
        private string m_matName;
        /// <summary>
        /// 荷重値
        /// </summary>
        private string m_valuePress;
        /// <summary>
        /// 単位ラベル情報
        /// </summary>
        private E_UNIT_OF_WAIT m_eUnitWait;
        /// <summary>
        /// 変位Display値
        /// </summary>
        private string m_valueDisp;
        #endregion

        #region / Proeprty
        /// <summary>
        /// ログ日時
        /// </summary>
        public DateTime Date
        {
            get { return m_date; }
            set { SetProperty(ref m_date, value); }
        }
        /// <summary>
        /// 試料名
        /// </summary>
        public string MatName
        {
            get { return m_matName; }
            set { SetProperty(ref m_matName, value); }
        }

        /// <summary>
        /// 荷重値
        /// </summary>
        public string ValuePress
        {
            get { return m_valuePress; }
            set { SetProperty(ref m_valuePress, value); }
        }
        /// <summary>
        /// 単位ラベル情報
        /// </summary>
        public E_UNIT_OF_WAIT EUnitWait
        {
            get { return m_eUnitWait; }
            set { SetProperty(ref m_eUnitWait, value); }
        }
        /// <summary>
        /// 変位Display値
        /// </summary>
        public string ValueDisp
        {
            get { return m_valueDisp; }
            set { SetProperty(ref m_valueDisp, value); }
        }
        #endregion

        #region / Method 
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // default gives DateTime.MinValue.
            Date = default;
            MatName = "";
            ValuePress = "";
            // UNIT_N matches the unit DataMonitor.Initialize uses.
            EUnitWait = E_UNIT_OF_WAIT.UNIT_N;
            ValueDisp = "";
        }


        /// <summary>
        /// 文字列
        /// </summary>
        public override string ToString()
        {
            StringBuilder strbRet = new StringBuilder();
            // The format drops the year and uses a 24-hour clock. EUnitWait is not part of the
            // text.
            strbRet.Append(Date.ToString("MM-dd HH:mm:ss"));
            strbRet.Append(" ");
            // A null prints as empty text. The result is the time and one space, then name, load
            // and displacement separated by two spaces each.
            strbRet.Append(MatName ?? "");
            strbRet.Append("  ");
            strbRet.Append(ValuePress ?? "");
            strbRet.Append("  ");
            strbRet.Append(ValueDisp ?? "");
            return strbRet.ToString();
        }


        /// <summary>
        /// 複製の作成
        /// </summary>
        public override void Copy(DataHistory src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("Argument src is null.");
            }

            // All five fields are copied, so a Clone of an entry holds the same values as its
            // source.
            Date = src.Date;
            MatName = src.MatName;
            ValuePress = src.ValuePress;
            EUnitWait = src.EUnitWait;
            ValueDisp = src.ValueDisp;
        }
        #endregion
    }
}
