using System;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// メジャメント制御のデリゲード
    /// </summary>
    internal class CCtrlMeasDelegates
    {

        /// <summary>SIMリード</summary>
        /// <remarks>
        ///  結果セット追加はやらない。
        ///  呼出し側で終了判定を行って結果セット追加を行う。
        /// </remarks>
        public Func<DataCtrlMeas, IDevBase, bool> FuncMeas { get; set; }

        /// <summary>画面更新</summary>
        public Action<DataCtrlMeas> ActScreen { get; set; }

        /// <summary>コンストラクタ</summary>
        public CCtrlMeasDelegates()
        {
        }
    }
}
