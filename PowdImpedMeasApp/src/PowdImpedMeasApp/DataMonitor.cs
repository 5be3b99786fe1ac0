/*
 * Holds live monitor state: the load and displacement readings, calibration switch values, the
 * load unit and a list of history entries. The numeric readings use double.MinValue as an
 * "unknown" marker. Setting ValuePress or ValueDisp rewrites the matching display string through
 * SetStrValuePress or SetStrValueDisp, which add the unit and clear or fill the error text. The
 * readings, their strings and error texts are marked XmlIgnore and are also skipped by Copy. Copy
 * takes the calibration values, the unit and a copy of each history entry.
 */
using DS.Helper;
using System;
using System.Xml.Serialization;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// Dataset モニタリング
    /// </summary>
    public class DataMonitor : DataCommon< DataMonitor>
    {
        /// <summary>
        /// double.MinValue serves as "no reading". A setter receiving exactly this value shows
        /// "---" instead of the number.
        /// </summary>
        public const double UNKNOWN_VALUE_PRESS_D = double.MinValue;
        public const string UNKNOWN_VALUE_PRESS = "---";

        public const double UNKNOWN_VALUE_DISP_D = double.MinValue;
        public const string UNKNOWN_VALUE_DISP = "---";

        /// <summary>
        /// These initializers give the unknown state before the base constructor runs Initialize,
        /// which then sets it again through the properties.
        /// </summary>
        private double m_valuePress = UNKNOWN_VALUE_PRESS_D;
        private string m_strValuePress = UNKNOWN_VALUE_PRESS + " kN";
        private string m_strErrorPress = "";

        private double m_valueDisp = UNKNOWN_VALUE_DISP_D;
        private string m_strValueDisp = UNKNOWN_VALUE_DISP + " mm";
        private string m_strErrorDisp = "";

        /// <summary>
        /// Starts as "--- mm", but Initialize sets it to "" directly. After construction it stays
        /// empty until SetStrValueDispRaw or the property is assigned.
        /// </summary>
        private string m_strValueDispRaw = UNKNOWN_VALUE_DISP + " mm";


        #region / Member

        /// <summary>
        /// 補正標準器の盤面スイッチ値(開放)
        /// </summary>
        private string m_calibrationHistoryOpen;
        /// <summary>
        /// 補正標準器の盤面スイッチ値(短絡)
        /// </summary>
        private string m_calibrationHistoryShort;

        /// <summary>
        /// 補正標準器の盤面スイッチ値(荷重収録器校正)
        /// </summary>
        private string m_calibrationHistoryLoadCell;

        /// <summary>
        /// 補正標準器の盤面スイッチ値(厚み変換器校正)
        /// </summary>
        private string m_calibrationHistoryThickness;

        /// <summary>
        /// 荷重の単位
        /// </summary>
        private E_UNIT_OF_WAIT m_eUnitWait;


        #endregion

        #region / Proeprty

        /// <summary>
        /// 補正標準器の盤面スイッチ値(開放)
        /// </summary>
        public string CalibrationHistoryOpen
        {
            get { return m_calibrationHistoryOpen; }
            set { SetProperty(ref m_calibrationHistoryOpen, value); }
        }
        /// <summary>
        /// 補正標準器の盤面スイッチ値(短絡)
        /// </summary>
        public string CalibrationHistoryShort
        {
            get { return m_calibrationHistoryShort; }
            set { SetProperty(ref m_calibrationHistoryShort, value); }
        }
        /// <summary>
        /// 補正標準器の盤面スイッチ値(荷重収録器校正)
        /// </summary>
        public string CalibrationHistoryLoadCell
        {
            get { return m_calibrationHistoryLoadCell; }
            set { SetProperty(ref m_calibrationHistoryLoadCell, value); }
        }
        /// <summary>
        /// 補正標準器の盤面スイッチ値(厚み変換器校正)
        /// </summary>
        public string CalibrationHistoryThickness
        {
            get { return m_calibrationHistoryThickness; }
            set { SetProperty(ref m_calibrationHistoryThickness, value); }
        }

        /// <summary>
        /// 荷重値
        /// </summary>
        [XmlIgnore]
        public double ValuePress
        {
            get { return m_valuePress; }
            set
            {
                // The display string follows every assignment. For example, 12.5 with unit UNIT_PA
                // gives StrValuePress "12.5 MPa" and clears StrErrorPress.
                SetProperty(ref m_valuePress, value);

                if (UNKNOWN_VALUE_PRESS_D == value)
                {
                    SetStrValuePress(UNKNOWN_VALUE_PRESS, false);
                    return;
                }

                // double.ToString() uses the current culture and no fixed number of decimals.
                SetStrValuePress(value.ToString(), false);
            }
        }


        /// <summary>
        /// 荷重値の文字列
        /// </summary>
        [XmlIgnore]
        public string StrValuePress
        {
            get { return m_strValuePress; }
            set { SetProperty(ref m_strValuePress, value); }
        }

        /// <summary>
        /// 荷重値のエラー
        /// </summary>
        [XmlIgnore]
        public string StrErrorPress
        {
            get { return m_strErrorPress; }
            set { SetProperty(ref m_strErrorPress, value); }
        }


        /// <summary>
        /// 変位Display値
        /// </summary>
        [XmlIgnore]
        public double ValueDisp
        {
            get { return m_valueDisp; }
            set 
            {
                SetProperty(ref m_valueDisp, value);

                if (UNKNOWN_VALUE_DISP_D == value)
                {
                    SetStrValueDisp(UNKNOWN_VALUE_DISP, false);
                    return;
                }

                // Works like the load case, but the unit is always mm. For example, 1.2 gives "1.2
                // mm".
                SetStrValueDisp(value.ToString(), false);
            }
        }

        /// <summary>
        /// 変位Display値文字列
        /// </summary>
        [XmlIgnore]
        public string StrValueDisp
        {
            get { return m_strValueDisp; }
            set { SetProperty(ref m_strValueDisp, value); }
        }


        /// <summary>
        /// 変位値のエラー
        /// </summary>
        [XmlIgnore]
        public string StrErrorDisp
        {
            get { return m_strErrorDisp; }
            set { SetProperty(ref m_strErrorDisp, value); }
        }

        /// <summary>
        /// 変位Display値文字列（補正前）
        /// </summary>
        [XmlIgnore]
        public string StrValueDispRaw
        {
            get { return m_strValueDispRaw; }
            set { SetProperty(ref m_strValueDispRaw, value); }
        }
        /// <summary>
        /// 荷重の単位
        /// </summary>
        public E_UNIT_OF_WAIT EUnitWait
        {
            get { return m_eUnitWait; }
            set
            {
                // Only the unknown case is re-rendered here. A known ValuePress keeps its unit
                // text until ValuePress is assigned again.
                SetProperty(ref m_eUnitWait, value);

                //setStrを走らせて表示の変更を反映する。
                if (ValuePress == UNKNOWN_VALUE_PRESS_D)
                {
                    SetStrValuePress(UNKNOWN_VALUE_PRESS, false);
                }
            }
        }

        /// <summary>
        /// 変位履歴
        /// </summary>
        public CDispatchObservableCollection<DataHistory> HistList
        {
            get { return m_histList; }
            // Assigning through this setter swaps the collection instance. Copy instead clears and
            // refills the current one.
            set { SetProperty(ref m_histList, value); }
        }

        /// <summary>
        /// 変位履歴(コレクション)
        /// </summary>
        CDispatchObservableCollection<DataHistory> m_histList = new CDispatchObservableCollection<DataHistory>();
        #endregion

        #region / Method 

        /// <summary>
        /// 初期化
        /// </summary>
        public DataMonitor():base()
        {
        }


        /// <summary>
        /// 荷重値の文字列を設定する
        /// </summary>
        public void SetStrValuePress(string value, bool isError = false)
        {
            // A null or empty text recurses with "---", which is not empty, so recursion ends
            // after one extra level. The result is "--- kN" or "--- MPa", and isError drops to
            // false.
            if (string.IsNullOrEmpty(value))
            {
                SetStrValuePress(UNKNOWN_VALUE_PRESS);
                return;
            }

            // Any unit other than UNIT_PA is shown as kN, UNIT_N included.
            string strUnit = "kN";
            if (EUnitWait == E_UNIT_OF_WAIT.UNIT_PA)
            {
                strUnit = "MPa";
            }

            // In the error case the given text moves to StrErrorPress and the display keeps only
            // the unit. For example, "timeout" with kN gives "--- kN" and StrErrorPress "timeout".
            if (isError)
            {
                StrValuePress = "--- " + strUnit;//全てエラー文字列のプロパティ変更の後に実行する必要がある。
                StrErrorPress = value; //全てエラー文字列のプロパティ変更の前に実行する必要がある。
            }
            else
            {
                StrErrorPress = "";
                StrValuePress = value + " " + strUnit;//プロパティ変更の前に実行する必要がある。
            }
        }

        /// <summary>
        /// 変位の文字列を設定する
        /// </summary>
        public void SetStrValueDisp(string value, bool isError = false)
        {
            // Empty input is handled the same way as for the load text. The displacement unit is
            // always mm.
            if (string.IsNullOrEmpty(value))
            {
                SetStrValueDisp(UNKNOWN_VALUE_DISP);
                return;
            }

            if (isError)
            {
                StrValueDisp = "--- mm";
                StrErrorDisp = value;
            }
            else
            {
                StrErrorDisp = "";
                StrValueDisp = value + " mm";
            }
        }

        /// <summary>
        /// 変位の文字列(補正前)を設定する
        /// </summary>
        public void SetStrValueDispRaw(string value, bool isError = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                SetStrValueDispRaw(UNKNOWN_VALUE_DISP);
                return;
            }

            // Unlike the other two setters, the error case here stores the error text nowhere. It
            // only shows "--- mm".
            if (isError)
            {
                StrValueDispRaw = UNKNOWN_VALUE_DISP + " mm";
            }
            else
            {
                StrValueDispRaw = value + " mm";
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            CalibrationHistoryOpen = "";
            CalibrationHistoryShort = "";
            CalibrationHistoryLoadCell = "";
            CalibrationHistoryThickness = "";

            // Assigning the marker runs SetStrValuePress with the unit current at that moment. The
            // EUnitWait assignment below re-renders it, so the final text is "--- kN".
            ValuePress = UNKNOWN_VALUE_PRESS_D;
            StrErrorPress = "";
            ValueDisp = UNKNOWN_VALUE_DISP_D;
            StrErrorDisp = "";
            StrValueDispRaw = "";

            EUnitWait = E_UNIT_OF_WAIT.UNIT_N;

            // This replaces the collection, so handlers attached to the old list no longer see
            // changes.
            HistList = new CDispatchObservableCollection<DataHistory>();
        }

        /// <summary>
        /// 複製の作成
        /// </summary>
        public override void Copy(DataMonitor src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("Argument src is null.");
            }

            // Readings, their display strings and error texts are not copied and keep this
            // instance's current values.
            CalibrationHistoryOpen = src.CalibrationHistoryOpen;
            CalibrationHistoryShort = src.CalibrationHistoryShort;
            CalibrationHistoryLoadCell = src.CalibrationHistoryLoadCell;
            CalibrationHistoryThickness = src.CalibrationHistoryThickness;

            // This goes through the setter. If this instance's ValuePress is unknown,
            // StrValuePress is re-rendered with the copied unit.
            EUnitWait = src.EUnitWait;


            // The existing collection is cleared and refilled, so views bound to HistList keep the
            // same instance. Each entry is a new DataHistory, so later edits to the src entries do
            // not affect these.
            HistList.Clear();
            for (int i = 0; i < src.HistList.Count; ++i)
            {
                DataHistory data = new DataHistory();
                data.Copy(src.HistList[i]);
                HistList.Add(data);
            }
        }

        #endregion

    }
}
