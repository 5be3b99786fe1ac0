/*
 * Carries one task state notification: the state raised, the local time when the args were built,
 * and optional data. CTaskBase fills the data with the message for ERR and abort events and leaves
 * it null otherwise.
 */
using System;

namespace TaskCtrl
{
    public class CTaskStateEventArgs : EventArgs
    {
        private DateTime m_NotifyTime;
        private EN_TASK_STATE m_enEventType;    // 問題発生の場合はNGも含み
        private object m_objEventData = null;

        public DateTime NotifyTime
        {
            get
            {
                return m_NotifyTime;
            }
        }

        public EN_TASK_STATE EventType
        {
            get
            {
                return m_enEventType;
            }
        }

        public object EventData
        {
            get
            {
                return m_objEventData;
            }
        }

        public CTaskStateEventArgs(EN_TASK_STATE enEventType)
        {
            // The time is taken at construction, so it marks when the state was raised rather than
            // when a handler runs.
            m_NotifyTime    = DateTime.Now;
            m_enEventType   = enEventType;
            m_objEventData  = null;
        }

        public CTaskStateEventArgs(EN_TASK_STATE enEventType, object objEventData)
        {
            m_NotifyTime    = DateTime.Now;
            m_enEventType   = enEventType;
            m_objEventData  = objEventData;
        }
    }
}
