/*
 * Holds the administrator's application settings. Its only part here is the display setting for
 * how many significant digits CSV output uses, and it is reset and copied through the nested
 * display object.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 管理者設定：アプリケーション
    /// </summary>
    public class DataManagerApp : DataCommon<DataManagerApp>
    {
        #region プロパティ
        /// <summary>
        /// 表示設定
        /// </summary>
        public DataManagerAppDisplay Display { get; set; } = new DataManagerAppDisplay();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Display.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerApp src)
        {
            // Copies into the existing Display object instead of replacing it.
            Display.Copy(src.Display);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// 管理者設定：アプリケーション表示
    /// </summary>
    public class DataManagerAppDisplay : DataCommon<DataManagerAppDisplay>
    {
        #region プロパティ
        /// <summary>
        /// 有効桁数（CSV出力）
        /// </summary>
        public DataExpansionInt DisplayDigits { get; set; } = new DataExpansionInt();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The default is six digits, adjustable from 1 to 15 in steps of 1. The "D" format
            // prints the count as a plain integer, for example 6 as "6".
            DisplayDigits.Initialize(6, 1, 15, 1, "D", false);
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataManagerAppDisplay src)
        {
            DisplayDigits.Copy(src.DisplayDigits);
        }
        #endregion 公開メソッド
    }
}
