/*
 * Groups the administrator and debug settings and forwards Initialize and Copy to both,
 * administrator first.
 */
namespace PowdImpedMeasApp
{
    public class DataManagerOther : DataCommon<DataManagerOther>
    {
        #region プロパティ

        /// <summary>
        /// 管理者設定
        /// </summary>
        public DataManagerOtherAdministrator Administrator { get; set; } = new DataManagerOtherAdministrator();

        /// <summary>
        /// デバッグ設定
        /// </summary>
        public DataManagerOtherDebug Debug { get; set; } = new DataManagerOtherDebug();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        /// <remarks>
        /// 個々のデータを従属
        /// </remarks>
        public override void Initialize()
        {
            Administrator.Initialize();
            Debug.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerOther src)
        {
            // Both groups are filled in place from src rather than taken over, so this object
            // keeps its own instances. src must not be null.
            Administrator.Copy(src.Administrator);
            Debug.Copy(src.Debug);
        }
        #endregion 公開メソッド
    }
}
