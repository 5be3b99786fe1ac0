/*
 * Runs one measurement per Execute call through an adapter. Init takes a CDevMeasCommandParam, and
 * its Result object becomes the output's MeasData, so whatever the adapter writes there is what
 * Output returns. The first Execute after Init also calls the device's PreMeasure. A failure
 * caused by a receive stop is logged as a stop, not as an error. SetOption can change the LCR
 * frequency in the shared Result while measurements continue.
 */
using System;
using DS.LogSpace;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイス測定用コマンド実装クラス。
    /// </summary>
    internal class CDevCmdMeas : CDevCmdBase
    {
        /// <summary>初期化入力パラメータ</summary>
        private CDevMeasCommandParam m_param;

        /// <summary>処理回数</summary>
        int m_execCount;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dev">対象デバイス</param>
        /// <param name="name">対象デバイス名称</param>
        public CDevCmdMeas(ILocalLog logger, IDevBase dev, string name) : base(logger, dev)
        {
            m_commandName = name;
        }

        /// <summary>
        /// コマンド利用処理の初期化
        /// </summary>
        /// <param name="inData">生成引数。IN/OUTデータを使用しない場合はnull。サブクラスで別の型を受け入れていないならデフォルト値を指定しても失敗する。サブクラス側で調整する。</param>
        /// <returns>初期化の結果。使用できないなら失敗（false)。</returns>
        public override bool Init(object inData = null, CDevCommandInfo info = null)
        {
            // Null or a wrong type throws before any state changes.
            if (!(inData is CDevMeasCommandParam))
            {
                throw new ArgumentNullException("Argument inData is NULL.");
            }
            m_param = (CDevMeasCommandParam)inData;
            // Output shares the caller's Result object rather than a copy, so measurement values
            // written by the adapter appear there.
            m_outData.MeasData = m_param.Result;

            m_commandInfo = info;
            // Resetting the counter makes the next Execute run PreMeasure again.
            m_execCount = 0;
            return true;
        }

        /// <summary>
        /// アダプタがサポートするコマンド処理
        /// </summary>
        /// <returns>コマンド実行結果</returns>
        public override bool Execute()
        {
            // Execute before a successful Init ends in an internal error.
            if (m_param == null)
            {
                m_outData.IsSuccess = false;
                this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                return false;
            }

            m_outData.DevNo = this.DeviceNo;

            // Meas records the detailed error; isStop only chooses between a trace line for a
            // receive stop and an error line.
            if (Meas(out bool isStop))
            {
                this.m_outData.IsSuccess = true;
            }
            else
            {
                this.m_outData.IsSuccess = false;
                if (isStop)
                {
                    m_wlog.LogTrc("Stopped device measure command. (" + this.m_dev.Name + ")");
                }
                else
                {
                    m_wlog.LogErr("Failed device measure command. (" + this.m_dev.Name + ")");
                }
            }

            if (m_commandInfo != null)
            {
                // PostProc receives m_outData on success and on failure alike.
                m_commandInfo.PostProc?.Invoke(this.m_outData);
            }

            return this.m_outData.IsSuccess;
        }

        /// <summary>
        /// 処理オプションを設定する。
        /// </summary>
        /// <param name="option">オプション</param>
        public override void SetOption(object option)
        {
            if (m_param == null)
            {
                return;
            }
            // The option must be a boxed double; any other type makes this cast throw.
            double dValue = (double)option;
            // Holds the same device lock as Meas, so the frequency cannot change in the middle of
            // a measurement.
            lock (this.m_dev)
            {
                // 複写先ではなく返却場所に設定する必要有り
                m_param.Result.LcrData.InValue.Frequency = dValue;
                m_param.Result.LcrData.InValue.IsSet = true;
            }
        }

        /// <summary>
        /// 出力情報取得
        /// </summary>
        /// <returns>出力情報</returns>
        public override IDataDevOutput Output()
        {
            return m_outData;
        }

        /// <summary>
        /// 測定実行
        /// </summary>
        /// <param name="isStop"></param>
        /// <returns></returns>
        private bool Meas(out bool isStop)
        {
            isStop = false;

            try
            {
                lock (m_dev)
                {
                    if (!m_dev.IsConnect)
                    {
                        this.SetErr(E_DEV_CMD_ERR.ERR_NOT_CONN);
                        return false;
                    }

                    // The counter is 0 only before the first successful measurement after Init, so
                    // PreMeasure runs once per Init; while PreMeasure keeps failing, the counter
                    // stays 0 and it is tried again.
                    if (m_execCount <= 0
                        && !m_dev.PreMeasure())
                    {
                        m_wlog.LogErr($"Failed pre-meas error. (dev:{m_dev.Name}, dtl:{m_dev.LastErrCode})");
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_PREMEAS);
                        return false;
                    }

                    if (!m_param.Adapter.Measure(m_param.Result))
                    {
                        // A RECV_STOP device code marks a stopped receive. The same
                        // ERR_DEVICE_MEAS error is still recorded, which lets DataOutput.CheckStop
                        // recognise the stop.
                        if (m_dev.LastErrCode == (int)CDevBase.E_ERR_CODE0.RECV_STOP)
                        {
                            m_wlog.LogWrn($"Stop receive measure. (dev:{m_dev.Name}, dtl:{m_dev.LastErrCode})");
                            isStop = true;
                        }
                        else
                        {
                            m_wlog.LogErr($"Failed meas error. (dev:{this.m_dev.Name}, dtl:{this.m_dev.LastErrCode})");
                        }
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_MEAS);
                        return false;
                    }

                    // Counts only successful measurements.
                    this.m_execCount++;
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        #region 入れ子

        /// <summary>
        /// コマンド初期化時のパラメータ情報。
        /// </summary>
        public class CDevMeasCommandParam
        {
            /// <summary>IN/OUTに流す計測結果情報</summary>
            public DataCtrlMeas Result { get; set; } = new DataCtrlMeas();
            /// <summary>型によって実行処理を変えるアダプタ</summary>
            public IDevAdapter Adapter { get; set; } = new CNonAdapter();
        }

        #endregion
    }
}
