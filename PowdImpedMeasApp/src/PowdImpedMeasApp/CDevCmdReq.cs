/*
 * Reads the current settings from an LCR meter or resistance meter and keeps them for later
 * retrieval. Execute runs RequestSettings and stamps the success flag onto the held settings
 * object. It then passes a fresh DataOutput to the command info's PostProc callback when command
 * info is attached. Output returns the held object, which starts as a DataReqNull, so there is an
 * object to return before any query.
 */
using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定器設定を取得するデバイスコマンドを扱うクラスです。
    /// </summary>
    internal class CDevCmdReq : CDevCmdBase
    {
        /// <summary>
        /// Each successful query replaces this value. It is reset to a DataReqNull when the device
        /// returns null, so this class never leaves it null.
        /// </summary>
        private IDataDevReq m_reqDevInfo = new DataReqNull();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ロガー</param>
        /// <param name="name">コマンド名</param>
        public CDevCmdReq(DS.LogSpace.ILocalLog logger, IDevBase dev, string name)
            : base(logger, dev)
        {
            m_commandName = name;
        }

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        /// <returns>実行結果</returns>
        override public bool Execute()
        {
            try
            {
                bool result;

                result = this.RequestSettings();
                // This runs after RequestSettings, so the flag lands on whatever object the query
                // left in the field, including a freshly created DataReqNull.
                m_reqDevInfo.IsSuccess = result;
                if (m_commandInfo != null)
                {
                    m_commandInfo.PostProc?.Invoke(new DataOutput { IsSuccess = result });
                }
                return result;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 取得値を出力します。
        /// </summary>
        /// <returns>取得値</returns>
        override public IDataDevOutput Output()
        {
            return m_reqDevInfo;
        }

        /// <summary>
        /// 測定器から設定を取得する。
        /// </summary>
        /// <returns>成功／失敗</returns>
        private bool RequestSettings()
        {
            try
            {
                IDevMeasBase targetDev;

                // Only the LCR meter and resistance meter device numbers are queried.
                switch (m_dev.DevNo)
                {
                    case E_DEVTYP_NO.DNO_LCR_MET:
                    case E_DEVTYP_NO.DNO_RES_MET:
                        targetDev = m_dev as IDevMeasBase;
                        break;
                    default:
                        // Other device types are not queried. The command reports success, and the
                        // previously held settings stay in place.
                        return true;
                }

                // A device number of a measuring type whose object does not implement IDevMeasBase
                // fails without a query.
                if (targetDev == null)
                {
                    return false;
                }

                // The device object itself is the lock, so this query cannot overlap another
                // command that locks the same device.
                lock (targetDev)
                {
                    m_reqDevInfo = targetDev.RequestSettings();
                    if (m_reqDevInfo == null)
                    {
                        m_reqDevInfo = new DataReqNull();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
    }
}
