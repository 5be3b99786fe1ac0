/*
 * Holds the control thread's measurement state: start time, period, count and acquisition time,
 * plus the last completed reading from each of the display, pressure, LCR and resistance devices.
 * Every property getter and setter takes the single m_lockCtrl lock. Clear, Copy and ToString hold
 * that same lock across all their steps, and their nested property calls re-enter it, which
 * Monitor allows on the same thread. The constructor creates the four device objects, and Copy and
 * Clear overwrite them in place rather than replacing them, so a Clone has device objects of its
 * own. IsSetMeasData and IsSetAll report whether enough has been filled in to use.
 */
using DS.Tools;
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// [コントロールスレッド] 測定データクラス
    /// </summary>
    /// <remarks>
    /// スレッド間の排他を実装する
    /// </remarks>
    class DataCtrlMeas : ICloneable
    {
        #region "メンバー変数"

        /// <summary>
        /// 測定開始時刻
        /// </summary>
        private DateTime m_startTime = DateTime.MinValue;
        /// <summary>
        /// 測定周期[m秒]
        /// </summary>
        private uint m_measPeriodM = 1;
        /// <summary>
        /// 測定回数
        /// </summary>
        private int m_numberOfTimes;
        /// <summary>
        /// 取得時刻
        /// </summary>
        private DateTime m_getTime = DateTime.MinValue;
        /// <summary>
        /// 測定が最後に完了した取得データ_表示装置
        /// </summary>
        private DataMeasDispMeter m_dispData;
        /// <summary>
        /// 測定が最後に完了した取得データ_圧力計
        /// </summary>
        private DataMeasPressMeter m_pressData;
        /// <summary>
        /// 測定が最後に完了した取得データ_LCRメータ
        /// </summary>
        private DataMeasLCR m_lcrData;
        /// <summary>
        /// 測定が最後に完了した取得データ_抵抗計
        /// </summary>
        private DataMeasResist m_resistData;

        /// <summary>
        /// One lock shared by every property and by Clear, Copy and ToString. For the device
        /// properties it guards only the references: once a getter returns a device object, that
        /// object's own members are read and written outside this lock.
        /// </summary>
        private Object m_lockCtrl = new object();

        #endregion "メンバー変数"

        #region "プロパティ"
        /// <summary>
        /// 測定開始時刻
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_startTime;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_startTime = value;
                }
            }
        }
        /// <summary>
        /// 測定周期[m秒]
        /// </summary>
        public uint MeasPeriodM
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_measPeriodM;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_measPeriodM = value;
                }
            }
        }
        /// <summary>
        /// 測定回数
        /// </summary>
        public int NumberOfTimes
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_numberOfTimes;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_numberOfTimes = value;
                }
            }
        }
        /// <summary>
        /// 取得時刻
        /// </summary>
        public DateTime Time
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_getTime;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_getTime = value;
                }
            }
        }
        /// <summary>
        /// 測定が最後に完了した取得データ_表示装置
        /// </summary>
        public DataMeasDispMeter DispData
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_dispData;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_dispData = value;
                }
            }
        }
        /// <summary>
        /// 測定が最後に完了した取得データ_圧力計
        /// </summary>
        public DataMeasPressMeter PressData
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_pressData;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_pressData = value;
                }
            }
        }
        /// <summary>
        /// 測定が最後に完了した取得データ_LCRメータ
        /// </summary>
        public DataMeasLCR LcrData
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_lcrData;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_lcrData = value;
                }
            }
        }
        /// <summary>
        /// 測定が最後に完了した取得データ_抵抗計
        /// </summary>
        public DataMeasResist ResistData
        {
            get
            {
                lock (m_lockCtrl)
                {
                    return m_resistData;
                }
            }
            set
            {
                lock (m_lockCtrl)
                {
                    m_resistData = value;
                }
            }
        }
        #endregion "プロパティ"

        #region 構築/消滅

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataCtrlMeas()
        {
            // Each device slot gets its own object so that Copy and Clear, which call into them,
            // find no null right after construction.
            DispData = new DataMeasDispMeter();
            PressData = new DataMeasPressMeter();
            LcrData = new DataMeasLCR();
            ResistData = new DataMeasResist();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataCtrlMeas(DataCtrlMeas src)
        : this()
        {
            // This runs after this() has created the device objects, since Copy writes into them.
            // src must not be null.
            Copy(src);
        }

        /// <summary>
        /// 内容を文字列に変換
        /// </summary>
        public override string ToString()
        {
            // Holding the lock across all eight reads stops this instance's fields from changing
            // partway through. Each property re-enters the same lock.
            lock (m_lockCtrl)
            {
                return
                     $"{nameof(StartTime)}={StartTime}, "
                    + $"{nameof(MeasPeriodM)}={MeasPeriodM}, "
                    + $"{nameof(NumberOfTimes)}={NumberOfTimes}, "
                    + $"{nameof(Time)}={Time}, "
                    + $"{nameof(DispData)}={DispData}, "
                    + $"{nameof(PressData)}={PressData}, "
                    + $"{nameof(LcrData)}={LcrData}, "
                    + $"{nameof(ResistData)}={ResistData}";
            }
        }

        #endregion 構築/消滅

        #region publicメソッド

        /// <summary>
        /// 初期化
        /// </summary>
        public void Clear()
        {
            // Taking the lock once makes the whole reset a single step for other threads, and the
            // property setters re-enter it. MeasPeriodM becomes 0 here, while a new instance
            // starts at 1.
            lock (m_lockCtrl)
            {
                StartTime = DateTime.MinValue;
                MeasPeriodM = 0;
                NumberOfTimes = 0;
                Time = DateTime.MinValue;
                // The device objects are reset in place, so references that other code already
                // holds see the cleared values.
                DispData.Clear();
                PressData.Clear();
                LcrData.Clear();
                ResistData.Clear();
            }
        }

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy(DataCtrlMeas src)
        {
            // Only this instance's lock is held for the whole copy. Each read of a src property
            // takes src's own lock separately.
            lock (m_lockCtrl)
            {
                StartTime = src.StartTime;
                MeasPeriodM = src.MeasPeriodM;
                NumberOfTimes = src.NumberOfTimes;
                Time = src.Time;
                // Device data is copied member by member into this object's existing device
                // instances, so this object keeps its own device objects after Copy.
                DispData.Copy(src.DispData);
                PressData.Copy(src.PressData);
                LcrData.Copy(src.LcrData);
                ResistData.Copy(src.ResistData);
            }
        }

        /// <summary>
        /// クローン
        /// </summary>
        /// <returns>インスタンス</returns>
        public Object Clone()
        {
            // The new instance already has fresh device objects from the constructor, so Copy
            // fills them instead of sharing this instance's ones.
            var work = new DataCtrlMeas();
            work.Copy(this);
            return work;
        }

        /// <summary>
        /// 測定データ設定済みの確認
        /// </summary>
        public bool IsSetMeasData()
        {
            // These null checks only guard the IsSet calls below. Display and pressure are both
            // required, while LCR and resistance may each be absent as long as one of them
            // remains.
            if (DispData == null ||
                PressData == null ||
                (LcrData == null && ResistData == null))
            {
                return false;
            }
            // The data is valid when display and pressure are set and at least one of LCR or
            // resistance is set. Example: display set, pressure set, LCR unset and resistance set
            // gives true; if resistance is also unset, the result is false.
            if (!DispData.IsSet() ||
                !PressData.IsSet() ||
                ((LcrData == null || !LcrData.IsSet()) && (ResistData == null || !ResistData.IsSet())))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 設定済みの確認
        /// </summary>
        public bool IsSetAll()
        {
            if (!IsSetMeasData())
            {
                return false;
            }
            // DateTime.MinValue is the unset marker for both times. It matches the initial field
            // values and what Clear writes.
            if (StartTime == DateTime.MinValue ||
                Time == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }

        #endregion publicメソッド
    }
}
