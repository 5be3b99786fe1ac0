/*
 * Opens a calibration window that works on the same devices as the measurement page: it registers
 * each device the measurement control holds into a new calibration control, binds a view model to
 * it, and routes real-time measurement values to that view model until the window closes.
 */
using System;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 校正画面（荷重・厚み・LCR開放/短絡・抵抗計ゼロアジャスト）
    /// </summary>
    public partial class CalibWindow : Window, ICloseable
    {
        /// <summary>測定制御（リアルタイム測定値の受け取りに使う）</summary>
        private readonly CCtrlMeas m_ctrlMeas;

        /// <summary>リアルタイム測定値の受け取り処理</summary>
        private readonly Action<CDevCmdBase.DataOutput> m_measPostProc;

        /// <summary>
        /// コンストラクタ（測定ページと同じ装置で校正する）
        /// </summary>
        /// <param name="ctrlMeas">測定ページの測定制御</param>
        internal CalibWindow(CCtrlMeas ctrlMeas)
        {
            InitializeComponent();

            var ctrlCalib = new CCtrlCalib(App.LogManager.App);
            // Only device numbers that are keys of the name table are tried, and a number for
            // which the measurement control returns null is skipped rather than registered.
            foreach (E_DEVTYP_NO devNo in CGDefine.DevNoToNameTbl.Keys)
            {
                IDevBase dev = ctrlMeas.GetDevice(devNo);
                if (dev != null)
                {
                    ctrlCalib.ResisterDevice(dev);
                }
            }

            var viewModel = new CCalibViewModel(ctrlCalib) { MeasMode = App.PageMeasSetting.ModeInfo.MeasMode };
            DataContext = viewModel;

            m_ctrlMeas = ctrlMeas;
            // The delegate is kept in a field so OnClosed can pass back the same instance that was
            // registered here.
            m_measPostProc = viewModel.MeasPostProc;
            m_ctrlMeas.SetRealTimeParam(m_measPostProc);
        }

        /// <summary>
        /// 閉じたらリアルタイム測定値の受け取りをやめる
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Undoes the SetRealTimeParam registration made in the constructor, before the base
            // close handling runs.
            m_ctrlMeas.ResetRealTimeCallback(m_measPostProc);
            base.OnClosed(e);
        }
    }
}
