/*
 * Shared base for device commands. It holds the target device, a log wrapper, a command name, the
 * CDevCommandInfo given to Init, and a DataOutput that records success and a list of errors.
 * Subclasses override Init, Execute, Output and SetOption, and they rely on Init having run before
 * Execute. SetErr pairs a command error with the device's LastErrCode and marks the output failed.
 * DataOutput.CheckStop tells a caller whether a failure is made up only of receive-stop device
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DS.LogSpace;
using DS.Tools;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイスコマンド基底クラス。
    /// </summary>
    internal class CDevCmdBase : IDevCmd
    {
        #region プロパティ

        /// <summary>デバイスNo</summary>
        public E_DEVTYP_NO DeviceNo { get; private set; }

        /// <summary>出力情報</summary>
        protected DataOutput m_outData = new DataOutput();

        /// <summary>コマンド名</summary>
        protected string m_commandName = "unknown";

        /// <summary> コマンド設定情報 </summary>
        protected CDevCommandInfo m_commandInfo;
        #endregion プロパティ

        #region フィールド
        /// <summary>ログラッパー</summary>
        protected CLocalLogWrapper m_wlog;

        /// <summary>計測デバイス</summary>
        protected IDevBase m_dev;
        #endregion フィールド

        #region メソッド
        /// <summary>
        /// Leaves m_wlog, m_dev and DeviceNo unset; CDevCmdNon builds through this path, and its
        /// Execute touches neither the device nor the log.
        /// </summary>
        public CDevCmdBase() { }

        public CDevCmdBase(ILocalLog logger, IDevBase dev) : base()
        {
            // Uses the runtime type name, so a subclass logs under its own class name.
            string source = GetType().Name;
            try
            {
                m_wlog = new CLocalLogWrapper(source);
                m_dev = dev;

                // DeviceNo is copied once here, and subclasses branch on it rather than on the
                // device.
                DeviceNo = dev.DevNo;
            }
            catch (Exception ex)
            {
                // Logs through the caller's logger because m_wlog may not exist yet, then rethrows
                // so no half-built command is returned.
                logger.Err(source, ex);
                throw;
            }
        }

        /// <summary>
        /// コマンド処理に使用するパラメータ初期化
        /// </summary>
        /// <param name="inData">入力パラメータ。入力要求がないならnullを指定。</param>
        /// <param name="info">設定情報</param>
        /// <returns></returns>
        public virtual bool Init(object inData = null, CDevCommandInfo info = null)
        {
            // Stores info, which may be null, and ignores inData; subclasses invoke info.PostProc
            // after Execute.
            m_commandInfo = info;
            return true;
        }

        /// <summary>
        /// コマンド処理
        /// </summary>
        /// <returns>コマンド処理結果</returns>
        public virtual bool Execute()
        {
            return true;
        }

        /// <summary>
        /// 現在実行可能な状態か調べる
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecute()
        {
            // Locks on the device object, the same lock the subclasses hold while talking to the
            // device; the result is true only while the device reports a connection.
            lock (m_dev)
            {
                if (m_dev == null)
                {
                    return false;
                }
                if (m_dev.IsConnect)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 出力データ取得
        /// </summary>
        /// <returns></returns>
        public virtual IDataDevOutput Output()
        {
            return m_outData;
        }

        /// <summary>
        /// 処理オプションを設定する。
        /// </summary>
        /// <param name="option">オプション</param>
        public virtual void SetOption(object option) { }

        /// <summary>
        /// このコマンドの名称を取得する。
        /// </summary>
        /// <returns>名称。</returns>
        public string GetName()
        {
            return m_commandName;
        }

        /// <summary>
        /// 最後に発生したエラー情報を取得します。
        /// </summary>
        /// <returns></returns>
        public DataErr GetLastErr()
        {
            // Returns null when there is no error yet; otherwise it returns the most recently
            // added DataErr, and earlier errors stay in the list.
            if (m_outData == null || m_outData.ErrList == null || m_outData.ErrList.Count <= 0)
            {
                return null;
            }
            return m_outData.ErrList.Last<DataErr>();
        }

        /// <summary>
        /// エラー情報を設定する
        /// </summary>
        /// <param name="err"></param>
        protected void SetErr(E_DEV_CMD_ERR err)
        {
            // ErrDev takes the device's LastErrCode at this moment, so SetErr must be called right
            // after the failing device call.
            m_outData.ErrList.Add(new DataErr()
            {
                ErrMajor = err,
                ErrDev = m_dev.LastErrCode,
            });
            m_outData.IsSuccess = false;
        }

        /// <summary>
        /// エラー情報をクリアする。
        /// </summary>
        protected void ClearErr()
        {
            // Only the list is emptied; IsSuccess keeps its value.
            m_outData.ErrList.Clear();
        }
        #endregion メソッド

        #region 入れ子

        /// <summary>
        /// 出力情報。共通コマンド処理で利用するプロパティの内部クラス。
        /// </summary>
        public class DataOutput : IDataDevOutput
        {
            /// <summary>成功可否</summary>
            public bool IsSuccess { get; set; }

            /// <summary>エラー情報リスト</summary>
            public List<DataErr> ErrList { get; set; } = new List<DataErr>();

            /// <summary>ユーザー情報</summary>
            public object Option { get; set; }

            /// <summary>測定データ</summary>
            public DataCtrlMeas MeasData { get; set; } = new DataCtrlMeas();

            /// <summary>生成したデバイスの種類</summary>
            public E_DEVTYP_NO DevNo { get; set; } = E_DEVTYP_NO.DNO_NON;

            /// <summary>
            /// 処理中に致命的なエラーが発生していたらコマンド終了を通知する。
            /// </summary>
            /// <returns>終了を通知するならtrue</returns>
            public bool CheckStop()
            {
                if (this.IsSuccess || this.ErrList.Count <= 0)
                {
                    return false;
                }
                // Asks to stop only when every recorded error has the RECV_STOP device code. For
                // example, errors RECV_STOP and RECV_STOP give true, while RECV_STOP plus any
                // other code gives false.
                if (this.ErrList.Where<DataErr>(item => item.ErrDev != (int)CDevBase.E_ERR_CODE0.RECV_STOP)
                    .Any())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Pairs the command-level error kind with the raw device error code.
        /// </summary>
        public class DataErr
        {
            /// <summary>
            /// コマンド種類
            /// </summary>
            public E_DEV_CMD_ERR ErrMajor { get; set; }

            /// <summary>
            /// デバイスエラー情報。
            /// </summary>
            public int ErrDev { get; set; }
        }
        #endregion 入れ子
    }
}
