using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定制御のパラメータ
    /// </summary>
    internal class CCtrlMeasParams
    {
        /// <summary>測定パラメータ</summary>
        public DataMeasCondition Condition { get; set; }

        /// <summary>測定開始完了処理</summary>
        public Action<CDevCmdBase.DataOutput> ActStarted { get; set; }

        /// <summary>機器パラメータ設定処理</summary>
        public Action<CDevCmdBase.DataOutput> ActSetParams { get; set; }

        /// <summary>測定処理</summary>
        public Action<CDevCmdBase.DataOutput> ActMeass { get; set; }

        /// <summary>測定完了処理</summary>
        public Action<CDevCmdBase.DataOutput> ActFinish { get; set; }

        /// <summary>コンストラクタ</summary>
        public CCtrlMeasParams()
        {
        }
    }
}
