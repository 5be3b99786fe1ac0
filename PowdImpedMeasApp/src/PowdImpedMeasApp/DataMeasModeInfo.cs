/*
 * Holds the selected measurement mode and tells listeners through Event_UpdateSaveDirView whenever
 * the mode is assigned. ReloadMeasMode re-sends the property notification without changing the
 * value, for bindings that must re-read it after manual entry.
 */
using DS.Helper;
using System;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// Dataset 測定条件
    /// </summary>
    public class DataMeasModeInfo : DataCommon< DataMeasModeInfo>
    {
        #region / Memver 
        /// <summary>
        /// 測定モード
        /// </summary>
        private E_MEAS_MODE m_measMode;
        #endregion

        #region / Event / Proeprty

        /// <summary>
        /// 測定モード
        /// </summary>
        public E_MEAS_MODE MeasMode
        {
            get { return m_measMode; }
            set
            {
                // The event fires on every assignment, including from Initialize and Copy. During
                // construction no handler can be attached yet, so ?. skips it.
                SetProperty(ref m_measMode, value);
                Event_UpdateSaveDirView?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 測定モード手入力時の、DataBindの参照を更新するためのメソッド
        /// 外部から呼び出し
        /// </summary>
        public void ReloadMeasMode()
        {
            // Sends a change notification for MeasMode while its value stays the same.
            NotifyPropertyChanged(nameof(MeasMode));
        }


        /// <summary>
        /// SaveDir更新通知をおこなうイベント
        /// </summary>
        public event EventHandler<EventArgs> Event_UpdateSaveDirView;

        #endregion

        #region / Method 

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            MeasMode = E_MEAS_MODE.AC_SWEEP;
        }


        /// <summary>
        /// 複製の作成
        /// </summary>
        public override void Copy(DataMeasModeInfo src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("Argument src is null.");
            }

            // This goes through the setter, so Copy, Clone and ReadXml also raise
            // Event_UpdateSaveDirView.
            MeasMode = src.MeasMode;
        }
        #endregion

    }
}
