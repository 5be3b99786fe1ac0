/*
 * Pushes a measurement condition to a device after first aligning the shared application
 * measurement setup with that device's LCR and resistance meter types. Init must be called first
 * with a DataMeasCondition and the command info. Execute then runs Set, records the outcome in the
 * base output object and passes that object to the PostProc callback. All device work happens
 * while holding a lock on the device object, and exceptions from it are logged and rethrown.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定条件によって測定器を設定するデバイスコマンドを扱うクラスです。
    /// </summary>
    internal class CDevCmdSet : CDevCmdBase
    {
        /// <summary>
        /// 設定情報を保持します。
        /// </summary>
        private DataMeasCondition m_condition = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ロガー</param>
        /// <param name="name">コマンド名</param>
        public CDevCmdSet(DS.LogSpace.ILocalLog logger, IDevBase dev, string name)
            : base(logger, dev)
        {
            m_commandName = name;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="inData">必要とする情報が異なる場合のデータ</param>
        /// <param name="info">デバイスコマンド情報</param>
        /// <returns>成功／失敗</returns>
        override public bool Init(object inData = null, CDevCommandInfo info = null)
        {
            // Any inData that is null or not a DataMeasCondition ends in ArgumentNullException, so
            // Set can rely on m_condition being assigned after a successful Init.
            DataMeasCondition setting = inData as DataMeasCondition;
            if (setting == null)
            {
                throw new ArgumentNullException("Argument inData is NULL.");
            }

            m_condition = setting;
            m_commandInfo = info;
            return true;
        }

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        /// <returns>実行結果</returns>
        override public bool Execute()
        {
            // Without command info there is no callback to report to. The command fails with an
            // internal error before touching the device, and PostProc is not called.
            if (m_commandInfo == null)
            {
                m_outData.IsSuccess = false;
                this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                return false;
            }
            if (this.Set())
            {
                m_outData.IsSuccess = true;
            }
            else
            {
                m_outData.IsSuccess = false;
                m_wlog.LogErr("Failed device set command. (" + m_dev.Name + ")");
            }

            // PostProc receives the same output object for success and failure, after IsSuccess
            // has been set.
            m_commandInfo.PostProc?.Invoke(m_outData);
            return m_outData.IsSuccess;
        }

        /// <summary>
        /// 測定条件に従って装置に設定します。
        /// </summary>
        /// <returns>成功／失敗</returns>
        private bool Set()
        {
            try
            {
                lock (m_dev)
                {
                    // When connected, the setup is converted toward the device's own type object.
                    // If OptionObject is not a DataLcrType, the cast gives null and ConvertSetup
                    // returns without changing anything.
                    if (m_dev.IsConnect)
                    {
                        CLcrTypeConverter.ConvertSetup(m_condition.MeasSetups.ThisLcrType, m_dev.DevInfo.OptionObject as DataLcrType, m_wlog);
                    }
                    else
                    {
                        // Even while disconnected, the setup is converted to the application
                        // default type; this happens before the not-connected error is returned
                        // below.
                        CLcrTypeConverter.ConvertSetup(m_condition.MeasSetups.ThisLcrType, App.LcrTypeDefault, m_wlog);
                    }
                    if (m_dev.IsConnect)
                    {
                        // The resistance meter range is converted the same way, using the device's
                        // OptionObject as a DataRmType.
                        CRmTypeConverter.ConvertSetup(m_condition.MeasSetups.ThisRmType, m_dev.DevInfo.OptionObject as DataRmType, m_wlog);
                    }
                    else
                    {
                        CRmTypeConverter.ConvertSetup(m_condition.MeasSetups.ThisRmType, App.RmTypeDefault, m_wlog);
                    }
                    // The connection check comes only after both conversions, so a disconnected
                    // device still leaves the shared setup converted and possibly saved to file.
                    if (!m_dev.IsConnect)
                    {
                        this.SetErr(E_DEV_CMD_ERR.ERR_NOT_CONN);
                        return false;
                    }
                    // SetParam receives the full condition. A false result becomes a device-set
                    // error code, while IsSuccess is set by Execute.
                    if (!m_dev.SetParam(m_condition, null))
                    {
                        this.SetErr(E_DEV_CMD_ERR.ERR_DEVICE_SET);
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
    }
}
