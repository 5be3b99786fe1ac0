/*
 * Appends timestamped communication records to a log file whose name is fixed once per path setup.
 * SetLogPath builds the path and stores it in m_filepath. It is called by the two-argument
 * constructor or directly. The two WriteDump overloads and WriteText then each open that file for
 * appending, write one comma-separated line and close it again. While m_filepath is null (never
 * set, or the last SetLogPath failed), every write call returns without writing.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using DS.Tools;

namespace PowdImpedMeasApp
{
    
    class CCommLog
    {
        /// <summary>
        /// Only SEND is tested when writing, so any other value, including an undefined cast, is
        /// logged with the "&lt;&lt;&lt;" marker.
        /// </summary>
        public enum E_COMM_DIR : int { SEND=0, RECV=1 }

        private string m_filepath;
        public string Filepath { get { return m_filepath; } }

        private Encoding m_encode = Encoding.UTF8;

        /// <summary>
        /// Leaves m_filepath null, so writes are ignored until SetLogPath succeeds.
        /// </summary>
        public CCommLog() { }
        public CCommLog(string dirpath, string fileprefix)
        {
            SetLogPath(dirpath, fileprefix);
        }

        /// <summary>
        /// The name's timestamp has one-second resolution, so two calls within the same second with
        /// the same prefix yield the same path, and their lines share one file.
        /// </summary>
        public bool SetLogPath(string dirpath, string fileprefix)
        {
            try
            {
                // ファイル名を生成
                if (string.IsNullOrEmpty(fileprefix) || 
                    !CTools.IsValidFileNameChars(fileprefix))
                {
                    fileprefix = "CommLog";
                }
                // The name is the prefix, an underscore, fourteen digits from year down to second,
                // and ".log".
                string filename = fileprefix + DateTime.Now.ToString("_yyyyMMddHHmmss") + ".log";


                // フォルダ名を確認
                if (!CTools.IsValidPathChars(dirpath))
                {
                    // Invalid directory text is replaced rather than rejected. If
                    // CGDefine.AppBinDirectory is "", Path.Combine gives the relative "CommLog",
                    // resolved against the current directory.
                    dirpath = Path.Combine(CGDefine.AppBinDirectory, "CommLog");
                }
                if (!Directory.Exists(dirpath))
                {
                    Directory.CreateDirectory(dirpath);
                }

                m_filepath = Path.Combine(dirpath, filename);
            }
            catch (Exception ex)
            {
                // Clearing the path on any failure turns later writes into no-ops instead of
                // reusing a path from an earlier call.
                m_filepath = null;
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 通信Log記録
        /// </summary>
        /// <param name="enDir">通信方向</param>
        /// <param name="strData">通信文字列</param>
        public void WriteDump(E_COMM_DIR enDir, string strData)
        {
            if (m_filepath == null)
            {
                return;
            }

            // 添付はNULL
            if (strData == null)
            {
                strData = "(null)";
            }

            // No handle is held between writes. Opening sits outside the try, so a failure to open
            // the file reaches the caller.
            using (StreamWriter sw = new StreamWriter(m_filepath, true, m_encode))
            {
                try
                {
                    // 出力データを用意する
                    StringBuilder sbDump = new StringBuilder();
                    foreach (var c in strData)
                    {
                        // Each char is cast to its low byte, so U+3042 and 'B' (0x42) index the
                        // same table entry.
                        sbDump.Append(CTools.ASCII_CODE[(byte)c]);
                    }

                    // 書込み
                    sw.WriteLine("{0},{1},{2},{3}",
                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                        Thread.CurrentThread.ManagedThreadId,
#pragma warning disable IDE0010 // switch式で記述できる
                        enDir == E_COMM_DIR.SEND ? ">>>" : "<<<",
#pragma warning restore IDE0010 // switch式で記述できる
                        sbDump.ToString());
                }
                catch (Exception ex)
                {
                    // If building or writing the line fails, the exception text is written in its
                    // place, in the same open file.
                    sw.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// 通信Log記録
        /// </summary>
        /// <param name="enDir">通信方向</param>
        /// <param name="byData">通信データ</param>
        public void WriteDump(E_COMM_DIR enDir, byte[] byData)
        {
            if (m_filepath == null)
            {
                return;
            }

            string stData = "";
            using (StreamWriter sw = new StreamWriter(m_filepath, true, m_encode))
            {
                try
                {
                    // バイナリを要求された場合はNULL
                    if (byData != null)
                    {
                        // 出力データを用意する
                        StringBuilder sbDump = new StringBuilder();
                        foreach (var c in byData)
                        {
                            // Bytes index the table directly. An empty array leaves the fourth
                            // field empty.
                            sbDump.Append(CTools.ASCII_CODE[c]);
                        }
                        stData = sbDump.ToString();
                    }
                    else
                    {
                        stData = "(null)";
                    }

                    // 書込み
                    sw.WriteLine("{0},{1},{2},{3}",
                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                        Thread.CurrentThread.ManagedThreadId,
#pragma warning disable IDE0010 // switch式で記述できる
                        enDir == E_COMM_DIR.SEND ? ">>>" : "<<<",
#pragma warning restore IDE0010 // switch式で記述できる
                        stData);
                }
                catch (Exception ex)
                {
                    sw.WriteLine(ex.Message);
                }
            }
        }

        /// <summary> 通信アプリログ出力 </summary>
        /// <param name="strText">出力内容</param>
        public void WriteText(string strText)
        {
            if (m_filepath == null)
            {
                return;
            }

            // Uses the same open-append-close pattern, but with three fields and no direction
            // marker. A null strText is formatted as an empty field.
            using (StreamWriter sw = new StreamWriter(m_filepath, true, m_encode))
            {
                try
                {
                    // 書込み
                    sw.WriteLine("{0},{1},{2}",
                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                        Thread.CurrentThread.ManagedThreadId,
                        strText);
                }
                catch (Exception ex)
                {
                    sw.WriteLine(ex.Message);
                }
            }
        }
    }
}
