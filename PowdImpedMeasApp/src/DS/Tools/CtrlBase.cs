/*
 * CtrlQue is a locked first-in first-out list of command messages, each a command number plus
 * optional int, string and object arrays; producers append with SetCtrl and consumers read the
 * head with GetCtrl or GetCtrlCmdNo. CtrlBase owns three such queues, for request, notify and
 * interrupt, and exposes each through wrapper methods whose access levels decide who writes and
 * who reads. Outside code posts requests and interrupts for the derived class to take, while the
 * derived class posts notifications for outside code to take. Every read and write of a queue
 * happens under that queue's own lock object, which is also exposed so a caller can group several
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DS.Tools
{
    /// <summary>
    /// コントロール(View Model間）で共用する情報を定義するクラス
    /// ダイアログの結果を返す場合、この構造体に値を設定して渡す
    /// </summary>
    public class CtrlQue
    {
        /// <summary>
        /// 指示の方向
        /// </summary>
        public enum CtrlQueDir : int
        {
            Request = 0,
            Notify,
        }
        /// <summary>
        /// Direction is only stored and reported; no queue operation here reads it.
        /// </summary>
        private readonly CtrlQueDir m_enDir;
        public CtrlQueDir Direction { get { return m_enDir; } }

        /// <summary>
        /// Exposed through Lock; because a C# lock is reentrant for the same thread, a caller
        /// holding it can still call Count, SetCtrl or GetCtrl, for example to check Count and take
        /// the head without another thread interleaving.
        /// </summary>
        private object m_objLock = new object();
        /// <summary>
        /// One queued message; each array may be null, and GetCtrl hands a null array back as null
        /// rather than empty.
        /// </summary>
        private struct MessageInfo
        {

            public Int32 nCmd;
            public Int32[] nParams;
            public string[] strParams;
            public object[] objParams;
        };
        /// <summary>
        /// Index 0 is the oldest entry: entries are appended at the end and taken from the front.
        /// </summary>
        private List<MessageInfo> m_listQue = new List<MessageInfo>();
        public object Lock { get { return m_objLock; } }
        /// <summary>
        /// Count is read under the lock, but it can change before the caller acts on it unless the
        /// caller holds Lock across both steps.
        /// </summary>
        public Int32 Count { get { lock (m_objLock) { return m_listQue.Count; } } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CtrlQue(CtrlQueDir dir = CtrlQueDir.Request)
        {
            m_enDir = dir;
        }

        /// <summary>
        /// 指示データを登録
        /// </summary>
        /// <param name="objParams">指示データオブジェクト</param>
        public void SetCtrl(Int32 nCmd, Object objParams, Int32[] nParams, string[] strParams)
        {
            // Wraps the single object in a one-element array, so even a null objParams is stored
            // as {null} and GetCtrl returns an array of length 1.
            _SetCtrl(nCmd, new object[] { objParams }, nParams, strParams);
        }

        /// <summary>
        /// The array overload keeps a null objParams as null and copies a non-null array element by
        /// element.
        /// </summary>
        public void SetCtrl(Int32 nCmd, object[] objParams, Int32[] nParams, string[] strParams)
        {
            _SetCtrl(nCmd, objParams, nParams, strParams);
        }

        private void _SetCtrl(Int32 nCmd, object[] objParams, Int32[] nParams, string[] strParams)
        {
            lock (m_objLock)
            {
                MessageInfo data = new MessageInfo();
                data.nCmd = nCmd;

                // The arrays are copied so that later changes to the caller's arrays do not alter
                // the queued message; a null array stays null.
                if (nParams != null)
                {
                    data.nParams = new Int32[nParams.Length];
                    Array.Copy(nParams, data.nParams, nParams.Length);
                }
                if (strParams != null)
                {
                    data.strParams = new string[strParams.Length];
                    Array.Copy(strParams, data.strParams, strParams.Length);
                }
                if (objParams != null)
                {
                    // Only the array is new; the objects it holds are the caller's own instances,
                    // shared by reference.
                    data.objParams = new object[objParams.Length];
                    for (int index = 0; index < objParams.Length; index++)
                    {
                        data.objParams[index] = objParams[index];
                    }
                }
                else
                {
                    data.objParams = null;
                }
                m_listQue.Add(data);
            }
        }

        /// <summary>
        /// 指示データを取得
        /// </summary>
        public Boolean GetCtrl(Boolean bRemove, out Int32 nCmd)
        {
            // These overloads call the full overload, so all parts are still copied; the parts not
            // returned are discarded.
            Int32[] nParams;
            string[] strParams;
            return GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams)
        {
            string[] strParams;
            return GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrl(Boolean bRemove, out Int32 nCmd, out string[] strParams)
        {
            Int32[] nParams;
            return GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            object[] objParams;

            return GetCtrl(bRemove, out nCmd, out objParams, out nParams, out strParams);
        }

        /// <summary>
        /// Reads the oldest message; with bRemove false it is a peek that leaves the queue
        /// unchanged, so repeated calls return the same entry.
        /// </summary>
        public Boolean GetCtrl(Boolean bRemove, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            lock (m_objLock)
            {
                nParams = null;
                strParams = null;
                objParams = null;
                // On an empty queue every out value is cleared (nCmd 0, arrays null) and false is
                // returned, so callers must check the result, since 0 may also be a real command
                // number.
                if (m_listQue.Count <= 0) { nCmd = 0; return false; }
                nCmd = m_listQue[0].nCmd;
                if (m_listQue[0].nParams == null)
                {
                    nParams = null;
                }
                else
                {
                    // Fresh copies go out so that the caller cannot change the stored arrays,
                    // which matters when bRemove is false and the entry stays queued.
                    nParams = new Int32[m_listQue[0].nParams.Length];
                    Array.Copy(m_listQue[0].nParams, nParams, m_listQue[0].nParams.Length);
                }
                if (m_listQue[0].strParams == null)
                {
                    strParams = null;
                }
                else
                {
                    strParams = new string[m_listQue[0].strParams.Length];
                    Array.Copy(m_listQue[0].strParams, strParams, m_listQue[0].strParams.Length);
                }
                if (m_listQue[0].objParams == null)
                {
                    objParams = null;
                }
                else
                {
                    objParams = new object[m_listQue[0].objParams.Length];
                    Array.Copy(m_listQue[0].objParams, objParams, m_listQue[0].objParams.Length);
                }
                if (bRemove)
                {
                    // Removal happens after the copies are made, so the returned arrays do not
                    // depend on the list entry.
                    m_listQue.RemoveAt(0);
                }
                return true;
            }
        }

        /// <summary>
        /// 指定したコマンドNoのみを指示データを取得
        /// </summary>
        public Boolean GetCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd)
        {
            Int32[] nParams;
            string[] strParams;
            return GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams)
        {
            string[] strParams;
            return GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out string[] strParams)
        {
            Int32[] nParams;
            return GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        public Boolean GetCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            object[] objParams;
            return GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out objParams, out nParams, out strParams);
        }

        /// <summary>
        /// Only the head is examined: with isEqual true it is taken only if its command equals
        /// nPurposeCmd, with isEqual false only if it differs; a matching entry behind the head is
        /// never reached.
        /// </summary>
        public Boolean GetCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            lock (m_objLock)
            {
                objParams = null;
                nParams = null;
                strParams = null;
                if (m_listQue.Count <= 0) { nCmd = 0; return false; }
                // nCmd is set before the check, so a false return caused by a mismatch still
                // reports the head's command while the arrays stay null. Example: head command 5,
                // nPurposeCmd 5 and isEqual false give false with nCmd 5 and the entry left in
                // place; isEqual true gives true and removes it.
                nCmd = m_listQue[0].nCmd;
                if ((isEqual && nCmd != nPurposeCmd)
                        || (!isEqual && nCmd == nPurposeCmd))
                {
                    return false;
                }

                if (m_listQue[0].nParams == null)
                {
                    nParams = null;
                }
                else
                {
                    nParams = new Int32[m_listQue[0].nParams.Length];
                    Array.Copy(m_listQue[0].nParams, nParams, m_listQue[0].nParams.Length);
                }
                if (m_listQue[0].strParams == null)
                {
                    strParams = null;
                }
                else
                {
                    strParams = new string[m_listQue[0].strParams.Length];
                    Array.Copy(m_listQue[0].strParams, strParams, m_listQue[0].strParams.Length);
                }
                if (m_listQue[0].objParams == null)
                {
                    objParams = null;
                }
                else
                {
                    objParams = new object[m_listQue[0].objParams.Length];
                    Array.Copy(m_listQue[0].objParams, objParams, m_listQue[0].objParams.Length);
                }
                // Unlike GetCtrl there is no peek mode; a matching head is always removed.
                m_listQue.RemoveAt(0);
                return true;
            }
        }

        /// <summary>
        /// 指示クリア
        /// </summary>
        public void ClearCtrl()
        {
            lock (m_objLock)
            {
                // Drops all pending messages, including any that a consumer has peeked but not yet
                // removed.
                m_listQue.Clear();
            }
        }
    }

    /// <summary>
    /// Base for controller classes: the protected readers let only the derived class drain the
    /// request and interrupt queues, and the protected writers let only it fill the notify queue.
    /// </summary>
    public abstract class CtrlBase : ICtrlBase
    {

        private CtrlQue m_RequestQue = new CtrlQue(CtrlQue.CtrlQueDir.Request);
        private CtrlQue m_NotifyQue = new CtrlQue(CtrlQue.CtrlQueDir.Notify);
        /// <summary>
        /// The interrupt queue is built with the Request direction, like m_RequestQue; since
        /// direction is never consulted, the two differ only in which wrapper methods reach them.
        /// </summary>
        private CtrlQue m_InterruptQue = new CtrlQue(CtrlQue.CtrlQueDir.Request);

        public CtrlBase()
        {
        }

        /// <summary>
        /// Public so any holder of the object can post a request; only the derived class can read
        /// it back through the protected GetRequestCtrl methods.
        /// </summary>
        public void SetRequestCtrl(Int32 nCmd, Object objParams, Int32[] nParams = null, string[] strParams = null)
        {
            m_RequestQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        public void SetRequestCtrl(Int32 nCmd, object[] objParams, Int32[] nParams = null, string[] strParams = null)
        {
            m_RequestQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        // 戻り値はref引きのみ
        protected Boolean GetRequestCtrl(Boolean bRemove, out Int32 nCmd)
        {
            // Each wrapper passes straight through to the one queue it names, adding only the
            // access level.
            return m_RequestQue.GetCtrl(bRemove, out nCmd);
        }

        protected Boolean GetRequestCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams)
        {
            return m_RequestQue.GetCtrl(bRemove, out nCmd, out nParams);
        }

        protected Boolean GetRequestCtrl(Boolean bRemove, out Int32 nCmd, out string[] strParams)
        {
            return m_RequestQue.GetCtrl(bRemove, out nCmd, out strParams);
        }

        protected Boolean GetRequestCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_RequestQue.GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        protected Boolean GetRequestCtrl(Boolean bRemove, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_RequestQue.GetCtrl(bRemove, out nCmd, out objParams, out nParams, out strParams);
        }

        // 戻り値はref引きのみ
        protected Boolean GetRequestCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd)
        {
            return m_RequestQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd);
        }

        protected Boolean GetRequestCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams)
        {
            return m_RequestQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams);
        }

        protected Boolean GetRequestCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out string[] strParams)
        {
            return m_RequestQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out strParams);
        }

        protected Boolean GetRequestCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_RequestQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        protected Boolean GetRequestCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_RequestQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out objParams, out nParams, out strParams);
        }

        public void ClearRequestCtrl()
        {
            m_RequestQue.ClearCtrl();
        }
        /// <summary>
        /// The queue's own lock, handed out so outside code can make several queue calls as one
        /// step.
        /// </summary>
        public Object RequestCtrlLock
        {
            get { return m_RequestQue.Lock; }
        }

        public Int32 RequestQueCount
        {
            get { return m_RequestQue.Count; }
        }

        // ここから通知指示メソッド群

        protected void SetNotifyCtrl(Int32 nCmd, Object objParams, Int32[] nParams = null, string[] strParams = null)
        {
            // Protected posting and public reading reverse the request queue's pattern: the
            // derived class reports and outside code consumes.
            m_NotifyQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        protected void SetNotifyCtrl(Int32 nCmd, object[] objParams, Int32[] nParams = null, string[] strParams = null)
        {
            m_NotifyQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        /// <summary>
        /// Any outside caller can read notifications; with several readers, each message goes to
        /// whichever reader removes it first.
        /// </summary>
        public Boolean GetNotifyCtrl(Boolean bRemove, out Int32 nCmd)
        {
            return m_NotifyQue.GetCtrl(bRemove, out nCmd);
        }

        public Boolean GetNotifyCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams)
        {
            return m_NotifyQue.GetCtrl(bRemove, out nCmd, out nParams);
        }

        public Boolean GetNotifyCtrl(Boolean bRemove, out Int32 nCmd, out string[] strParams)
        {
            return m_NotifyQue.GetCtrl(bRemove, out nCmd, out strParams);
        }

        public Boolean GetNotifyCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_NotifyQue.GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        public Boolean GetNotifyCtrl(Boolean bRemove, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_NotifyQue.GetCtrl(bRemove, out nCmd, out objParams, out nParams, out strParams);
        }

        /// <summary>
        /// 指定したコマンドNoの指示データを取得
        /// </summary>
        public Boolean GetNotifyCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd)
        {
            return m_NotifyQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd);
        }

        public Boolean GetNotifyCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams)
        {
            return m_NotifyQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams);
        }

        public Boolean GetNotifyCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out string[] strParams)
        {
            return m_NotifyQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out strParams);
        }


        public Boolean GetNotifyCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_NotifyQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        public Boolean GetNotifyCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_NotifyQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out objParams, out nParams, out strParams);
        }

        /// <summary>
        /// Only the derived class may discard unread notifications; readers can only take them one
        /// at a time.
        /// </summary>
        protected void ClearNotifyCtrl()
        {
            m_NotifyQue.ClearCtrl();
        }

        public Object NotifyCtrlLock
        {
            get { return m_NotifyQue.Lock; }
        }

        public Int32 NotifyQueCount
        {
            get { return m_NotifyQue.Count; }
        }

        /// <summary>
        /// 割込み指示登録
        /// </summary>
        /// <param name="nCmd">割込み指示コマンド</param>
        /// <param name="nParams">割込み指示データ配列1（割込み指示コマンドに依存）</param>
        /// <param name="strParams">割込み指示データ配列2（割込み指示コマンドに依存）</param>
        public void SetInterruptCtrl(Int32 nCmd, Object objParams, Int32[] nParams, string[] strParams)
        {
            // Interrupts are kept in a queue apart from requests, so draining or clearing one
            // queue leaves the other untouched.
            m_InterruptQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        public void SetInterruptCtrl(Int32 nCmd, object[] objParams, Int32[] nParams, string[] strParams)
        {
            m_InterruptQue.SetCtrl(nCmd, objParams, nParams, strParams);
        }

        /// <summary>
        /// Interrupt reads are protected, so only the derived class consumes what outside code
        /// posts.
        /// </summary>
        protected Boolean GetInterruptCtrl(Boolean bRemove, out Int32 nCmd)
        {
            return m_InterruptQue.GetCtrl(bRemove, out nCmd);
        }

        protected Boolean GetInterruptCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams)
        {
            return m_InterruptQue.GetCtrl(bRemove, out nCmd, out nParams);
        }

        protected Boolean GetInterruptCtrl(Boolean bRemove, out Int32 nCmd, out string[] strParams)
        {
            return m_InterruptQue.GetCtrl(bRemove, out nCmd, out strParams);
        }

        protected Boolean GetInterruptCtrl(Boolean bRemove, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_InterruptQue.GetCtrl(bRemove, out nCmd, out nParams, out strParams);
        }

        protected Boolean GetInterruptCtrl(Boolean bRemove, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_InterruptQue.GetCtrl(bRemove, out nCmd, out objParams, out nParams, out strParams);
        }

        protected Boolean GetInterruptCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd)
        {
            return m_InterruptQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd);
        }

        protected Boolean GetInterruptCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams)
        {
            return m_InterruptQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams);
        }

        protected Boolean GetInterruptCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out string[] strParams)
        {
            return m_InterruptQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out strParams);
        }

        protected Boolean GetInterruptCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out Int32[] nParams, out string[] strParams)
        {
            return m_InterruptQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out nParams, out strParams);
        }

        protected Boolean GetInterruptCtrlCmdNo(Int32 nPurposeCmd, Boolean isEqual, out Int32 nCmd, out object[] objParams, out Int32[] nParams, out string[] strParams)
        {
            return m_InterruptQue.GetCtrlCmdNo(nPurposeCmd, isEqual, out nCmd, out objParams, out nParams, out strParams);
        }

        /// <summary>
        /// 割込み指示クリア
        /// </summary>
        public void ClearInterruptCtrl()
        {
            // Public, like ClearRequestCtrl, so outside code can cancel pending interrupts before
            // the derived class takes them.
            m_InterruptQue.ClearCtrl();
        }

        public Object InterruptCtrlLock
        {
            get { return m_InterruptQue.Lock; }
        }

        /// <summary>
        /// 割込み指示キュー格納数
        /// </summary>
        public Int32 InterruptQueCount
        {
            get { return m_InterruptQue.Count; }
        }
    }
}
