/*
 * Checks a web server for a newer build of the application and, if the user agrees, downloads the
 * installer, runs it and shuts the application down. Execution first probes a configured URI, then
 * CheckLatestVersion downloads a JSON version file to the temp folder, deserializes it into
 * LatestVersionSetup and compares its latest_ver against the running assembly version with
 * CompareVersion. After a confirmation dialog, UpdateSetup starts an asynchronous download behind
 * a modal progress window, and the completion handler hands off to Setup. m_latestVerSetup,
 * m_webclient and m_updateWindow are shared across these steps, so UpdateSetup and Setup depend on
 * CheckLatestVersion having filled m_latestVerSetup first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using DS.Helper;
using DS.LogSpace;

namespace PowdImpedMeasApp {
    class CAutoUpdate {
        /// <summary>
        /// The version file and the installer are both written here, and Setup later launches the
        /// installer from this same folder.
        /// </summary>
        readonly string FolderTemporary = Path.GetTempPath();
        readonly string FileVersionRemote = "";
        readonly string FileVersionLocal = "";
        /// <summary>
        /// The version-file URI is this root with the remote file name appended directly, while the
        /// installer URI joins the root and the setup name with a "/".
        /// </summary>
        readonly string UriLatestSetupRoot = "";
        readonly string UriLatestSetup = "";
        readonly string UriCheckInternet = "";
        /// <summary>
        /// Set in the constructor to the runtime type name and used as the module tag in every log
        /// entry.
        /// </summary>
        readonly string LOG_MOD_NAME = "";


        ILocalLog m_log;
        CLocalLogWrapper m_wlog;
        /// <summary>
        /// Filled by CheckLatestVersion; UpdateSetup and Setup read SetupLists[0] from it, so it
        /// must hold at least one entry before they run.
        /// </summary>
        LatestVersionSetup m_latestVerSetup;
        /// <summary>
        /// A new client is created for each download; the completion handler disposes the
        /// installer-download client.
        /// </summary>
        WebClient m_webclient;
        UpdateWindow m_updateWindow;
        CAppIni m_appIni;

        /// <summary>
        /// The running build's version, compared against latest_ver from the server and shown to
        /// the user when no update exists.
        /// </summary>
        string m_assemblyVersion = "";

        #region protected
        /// <summary>
        /// Private so that instances can only be built through the logger overload, which loads the
        /// settings.
        /// </summary>
        private CAutoUpdate(){}

        #endregion

        #region public

        /***********************************************
        * <関数名> 
        *   コンストラクタ
        ***********************************************/
        public CAutoUpdate(ILocalLog logger)
        {
            LOG_MOD_NAME = this.GetType().Name;
            // Taken from App.LogManager before the try block so the catch can still log if the
            // wrapper or settings fail.
            m_log = App.LogManager.App;
            try
            {
                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });

                m_assemblyVersion = CAssemblyPropertyInfo.AssemblyVersion;
                m_appIni = App.AppIni;

                // Every URI and file name comes from App.AppIni here; if any read fails the error
                // is logged and rethrown, so no partly configured instance is returned.
                FileVersionRemote = m_appIni.AutoUpdate_VersionFileNameRemote;
                FileVersionLocal = m_appIni.AutoUpdate_VersionFileNameLocal;
                UriLatestSetupRoot = m_appIni.AutoUpdate_UriLatestSetupRoot;
                UriLatestSetup = UriLatestSetupRoot + FileVersionRemote;
                UriCheckInternet = m_appIni.AutoUpdate_UriCheckInternet;
            }
            catch (Exception e)
            {
                m_log.Err(LOG_MOD_NAME, e);
                throw;
            }
        }


        /***********************************************
        * <関数名> 
        *   Execution
        * <機能>   
        *   自動アップデートの実行
        ***********************************************/
        public void Execution(bool dispInfoMsg = true)
        {
            //インターネットに接続できていること
            if (!CheckInternetConnection())
            {
                m_wlog.LogErr("Failed to connect internet.");
                CMessageBox.ShowErrorMessage("ERR060-001");
                return;
            }

            //最新バージョンと比較し新しいバージョンがあるか確認
            if (!CheckLatestVersion())
            {
                // Reached both when the server has no newer version and when CheckLatestVersion
                // failed, since it returns false on any exception.
                string strNowMinVer = GetVersionString(m_assemblyVersion);
                // When false, the "already latest" dialog is suppressed, but the result is still
                // logged.
                if (dispInfoMsg)
                {
                    CMessageBox.ShowInfoMessage("MSG060-002", strNowMinVer);
                }

                m_wlog.LogInf("This is the latest version checked.(" + strNowMinVer + ")");
                return;
            }

            //ダウンロード確認メッセージ
            string strLatestMinVer = GetVersionString(m_latestVerSetup.LatestVersion);

            m_wlog.LogInf("A new version has been found.(" + strLatestMinVer + ")");

            // Only a Yes result continues to the download; any other dialog result ends the
            // update.
            if (CMessageBox.ShowCheckMessage("MSG060-001", strLatestMinVer) == MessageBoxResult.Yes)
            {
                m_wlog.LogOpe("Update Check Dialog Click [Yes].");
            }
            else
            {
                m_wlog.LogOpe("Update Check Dialog Click [No].");
                return;
            }

            // Blocks until the progress window closes, because UpdateSetup shows it modally.
            UpdateSetup();
        }


        /// <summary>
        /// Returns true only when a GET to UriCheckInternet answers 200 OK within 5000 ms;
        /// timeouts, name-resolution failures and error statuses (GetResponse throws WebException
        /// for these) all land in the catch and give false.
        /// </summary>
        private bool CheckInternetConnection()
        {
            bool bRet = false;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(UriCheckInternet);
                request.Method = "GET";
                // A null proxy sends the request directly, without the system proxy settings.
                request.Proxy = null;
                request.Timeout = 5000;

                using (var ret = (HttpWebResponse)request.GetResponse())
                {
                    if (ret.StatusCode == HttpStatusCode.OK)
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// 最新バージョンと比較
        /// </summary>
        /// <returns>
        /// true:最新バージョンあり false;最新バージョンなし
        /// </returns>

        private bool CheckLatestVersion()
        {
            // Returns true only when the server's latest_ver is newer than the assembly version;
            // any download, parse or comparison problem gives false.
            bool bRet = false;
            try
            {
                string filePath = Path.Combine(FolderTemporary, FileVersionLocal);   // 移動先


                // ネットワークからファイルをダウンロード
                m_webclient = new WebClient();
                // Synchronous download, overwriting any earlier copy of the version file in the
                // temp folder.
                m_webclient.DownloadFile(UriLatestSetup, filePath);
                m_webclient.Dispose();


                // ファイルから文字列を取得
                string jsonStr = "";

                using (var reader = new StreamReader(filePath, Encoding.UTF8))
                {
                    jsonStr = reader.ReadToEnd();
                }

                // JSON⇔オブジェクト変換

                m_latestVerSetup = null;
                m_latestVerSetup = Json2Object<LatestVersionSetup>(jsonStr);
                // Reading SetupLists[0] throws if setup_list is missing or empty, and that
                // exception makes this method return false.
                Console.WriteLine(m_latestVerSetup.SetupLists[0].SetupName);


                // VersionFile削除

                File.Delete(filePath);


                if (m_latestVerSetup == null)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(m_latestVerSetup.LatestVersion))
                {
                    return false;
                }

                if (CompareVersion(m_assemblyVersion, m_latestVerSetup.LatestVersion) == COMP_VER.OLD)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }

            }
            catch (Exception )
            {
                return false;
            }

            return bRet;
        }


        /// <summary>
        /// JSON⇔オブジェクト変換
        /// </summary>
        /// <typeparam name="T">任意の型</typeparam>
        /// <param name="strJson">JSON文字列</param>
        /// <returns>JSONで読んだ値の型 returns</returns>

        private static T Json2Object<T>(String strJson)
        {
            // Jsonシリアライザ生成、型Tを設定
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            // 引数のJson文字列をByteからStreamに変換
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(strJson));
            // Json文字列から指定した型へ変換
            return (T)serializer.ReadObject(stream);
        }

        private string GetVersionString(string ver_str)
        {
            return string.Format("V{0}", GetVersionFormatting(ver_str));
        }

        private static string GetVersionFormatting(string str_assembly_version)
        {
            // HIOKIバージョン形式に変換

            string str_ver = "0.00";
            if (String.IsNullOrEmpty(str_assembly_version))
            {
                return str_ver;
            }

            List<string> ver_list = str_assembly_version.Split('.').ToList<string>();

            if (ver_list == null)
            {
                return str_ver;
            }

            int ls_count = ver_list.Count();

            int number;
            int minor;
            int build;

            switch (ls_count)
            {
                // A single part is returned as it stands, with no padding.
                case 1:
                    str_ver = ver_list[0];
                    break;
                case 2:
                    // The "00" format pads only short numbers: "5" becomes "05", while "123" stays
                    // "123".
                    Int32.TryParse(ver_list[1], out number);
                    str_ver = ver_list[0] + "." + number.ToString("00");
                    break;
                case 3:
                    Int32.TryParse(ver_list[1], out number);
                    Int32.TryParse(ver_list[2], out minor);
                    str_ver = ver_list[0] + "." + number.ToString("00");
                    // A zero third part is left off, so "2.1.0" shows as "2.01".
                    if (minor != 0)
                    {
                        str_ver = str_ver + "." + minor.ToString();
                    }
                    break;
                case 4:
                    Int32.TryParse(ver_list[1], out number);
                    Int32.TryParse(ver_list[2], out minor);
                    Int32.TryParse(ver_list[3], out build);
                    str_ver = ver_list[0] + "." + number.ToString("00");
                    if (minor != 0)
                    {
                        str_ver = str_ver + "." + minor.ToString();
                        if (build != 0)
                        {
                            str_ver = str_ver + "." + build.ToString();
                        }
                    }
                    else
                    {
                        if (build != 0)
                        {
                            str_ver = str_ver + ".0." + build.ToString();
                        }
                    }
                    break;

            }
            // Five or more parts match no case and leave the "0.00" default.
            return str_ver;
        }


        private static string GetBrilavelVersion(string str_assembly_version)
        {
            string str_ver = "0.00";
            if (String.IsNullOrEmpty(str_assembly_version))
            {
                return str_ver;
            }

            List<string> ver_list = str_assembly_version.Split('.').ToList<string>();

            if (ver_list == null)
            {
                return str_ver;
            }

            int ls_count = ver_list.Count();

            if (ls_count < 2)
            {
                return str_ver;
            }


            int number;
            Int32.TryParse(ver_list[1], out number);
            str_ver = ver_list[0] + "." + number.ToString("00");

            return str_ver;
        }


        /// <summary>
        /// セットアップのアップデート
        /// </summary>
        private void UpdateSetup()
        {
            try
            {
                // The installer name comes from the first setup_list entry, and Setup rebuilds
                // this same temp path to launch it.
                string strTmpFull = Path.Combine(FolderTemporary, m_latestVerSetup.SetupLists[0].SetupName);
                Uri uri = new Uri(string.Format("{0}/{1}", UriLatestSetupRoot, m_latestVerSetup.SetupLists[0].SetupName));

                m_updateWindow = new UpdateWindow();
                m_webclient = new WebClient();
                // Both handlers are attached before DownloadFileAsync starts, so no progress or
                // completion event is raised before they are in place.
                m_webclient.DownloadProgressChanged += SetupDownloadProgress_Changed;
                m_webclient.DownloadFileCompleted += SetupDownload_Completed;
                m_updateWindow.SetWebClient(m_webclient);

                m_updateWindow.Owner = App.TopWindow;
                // The download runs in the background, and ShowDialog then blocks here until the
                // completion handler closes the window.
                m_webclient.DownloadFileAsync(uri, strTmpFull);

                m_updateWindow.ShowDialog();

            }
            catch (Exception e)
            {
                // Failures while preparing the download are only logged; no message is shown to
                // the user.
                m_wlog.LogErr(e);
                return;
            }
        }

        /// <summary>
        /// Forwards the 0–100 percentage to the window whenever one exists.
        /// </summary>
        private void SetupDownloadProgress_Changed(object sender, DownloadProgressChangedEventArgs e)
        {
            if (m_updateWindow != null)
            {
                m_updateWindow.UpdateProgress(e.ProgressPercentage);
            }
        }

        /// <summary>
        /// 切り放しダウンロード終了イベントハンドラ
        /// セットアップ起動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void SetupDownload_Completed(object sender, AsyncCompletedEventArgs e)
        {

            // Runs once the asynchronous download ends, whether it succeeded, failed or was
            // cancelled. The client is disposed and the window is closed first, so ShowDialog in
            // UpdateSetup returns in every case.
            m_webclient.Dispose();
            if (m_updateWindow.IsVisible)
            {
                m_updateWindow.Close();
                m_updateWindow.SetWebClient(null);
            }

            // A cancelled download ends silently, with no log entry or message.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                m_wlog.LogErr("Failed to download latest version.(" + e.Error + ")");
                CMessageBox.ShowErrorMessage("ERR060-002");
                return;
            }
            // The installer is launched only when the download neither failed nor was cancelled.
            Setup();
        }


        /// <summary>
        /// セットアップ起動
        /// アプリケーション終了
        /// </summary>
        private void Setup()
        {
            try
            {
                // Starts the downloaded installer and then shuts the application down. If the
                // launch throws, the empty catch skips Shutdown and the application keeps running.
                System.Diagnostics.Process.Start(Path.Combine(FolderTemporary, m_latestVerSetup.SetupLists[0].SetupName));
                Application.Current.Shutdown();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Results are read from the first argument's side: NEW means the first version is newer,
        /// OLD means the second is newer.
        /// </summary>
        public enum COMP_VER
        {
            EQUAL = 0,          // 一致
            NEW   = 1,          // 1が2より新しい
            OLD   = 2,          // 2が1より新しい
            ERROR = 3,          // 比較エラー
        }

        /// <summary>
        /// static 比較バージョン番号
        /// </summary>
        /// <param name="strChkVer">チェックしたいバージョン番号</param>
        /// <param name="strBaseVer">比較対象バージョン番号</param>
        /// <returns></returns>
        public static COMP_VER CompareVersion(string strChkVer, string strBaseVer)
        {
            COMP_VER compared = COMP_VER.EQUAL;
            string[] parts1 = new string[4];
            string[] parts2 = new string[4];

            string[] work1 = strChkVer.Split('.');
            string[] work2 = strBaseVer.Split('.');

            try
            {
                // Array.Copy throws ArgumentException when a version has more than four parts, and
                // that is turned into ERROR.
                Array.Copy(work1, parts1, work1.Length);
                Array.Copy(work2, parts2, work2.Length);
            }
            catch (ArgumentException)
            {
                return COMP_VER.ERROR;
            }

            for (int i = 0; i < 4; i++)
            {
                int val1, val2;
                // TryParse yields 0 for null or non-numeric parts, so "1.x" compares like "1.0".
                Int32.TryParse(parts1[i], out val1);
                Int32.TryParse(parts2[i], out val2);

                if (val1 < val2)
                {
                    compared = COMP_VER.OLD;
                    break;
                }
                else if (val1 > val2)
                {
                    compared = COMP_VER.NEW;
                    break;
                }
            }

            return compared;
        }

        /// <summary>
        /// Accepts strChkVer when it is equal to or newer than strValidVer; e.g. "1.1" against
        /// "1.2" gives OLD and therefore false, and more than four parts also gives false.
        /// </summary>
        public static bool IsValidSettingVersion(string strChkVer, string strValidVer)
        {
            bool bRet = true;

            COMP_VER ver = CompareVersion(strChkVer, strValidVer);

            if ((ver == COMP_VER.OLD) || (ver == COMP_VER.ERROR))
            {
                bRet = false;
            }

            return bRet;
        }


        #endregion

    }

    /// <summary>
    /// Maps the server's version file to an object using the JSON keys file_ver, latest_ver and
    /// setup_list.
    /// </summary>
    [DataContract]
    public class LatestVersionSetup
    {
        [DataMember(Name = "file_ver")]
        public string FileVersion { get; set; }

        [DataMember(Name = "latest_ver")]
        public string LatestVersion { get; set; }

        /// <summary>
        /// The update code only uses the first entry of this list.
        /// </summary>
        [DataMember(Name = "setup_list")]
        public List<SetupList> SetupLists { get; set; }

        /// <summary>
        /// One installer entry, read from the keys setup_name and setup_lang.
        /// </summary>
        [DataContract]
        public class SetupList
        {
            [DataMember(Name = "setup_name")]
            public string SetupName { get; set; }

            [DataMember(Name = "setup_lang")]
            public string SetupLang { get; set; }
        }

        public LatestVersionSetup()
        {
            var setupList = new SetupList();
        }
    }
}
