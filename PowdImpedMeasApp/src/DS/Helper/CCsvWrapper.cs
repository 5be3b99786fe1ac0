namespace DS.Helper
{
    /// <summary>
    /// アプリ設定の区切り文字・小数点区切り文字を持つCSVクラス
    /// </summary>
    public class CCsvWrapper : CCsv
    {
        /// <summary>小数点区切り文字</summary>
        public string DecimalSeparator { get; set; } = ".";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="mode">"r":読込、"w":上書き、"a":追記</param>
        public CCsvWrapper(string filePath, string mode = "r") : base(filePath, mode)
        {
        }
    }
}
