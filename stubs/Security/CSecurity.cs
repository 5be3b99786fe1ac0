// スタブ：ライセンス認証（CSecurity）の代わり。
// 実物のライセンス認証は入手できないため、CTaskSecurity が呼ぶメンバだけを持ち、常に認証を拒否する。
// どの設定・日付・引数でも EE_OK を返さない（拒否のログは CTaskSecurity が出す）。
using DS.LogSpace;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// ライセンス認証（スタブ：常に拒否）
    /// </summary>
    public class CSecurity
    {
        /// <summary>認証結果</summary>
        public enum E_ERR
        {
            /// <summary>成功</summary>
            EE_OK = 0,
            /// <summary>ライセンスなし（このスタブの常の結果）</summary>
            EE_NO_LICENSE = 1,
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CSecurity(ILocalLog logger)
        {
        }

        /// <summary>ログイン（常に拒否）</summary>
        public E_ERR Login()
        {
            return E_ERR.EE_NO_LICENSE;
        }

        /// <summary>ライセンス確認（常に拒否）</summary>
        public E_ERR Check()
        {
            return E_ERR.EE_NO_LICENSE;
        }

        /// <summary>ログアウト（ログインしていないため拒否）</summary>
        public E_ERR Logout()
        {
            return E_ERR.EE_NO_LICENSE;
        }
    }
}
