using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 機器制御のパラメータ
    /// </summary>
    internal class CCtrlMeasDeviceParams
    {
        /// <summary>機器パラメータ設定処理</summary>
        public Action<CDevCmdBase.DataOutput> ActSetParam { get; set; }

        /// <summary>測定処理</summary>
        public Action<CDevCmdBase.DataOutput> ActMeas { get; set; }

        /// <summary>コンストラクタ</summary>
        public CCtrlMeasDeviceParams()
        {
        }
    }
}
