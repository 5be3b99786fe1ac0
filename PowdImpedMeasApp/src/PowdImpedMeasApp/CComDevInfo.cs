/*
 * Holds one COM device's connection info, device type number, device info object and status, with
 * a field-by-field copy and a one-line text form for display.
 */
using System;
using static PowdImpedMeasApp.CComManager;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// COMデバイス情報 クラス
    /// </summary>
    class CComDevInfo
    {
        /// <summary>
        /// COM情報
        /// </summary>
        public CComInfo ComInfo { get; set; }

        /// <summary>
        /// ﾃﾞﾊﾞｲｽ種類 Noの取得
        /// </summary>
        public E_DEVTYP_NO DevNo { get; set; } = E_DEVTYP_NO.DNO_NON;

        /// <summary>
        /// デバイス情報取得クラス
        /// </summary>
        public DataDevInfo DataDevInfo { get; set; }

        /// <summary>
        /// デバイスステータス
        /// </summary>
        public E_COM_STATUS Status { get; set; }

        /// <summary>
        /// COM情報
        /// </summary>
        public CComDevInfo()
        {
            // Both objects start non-null, so a new instance can be read or printed before
            // anything is assigned.
            ComInfo = new CComInfo();
            this.DataDevInfo = new DataDevInfo();
        }

        /// <summary>
        /// クラス値の設定
        /// </summary> 
        /// <param name="src"></param>
        public void Copy(CComDevInfo src) {
            // Reference assignment: after Copy, this instance and src share the same ComInfo and
            // DataDevInfo objects, so a change through either shows in both; a null src throws.
            this.ComInfo = src.ComInfo;
            this.DevNo = src.DevNo;
            this.DataDevInfo = src.DataDevInfo;
            this.Status = src.Status;
        }


        /// <summary>
        /// 表示文字列の取得
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Yields e.g. "ComInfo=…, DevNo=DNO_NON, DataDevInfo=…, Status=…" with no trailing
            // separator; null members print as empty text.
            return String.Format("{0}={1}, ", "ComInfo", this.ComInfo) +
                   String.Format("{0}={1}, ", "DevNo", this.DevNo) +
                   String.Format("{0}={1}, ", "DataDevInfo", this.DataDevInfo) +
                   String.Format("{0}={1}", "Status", this.Status);
                                
        }
    }
}
