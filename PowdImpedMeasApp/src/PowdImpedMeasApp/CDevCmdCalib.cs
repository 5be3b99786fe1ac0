/*
 * Runs a device calibration and reports its state through a DataCalibResult. For the LCR meter,
 * Init must receive a DataCalibraton. Execute then checks the device for a calibration error,
 * starts the calibration and marks the result as running. Later Output calls poll
 * IsCalibrationFinished and CheckCalibration to turn that into a final success or failure. For
 * other devices, Execute's outcome becomes IsSuccess right away. Cancel stops an LCR calibration;
 * for any other device it reports success without doing anything. Every device call runs under a
 * lock on the device object.
 */
using DS.LogSpace;

namespace PowdImpedMeasApp
{
    using System;

    /// <summary>
    /// デバイスキャリブレーション用コマンド実装クラス。
    /// </summary>
    /// <remarks>
    /// 出力を持たないデバイスのキャリブレーション完了確認を行うための Execute 提供のため。
    /// </remarks>
    internal class CDevCmdCalib : CDevCmdBase
    {
        /// <summary>キャリブレーションデータ</summary>
        private CInductanceMeterBase.DataCalibraton m_calibData;

        /// <summary>実行結果</summary>
        private DataCalibResult m_calibResult;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="dev">コマンド実行デバイス</param>
        /// <param name="name">実装アダプタを識別するコマンド名称</param>
        public CDevCmdCalib(ILocalLog logger, IDevBase dev, string name) : base(logger, dev)
        {
            // The result carries the device number from the start, so PostProc and Output callers
            // can tell which device it belongs to.
            try
            {
                m_commandName = name;
                m_calibResult = new DataCalibResult() { DevNo = dev.DevNo };
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// コマンド利用処理の初期化
        /// </summary>
        /// <param name="inData">生成引数。IN/OUTデータを使用しない場合はnull。サブクラスで別の型を受け入れていないならデフォルト値を指定しても失敗する。サブクラス側で調整する。</param>
        /// <returns>初期化の結果。使用できないなら失敗（false)。</returns>
        public override bool Init(object inData = null, CDevCommandInfo info = null)
        {
            try
            {
                // Only the LCR meter needs calibration data. For other devices m_calibData is
                // never assigned here and reaches m_dev.Calibration as null.
                if (DeviceNo == E_DEVTYP_NO.DNO_LCR_MET)
                {
                    this.InitLcr(inData);
                }
                this.m_commandInfo = info;
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 初期化共通処理LCR（IN）
        /// </summary>
        /// <param name="inData"></param>
        private void InitLcr(object inData)
        {
            // Null or any other type throws, so an LCR command cannot be initialised without
            // calibration data.
            if (!(inData is CInductanceMeterBase.DataCalibraton param))
            {
                throw new ArgumentNullException("Argument inData is NULL.");
            }
            m_calibData = param;
        }

        /// <summary>
        /// アダプタがサポートするコマンド処理
        /// </summary>
        /// <returns>コマンド実行結果</returns>
        public override bool Execute()
        {
            try
            {
                // Calibration records its own errors through SetErr, so only a log line is added
                // here.
                var result = this.Calibration();
                if (!result)
                {
                    m_wlog.LogErr("Failed device calibration command. (" + this.m_dev.Name + ")");
                }

                // Sets the running and success flags before PostProc sees the result.
                this.CheckExecRes(result);
                if (this.m_commandInfo != null)
                {
                    // PostProc receives m_calibResult, not the base m_outData.
                    this.m_commandInfo.PostProc?.Invoke(this.m_calibResult);
                }

                return result;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// キャリブレーション実行
        /// </summary>
        /// <returns>実行できたらtrue</returns>
        private bool Calibration()
        {
            try
            {
                lock (this.m_dev)
                {
                    if (!this.m_dev.IsConnect)
                    {
                        this.SetErr(E_DEV_CMD_ERR.ERR_NOT_CONN);
                        return false;
                    }

                    if (DeviceNo == E_DEVTYP_NO.DNO_LCR_MET)
                    {
                        if (this.m_dev is CInductanceMeterBase device)
                        {
                            // Here only the error flag matters: whether the calibration has
                            // finished is ignored, and a device error stops the command before a
                            // new calibration is started.
                            device.IsCalibrationFinished(out var isErr);
                            if (isErr)
                            {
                                this.m_wlog.LogErr($"Failed check calibration finished. (dev:{device.Name}, dtl:{device.LastErrCode})");
                                this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_CHECK_CALIB);
                                return false;
                            }
                        }
                    }

                    // For the LCR meter a true return means the calibration was started, and its
                    // outcome is checked later in CheckCalib.
                    if (!this.m_dev.Calibration(this.m_calibData))
                    {
                        this.m_wlog.LogErr($"Failed calibration error. (dev:{this.m_dev.Name}, dtl:{this.m_dev.LastErrCode})");
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_CALIB);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                // Records an internal error before rethrowing, so GetLastErr still shows the
                // failure after the exception.
                this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                throw;
            }
        }

        /// <summary>
        /// 実行済みか設定する。
        /// </summary>
        /// <param name="isExec">実行済みならtrue</param>
        private void CheckExecRes(bool isExec)
        {
            // For the LCR meter a started calibration is reported as running and not yet
            // successful; for example, Execute returning true gives IsRunning true and IsSuccess
            // false. For other devices, true gives IsSuccess true and IsRunning false.
            if (this.DeviceNo == E_DEVTYP_NO.DNO_LCR_MET)
            {
                this.m_calibResult.IsSuccess = false;
                this.m_calibResult.IsRunning = isExec;
            }
            else
            {
                this.m_calibResult.IsSuccess = isExec;
                this.m_calibResult.IsRunning = false;
            }
        }

        /// <summary>
        /// 出力情報取得
        /// </summary>
        /// <returns>出力情報</returns>
        public override IDataDevOutput Output()
        {
            try
            {
                if (DeviceNo == E_DEVTYP_NO.DNO_LCR_MET)
                {
                    // A false CheckCalib means a wrong device type or a device error, so the
                    // result is forced to not running and not successful.
                    if (!this.CheckCalib())
                    {
                        this.m_calibResult.IsRunning = false;
                        this.m_calibResult.IsSuccess = false;
                    }
                }
                return m_calibResult;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// キャリブレーションの正常確認
        /// </summary>
        /// <returns></returns>
        private bool CheckCalib()
        {
            try
            {
                // LCR commands rely on the device being a CInductanceMeterBase, because only that
                // type exposes the finish check and the result check.
                if (!(this.m_dev is CInductanceMeterBase device))
                {
                    m_wlog.LogErr("Inernal error not mismatch device LCR.");
                    this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                    return false;
                }

                lock (device)
                {
                    // The lock keeps the finish check and the result read together, so no other
                    // command can talk to the device in between.
                    var result = device.IsCalibrationFinished(out var isErr);
                    if (isErr)
                    {
                        this.m_wlog.LogErr($"Failed check calibration finished. (dev:{device.Name}, dtl:{device.LastErrCode})");
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_CHECK_CALIB);
                        return false;
                    }

                    // While the device reports the calibration as unfinished, the result stays
                    // running and unsuccessful, and later Output calls poll again.
                    if (!result)
                    {
                        this.m_calibResult.IsRunning = true;
                        this.m_calibResult.IsSuccess = false;
                    }
                    else
                    {
                        this.m_calibResult.IsRunning = false;

                        // Once the calibration has finished, CheckCalibration decides success. A
                        // cancelled calibration is logged as information instead of as an error,
                        // but it is still recorded as a result error.
                        var res = device.CheckCalibration(this.m_calibData, out var kind);
                        if (!res)
                        {
                            if (device.IsCancelCalibration)
                            {
                                this.m_wlog.LogInf($"Canceled calibration. (dev:{device.Name}, dtl:{device.LastErrCode}, calib err:{kind})");
                            }
                            else
                            {
                                this.m_wlog.LogErr($"Calibration result is NG. (dev:{device.Name}, dtl:{device.LastErrCode}, calib err:{kind})");
                            }
                            this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_CALIB_RESULT);
                        }
                        this.m_calibResult.IsSuccess = res;
                    }
                }

                // Returns true even when the calibration result is NG; false is kept for failures
                // where the result could not be checked.
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// キャリブレーションをキャンセルする。
        /// </summary>
        /// <returns>true=成功</returns>
        public bool Cancel()
        {
            // Only the LCR meter has a calibration that can be cancelled, so any other device
            // reports success without a device call.
            if (DeviceNo != E_DEVTYP_NO.DNO_LCR_MET) return true;

            return this.CancelCore();
        }

        /// <summary>
        /// キャリブレーションキャンセル処理
        /// </summary>
        private bool CancelCore()
        {
            try
            {
                if (!(this.m_dev is CInductanceMeterBase device))
                {
                    m_wlog.LogErr("Inernal error not mismatch device LCR.");
                    this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                    return false;
                }

                lock (device)
                {
                    // Passes the same calibration data that Init stored for this command.
                    if (!device.CancelCalibration(m_calibData))
                    {
                        m_wlog.LogErr($"Failed cancel calibration. (dev:{this.m_dev.Name}, dtl:{this.m_dev.LastErrCode})");
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_CANCEL_CALIB);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                // Records an internal error before rethrowing, as Calibration does.
                throw;
            }
        }
    }
}
