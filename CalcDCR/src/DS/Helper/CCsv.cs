/*
 * Writes dump rows to a UTF-8 text file as delimited lines, quoting only the fields that need it.
 * The constructor opens the writer, Write turns each row into one line through Quote and
 * WriteLine, and Dispose closes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CalcDCR.DS.Helper
{
    /// <summary>
    /// CSVファイル書き込みクラス（Dump出力用）
    /// </summary>
    public class CCsv : IDisposable
    {
        #region フィールド
        private readonly StreamWriter m_writer;
        #endregion

        #region プロパティ
        /// <summary>
        /// 区切り文字
        /// </summary>
        public string Delimiters { get; set; } = ",";
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="mode">"w":上書き、"a":追記</param>
        public CCsv(string filePath, string mode)
        {
            // Only "a" appends; any other mode string creates or truncates the file.
            m_writer = new StreamWriter(filePath, mode == "a", Encoding.UTF8);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 複数行書き込み
        /// </summary>
        /// <param name="records">行ごとのフィールド</param>
        public void Write(string[][] records)
        {
            foreach (var record in records)
            {
                // Every field passes through Quote before the join, so a field holding the
                // delimiter is wrapped instead of splitting into two columns.
                WriteLine(string.Join(Delimiters, record.Select(Quote)));
            }
        }

        /// <summary>
        /// 1行書き込み
        /// </summary>
        /// <param name="line">行文字列</param>
        public void WriteLine(string line)
        {
            m_writer.WriteLine(line);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Dispose()
        {
            m_writer.Dispose();
        }

        private string Quote(string field)
        {
            // A field is wrapped when it contains the delimiter, a double quote or a line feed,
            // and inner quotes are doubled: say "hi" becomes "say ""hi""" and a,b becomes "a,b".
            if (field.Contains(Delimiters) || field.Contains("\"") || field.Contains("\n"))
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }
        #endregion
    }
}
