/*
 * Reads and writes delimited UTF-8 text files, with the constructor opening one stream according
 * to mode. Reading splits each line at delimiters outside double quotes but keeps the quotes in
 * the fields, and writing joins fields without quoting. Errors are caught, stored in LastException
 * and reported as null or false instead of being thrown, so callers check return values and then
 * LastException. Dispose closes whichever stream was opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DS.Helper
{
    /// <summary>
    /// CSVファイル読み書きクラス
    /// フィールドはそのまま読み書きする（書込みは区切り文字で結合、読込みはクォートの外の区切り文字で分割）。
    /// </summary>
    public class CCsv : IDisposable
    {
        #region メンバ
        /// <summary>
        /// Only one of these two is non-null, chosen by the constructor's mode.
        /// </summary>
        private readonly StreamReader m_reader;
        private readonly StreamWriter m_writer;
        #endregion

        #region プロパティ
        /// <summary>区切り文字</summary>
        public string Delimiters { get; set; } = ",";

        /// <summary>最後に発生した例外（なければnull）</summary>
        public Exception LastException { get; private set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="mode">"r":読込、"w":上書き、"a":追記</param>
        public CCsv(string filePath, string mode = "r")
        {
            // Only "r" reads; "a" appends and any other string overwrites.
            if (mode == "r")
            {
                m_reader = new StreamReader(filePath, Encoding.UTF8);
            }
            else
            {
                m_writer = new StreamWriter(filePath, mode == "a", Encoding.UTF8);
            }
        }
        #endregion

        #region 読込
        /// <summary>
        /// 1行読み込む
        /// </summary>
        /// <returns>フィールド（ファイル終端・失敗時はnull）</returns>
        public string[] ReadLine()
        {
            try
            {
                string line = m_reader.ReadLine();
                // A null line from the reader marks end of file and is passed on unchanged.
                return line == null ? null : Split(line);
            }
            catch (Exception ex)
            {
                // LastException is never cleared on success, so it may describe an earlier
                // failure.
                LastException = ex;
                return null;
            }
        }

        /// <summary>
        /// 全行読み込む
        /// </summary>
        public string[][] Read()
        {
            var lines = new List<string[]>();
            string[] line;
            // End of file and a read error both end the loop, so a failure returns the rows read
            // before it with LastException as the only sign.
            while ((line = ReadLine()) != null)
            {
                lines.Add(line);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// 区切り文字で分割する（ダブルクォートの中の区切り文字では分割しない。フィールドはそのまま返す）
        /// </summary>
        private string[] Split(string line)
        {
            // For a,"b,c",d this yields a, "b,c" with its quotes, and d; an empty line yields one
            // empty field, and a trailing delimiter adds an empty last field.
            var fields = new List<string>();
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    // A doubled quote inside a quoted field toggles twice and leaves the state
                    // unchanged.
                    quoted = !quoted;
                }
                else if (!quoted && string.CompareOrdinal(line, i, Delimiters, 0, Delimiters.Length) == 0)
                {
                    fields.Add(line.Substring(start, i - start));
                    start = i + Delimiters.Length;
                    // Setting i to one before start lets the loop increment land on the first
                    // character after the delimiter.
                    i = start - 1;
                }
            }
            // The text after the last delimiter is always added, so n delimiters give n+1 fields.
            fields.Add(line.Substring(start));
            return fields.ToArray();
        }
        #endregion

        #region 書込み
        /// <summary>
        /// 1行書き込む
        /// </summary>
        /// <returns>true:成功</returns>
        public bool WriteLine(string[] fields)
        {
            try
            {
                // No quoting is added, so fields go into the file exactly as supplied.
                m_writer.WriteLine(string.Join(Delimiters, fields));
                return true;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// 複数行書き込む
        /// </summary>
        /// <returns>true:成功</returns>
        public bool Write(string[][] lines)
        {
            foreach (var fields in lines)
            {
                // Writing stops at the first failed row; rows before it stay written.
                if (!WriteLine(fields))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 破棄
        /// </summary>
        public virtual void Dispose()
        {
            // The null-conditional calls cover the stream the constructor did not create.
            m_reader?.Dispose();
            m_writer?.Dispose();
        }
    }
}
