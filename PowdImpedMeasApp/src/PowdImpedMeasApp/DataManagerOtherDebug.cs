/*
 * Administrator "other" settings: the debug class holds one enum value that Initialize resets to
 * NONE and Copy takes over directly, while the administrator class has no items, so both of its
 * methods do nothing.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：デバッグ
    /// </summary>
    public class DataManagerOtherDebug : DataCommon<DataManagerOtherDebug>
    {
        #region プロパティ
        /// <summary>
        /// デバッグ機能
        /// </summary>
        public E_DEBUG_FUNCTION DebugFunction { get; set; }
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // NONE is the reset state restored on every Initialize.
            DebugFunction = E_DEBUG_FUNCTION.NONE;
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerOtherDebug src)
        {
            // The enum is a value type, so plain assignment leaves nothing shared with src.
            DebugFunction = src.DebugFunction;
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 管理者設定：管理者（項目なし）
    /// </summary>
    public class DataManagerOtherAdministrator : DataCommon<DataManagerOtherAdministrator>
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerOtherAdministrator src)
        {
        }
    }
}
