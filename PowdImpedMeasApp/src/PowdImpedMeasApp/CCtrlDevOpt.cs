/*
 * Reads and writes a pressure meter's sensitivity calibration through a device command. Each call
 * builds a new CDevCmdPMSentiCalib and attaches a CDevCmdPMSentiCalibOption that sets the
 * direction, plus the value and format when writing. It then checks CanExecute before Execute.
 * Both public methods turn every failure into a logged false instead of throwing: a null device, a
 * refused or failed command, an empty result or an exception. The constructor's logger is handed
 * to each command, while a separate wrapper logs this class's own errors.
 */
using DS.LogSpace;
using DS;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 機器個別制御オプションクラス
    /// </summary>
    internal class CCtrlDevOpt
    {
        /// <summary>ログ</summary>
        private ILocalLog m_log;

        /// <summary>動作ログ書き込み用ラッパー</summary>
        private CLocalLogWrapper m_wlog;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CCtrlDevOpt(ILocalLog logger)
        {
            // GetType() gives the runtime type, so a subclass logs under its own name rather than
            // CCtrlDevOpt.
            string SubName = GetType().Name;
            this.m_log = logger;
            try
            {
                this.m_wlog = new CLocalLogWrapper(SubName);

            }
            catch (System.Exception e)
            {
                // If the wrapper can't be built, the error goes to the injected logger and is
                // rethrown, so no instance ever exists with m_wlog unset.
                logger.Err(SubName, e);
                throw;
            }
        }

        /// <summary>
        /// 圧力計の感度校正を書き込む。
        /// </summary>
        /// <param name="dev">制御対象</param>
        /// <param name="value">値</param>
        /// <param name="format">フォーマット</param>
        /// <returns>true:成功, false:失敗</returns>
        public bool WritePMSentiCalib(CPressureMeter dev, double value, string format = "+99.99")
        {
            try
            {
                // The null check throws inside the try, so the catch below logs it and returns
                // false instead of passing the exception to the caller.
                if (dev == null) { throw new System.ArgumentNullException(nameof(dev)); }

                // オプション作成
                CDevCmdPMSentiCalibOption option = new CDevCmdPMSentiCalibOption();
                // When the caller omits format, the default "+99.99" is passed on unchanged.
                option.ECmdType = CDevCmdPMSentiCalibOption.E_CMD_TYPE.WRITE;
                option.Value = value;
                option.Format = format;

                // コマンド作成
                var cmd = CeatePMSentiCallibCmd(dev);
                cmd.SetOption(option);

                // 実行
                if (!cmd.CanExecute())
                {
                    // オプション未設定
                    m_wlog.LogErr("Can't write sensitivity calibration value. (" + dev.Name + ")");
                    return false;
                }
                // Execute is reached only after CanExecute has accepted the option.
                if (!cmd.Execute())
                {
                    // コマンド失敗
                    m_wlog.LogErr("Failed write sensitivity calibration value. (" + dev.Name + ")");
                    return false;
                }

                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// 圧力計の感度校正を読み込む。
        /// </summary>
        /// <param name="dev">制御対象</param>
        /// <param name="value">値</param>
        /// <param name="format">フォーマット</param>
        /// <returns>true:成功, false:失敗</returns>
        public bool ReadPMSentiCalib(CPressureMeter dev, out double value, out string format)
        {
            // The out values are set first so that every false path, including exceptions, leaves
            // the caller with 0 and an empty string.
            value = 0;
            format = "";
            try
            {
                if (dev == null) { throw new System.ArgumentNullException(nameof(dev)); }

                // オプション作成
                CDevCmdPMSentiCalibOption option = new CDevCmdPMSentiCalibOption();
                option.ECmdType = CDevCmdPMSentiCalibOption.E_CMD_TYPE.READ;

                // コマンド作成
                var cmd = CeatePMSentiCallibCmd(dev);
                cmd.SetOption(option);

                // 実行
                if (!cmd.CanExecute())
                {
                    // オプション未設定
                    m_wlog.LogErr("Can't get sensitivity calibration value. (" + dev.Name + ")");
                    return false;
                }
                if (!cmd.Execute())
                {
                    // コマンド失敗
                    m_wlog.LogErr("Failed get sensitivity calibration value. (" + dev.Name + ")");
                    return false;
                }

                // 結果を取得
                var dout = cmd.Output() as CDevCmdPMSentiCalibOption;
                // A null output, or one that is not this option type, counts as failure, and value
                // and format keep their defaults.
                if (dout == null)
                {
                    m_wlog.LogErr("Sensitivity calibration value is empty. (" + dev.Name + ")");
                    return false;
                }

                value  = dout.Value;
                format = dout.Format;

                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        /// <summary>
        /// 圧力計の感度校正コマンドを作成する。
        /// </summary>
        /// <param name="dev">制御対象</param>
        /// <returns>感度校正コマンド</returns>
        private CDevCmdPMSentiCalib CeatePMSentiCallibCmd(IDevBase dev)
        {
            // A new command is created on every call with the shared logger, and the device name
            // is added to its label.
            return new CDevCmdPMSentiCalib(m_log, dev, "Sensitivity calibration " + dev.Name);
        }
    }
}
