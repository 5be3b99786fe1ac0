/*
 * Holds a name, an output level and the time of creation, taken from DateTime.Now when the object
 * is built.
 */
using System;

namespace DS.Helper
{
    /// <summary>
    /// 処理時間計測（生成時刻を計測開始とする）
    /// </summary>
    public class CMeasTime
    {
        private readonly string m_name;
        private readonly int m_level;
        /// <summary>
        /// Set by the field initializer, before the constructor body runs.
        /// </summary>
        private readonly DateTime m_start = DateTime.Now;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">計測名</param>
        /// <param name="level">出力レベル</param>
        public CMeasTime(string name, int level = 1)
        {
            m_name = name;
            m_level = level;
        }
    }
}
