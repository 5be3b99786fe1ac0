/*
 * Loads per-function error codes for a dummy device from a two-column text file named err.txt in a
 * given folder, and hands them out by function name. GetErr rereads the file on each call by
 * default, so editing the file while the program runs changes the next result. A missing key or
 * any failure while reading yields default(T), which callers treat as no error. ErrTbl is the
 * state shared by loading, GetErr and MeasureNone.
 */
namespace PowdImpedMeasApp
{
    using DS.Helper;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// 装置ダミー用制御クラス。
    /// </summary>
    /// <remarks>戻り値を機能別にError文字に拡張した。</remarks>
    class CCtrlDmyDev<T> where T : struct
    {
        /// <summary>
        /// エラー情報ファイル名を定義
        /// </summary>
        private const string ERR_FILE = "err.txt";

        /// <summary>
        /// エラーファイル格納フォルダパス
        /// </summary>
        private string m_errFolder = "";

        /// <summary>
        /// エラーの設定テーブル
        /// </summary>
        public Dictionary<string, T> ErrTbl = new Dictionary<string, T>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="errFolder">エラーファイル格納位置</param>
        public CCtrlDmyDev(string errFolder)
        {
            m_errFolder = errFolder;
        }

        /// <summary>
        /// エラーファイル読込
        /// </summary>
        private void Load()
        {
            var path = Path.Combine(m_errFolder, ERR_FILE);

            // ERR_FILEがあったら読込に進む。
            if (File.Exists(path) == false)
            { return; }

            // Clearing happens only once the file is known to exist. Without a file, the entries
            // from the previous load stay in the table.
            ErrTbl.Clear();

            using (var csv = new CCsv(path, "r"))
            {
                // Reading stops at the first null row or the first row with fewer than two
                // columns, and any rows after that point are ignored.
                while(true)
                {
                    var line = csv.ReadLine();
                    // データ無しは抜ける
                    if (line == null) { return; }
                    // データ列数が"2"未満だったら異常なので抜ける
                    if (line.Length < 2) { return; }

                    
                    T val;
                    // Column 0 is the function name and column 1 an enum member name
                    // (Enum.TryParse also accepts a numeric string). A later row with the same
                    // name overwrites an earlier one. An unparsable value stores default(T),
                    // meaning no error for that name.
                    if (Enum.TryParse<T>(line[1], out val))
                    {
                        if (ErrTbl.ContainsKey(line[0]))
                        {
                            ErrTbl[line[0]] = val;
                        }
                        else
                        {
                            ErrTbl.Add(line[0], val);
                        }
                    }
                    else
                    {
                        if (ErrTbl.ContainsKey(line[0]))
                        {
                            ErrTbl[line[0]] = default(T);
                        }
                        else
                        {
                            ErrTbl.Add(line[0], default(T));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指定テーブルよりエラー値の取得。（Error発生テスト＝ダミー用）
        /// </summary>
        /// <param name="func">機能名</param>
        /// <returns>エラー値(既定値以外がエラー、既定値はエラーなし)</returns>
        public T GetErr(string func, bool isLoad = true)
        {
            try
            {
                if (isLoad)
                {
                    // 毎回Readしてエラーを起こせるようにする
                    Load();
                }
                // An unknown func throws KeyNotFoundException, which the catch below turns into
                // default(T), the same result as an explicit no-error entry.
                return ErrTbl[func];
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Value取得なしエラー発生テスト用
        /// </summary>
        public bool MeasureNone()
        {
            try
            {
                // Uses the table as last loaded, without rereading the file. Returns true only
                // when a Measure entry exists and holds default(T), and false when it is absent or
                // holds any other value.
                if (ErrTbl.ContainsKey("Measure"))
                {
                    var err = ErrTbl["Measure"];
                    if (err.Equals(default(T)))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
