using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Communication management class.
    /// </summary>
    internal class CComManager
    {
        #region 　定数
        //
        // Virtual COM.Include strongly restricted words.
        //
        private const string DEV_NAME_KEY_SENSOR_UNIT = "HuMANDATA";    // H2987,HID-compliant USB barcode scanner,HuMANDATA LTD. H2987-CONNECTOR
        private const string DEV_NAME_KEY_LCR_METER   = "IM35";         // IM3533,USB serial Port,Brilavel.IM35
        private const string DEV_NAME_KEY_RES_METER   = "RM35";         // RM3548,USB serial Port,Brilavel.RM35

        /// <summary>
        /// dummy com port name for DM(send data) debug 
        /// </summary>
        public const string DMY_PORT_DM  = "COM900";
        /// <summary>
        /// dummy com port name for PM(bk data) debug
        /// </summary>
        public const string DMY_PORT_PM  = "COM901";
        /// <summary>
        /// dummy com port name for RM debug
        /// </summary>
        public const string DMY_PORT_RM  = "COM902";
        /// <summary>
        /// dummy com port name for LCR debug
        /// </summary>
        public const string DMY_PORT_LCR = "COM903";

        /// <summary>
        /// check dummy com port name by a port name
        /// </summary>
        /// <param name="port">com port name</param>
        /// <returns>ture:is a dummy name/false:is not a dummy name</returns>
        public static bool IsDummyPort(string port)
        {
            if ((port == DMY_PORT_DM) || (port == DMY_PORT_PM) || (port == DMY_PORT_LCR) || (port == DMY_PORT_RM))
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 内部クラス型定義
        /// <summary>
        /// Device type for easy.
        /// </summary>
        public enum E_EASY_DEV_TYPE
        {
            EDT_NON = 0,        // something
            EDT_SENSOR_UNIT,    // sensor unit
            EDT_LCR_MET,        // LCR meter
            EDT_RES_MET,        // resistor meter
            EDT_NUM
        };

        /// <summary>
        /// Serial communication ports information class
        /// </summary>
        public class CComInfo
        {
            public CComInfo()
            {
                // Ids start at 1. Integer arithmetic is unchecked by default, so after
                // int.MaxValue the seed wraps negative and restarts at 1. Ids stay positive but
                // can repeat.
                m_idSeed++;
                if (m_idSeed < 0)
                {
                    m_idSeed = 1;
                }
                Id = m_idSeed;
            }
            public int Id { get; set; }
            public string Name { get; set; }
            public E_EASY_DEV_TYPE EasyDevType { get; set; }

            public override string ToString()
            {
                return "Id" + String.Format(":{0},", Id)
                            + "Name:" + Name + ","
                            + "EasyDevType" + String.Format(":{0}", EasyDevType);
            }

            public void Copy(CComInfo src)
            {
                // The Id is copied too, so two CComInfo objects can end up with the same Id.
                this.Id = src.Id;
                this.Name = src.Name;
                this.EasyDevType = src.EasyDevType;
            }

            public bool IsSameEntry(CComInfo src)
            {
                // Entries are compared by Name and EasyDevType only. The Id is ignored, so a copy
                // or a re-created entry counts as the same.
                if ((this.Name == src.Name) && (this.EasyDevType == src.EasyDevType))
                {
                    return true;
                }
                return false;
            }

            private static int m_idSeed = 0;
        }
        #endregion
        #region プロパティ変数定義
        /// <summary>
        /// List of serial communication ports information
        /// </summary>
        private List<CComInfo> m_comList = new List<CComInfo>();
        #endregion
        #region フィールド＆プロパティ
        /// <summary>
        /// Measure time class
        /// </summary>
        private DS.Helper.CMeasTime m_measTime = new DS.Helper.CMeasTime("CComManager");    // startup log output definition
        /// <summary>
        ///  configure application settings file class object
        /// </summary>
        private CAppIni m_appIni;
        /// <summary>
        /// local log class object
        /// </summary>
        private CLocalLogWrapper m_wlog;
        /// <summary>
        /// DeviceChange event class object
        /// </summary>
        private ManagementEventWatcher m_watcher;
        /// <summary>
        /// Re-search switch on COM device 
        /// </summary>
        private bool m_bExecSearchComs = true;
        #endregion
        #region public関数
        /// <summary>
        /// default initializer
        /// </summary>
        /// <param name="logger">logger</param>
        public CComManager(DS.LogSpace.ILocalLog logger)
        {
            string className = GetType().Name;
            try
            {
                m_appIni = App.AppIni;
                m_comList.Clear();
                m_wlog = new CLocalLogWrapper(className, new E_LOG_ID[] { E_LOG_ID.APP });
                m_bExecSearchComs = true;
            }
            catch (Exception ex)
            {
                logger.Err(className, ex);
                throw;
            }
            // This runs outside the try, so a failure to start the WMI watcher is not logged here
            // and goes straight to the caller.
            SetDeviceChangeEventHandler();
        }

        /// <summary>
        /// search port
        /// </summary>
        /// <returns>port count</returns>
        public int Search()
        {
            try
            {
                // device change event
                if (m_bExecSearchComs)
                {
                    // The flag is cleared before enumerating. A device event that arrives during
                    // the scan sets it again, so the next Search rescans. If the scan throws, the
                    // flag stays false and the list may be partial until Reset or the next device
                    // event.
                    m_bExecSearchComs = false;
                    EnumComPorts(m_comList);
                }
                // When no rescan is pending, this is the count of the cached list.
                return m_comList.Count;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return 0;
            }
        }

        /// <summary>
        /// Get detected COM port information.
        /// </summary>
        /// <param name="easyDevType">Easy Device type.</param>
        /// <returns>COM port information</returns>
        public List<CComInfo> GetComInfo(E_EASY_DEV_TYPE easyDevType = E_EASY_DEV_TYPE.EDT_NON)
        {
            List<CComInfo> resDetectComs = new List<CComInfo>();

            try
            {
                if (easyDevType == E_EASY_DEV_TYPE.EDT_NON)
                {
                    // The result is a new list holding the same CComInfo objects, so changing the
                    // list does not touch m_comList, but changing an entry does.
                    resDetectComs.AddRange(m_comList.ToArray());
                }
                else
                {
                    IEnumerable<CComInfo> query = from item in m_comList
                                                  where item.EasyDevType == easyDevType
                                                  select item;
                    // With no match the result stays an empty list. This method never returns
                    // null, even after an exception.
                    if (query.Any())
                    {
                        resDetectComs = query.ToList();
                    }
                }

                return resDetectComs;
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                return resDetectComs;
            }
        }

        /// <summary>
        /// Clear a port list.
        /// </summary>
        public void Clear()
        {
            m_comList.Clear();
        }

        /// <summary>
        /// reset search task.
        /// </summary>
        public void Reset()
        {
            // Only marks the list as stale. The rescan happens on the next Search call.
            m_bExecSearchComs = true;
        }
        #endregion
        #region private関数
        /// <summary>
        /// Searching and enumerate the COM ports currently available on the computer.
        /// </summary>
        /// <returns>list count</returns>
        private int EnumComPorts(List<CComInfo> tbl)
        {
            // リスト初期化
            tbl.Clear();

            //
            // 端末情報の収集
            //
            // COMデバイス
            AddComAndLptPorts(tbl);
            // Dummy ports are added after the real ones. If a real port has the same name,
            // AddComList keeps its Id and switches its type to the dummy's type.
            if (m_appIni.Debug_UseDummyDeviceDM)
            {
                AddComList(tbl, DMY_PORT_DM, E_EASY_DEV_TYPE.EDT_SENSOR_UNIT);
            }
            if (m_appIni.Debug_UseDummyDevicePM)
            {
                AddComList(tbl, DMY_PORT_PM, E_EASY_DEV_TYPE.EDT_SENSOR_UNIT);
            }
            if (m_appIni.Debug_UseDummyDeviceRM)
            {
                AddComList(tbl, DMY_PORT_RM, E_EASY_DEV_TYPE.EDT_RES_MET);
            }
            if (m_appIni.Debug_UseDummyDeviceLCR)
            {
                AddComList(tbl, DMY_PORT_LCR, E_EASY_DEV_TYPE.EDT_LCR_MET);
            }

            return tbl.Count;
        }

        /// <summary>
        /// 現在環境の端末利用可能なCOMポート検出イベント
        /// </summary>
        private void SetDeviceChangeEventHandler()
        {
            // https://msdn.microsoft.com/en-us/library/aa394513(v=vs.85).aspx    -  デバイス変化イベント
            m_watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 Or EventType = 3"));
            // EventType 2 is device arrival and 3 is device removal. The handler runs on a WMI
            // thread and only sets the flag, so the actual rescan is left to Search.
            m_watcher.EventArrived += (sender, e) =>
            {
                m_bExecSearchComs = true;
                SerialPort.GetPortNames();
                return;
            };
            m_watcher.Start();
        }

        /// <summary>
        /// COMデバイスの取得
        /// </summary>
        /// <param name="tbl">COM名リスト</param>
        private void AddComAndLptPorts(List<CComInfo> tbl)
        {
            // 使用するパターン
            var rex = new Regex(@"COM\d+", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // デバイスマネージャ(Win32_PNPEntity)　から　ポート（ClassGuid IS  "{4d36e978-e325-11ce-bfc1-08002be10318}"）、アンテナ（"{cd13eb30-c879-11dd-8e98-0019e1b1e8bd}"）
            var searcher = new ManagementClass("Win32_PNPEntity");
            foreach(ManagementObject queryObj in searcher.GetInstances())
            {
                // The class GUID admits both COM and LPT ports.
                if (FilterComAndLpt(queryObj) != false)
                {
                    // シリアルドライバ以外を弾く
                    string pnpName = queryObj["Name"] as string;
                    // LPT entries are dropped here: only names containing "(CO", as in "(COM3)",
                    // pass.
                    if ((pnpName != null) && (0 <= pnpName.IndexOf("(CO", StringComparison.OrdinalIgnoreCase)))
                    {
                        // パターンに一致する部分を探して、一致した部分文字列（比較文字列）を取り出す。
                        Match match = rex.Match((string)queryObj.GetPropertyValue("Caption"));
                        // Takes the first "COM" plus digits in the Caption, ignoring case. For
                        // example, "... (COM12)" gives "COM12".
                        if (match.Success)
                        {
                            string comName = match.Value;
                            // Meters are identified by the bus-reported description, which can
                            // differ from the driver's display name in pnpName.
                            string realPnpName = GetPNPBusReport(queryObj);

                            Console.WriteLine("DEVICE: " + pnpName + "/" + realPnpName);
                            m_wlog.LogDbg("Found com device " + pnpName + ". (WMI bus report:" + realPnpName + ")");

                            // 仮想シリアル名の取得
                            E_EASY_DEV_TYPE easyDevType = E_EASY_DEV_TYPE.EDT_NON;
                            easyDevType = GetEasyDeviceType(pnpName, realPnpName);
                            AddComList(tbl, comName, easyDevType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 仮想COMの BUS REPORT を取得
        /// </summary>
        /// <param name="entry">Win32_PNPEntity のインスタンス</param>
        /// <returns>"DEVPKEY_Device_BusReportedDeviceDesc" の値</returns>
        private static string GetPNPBusReport(ManagementObject entry)
        {
            object[] pnpParams = new object[2];
            pnpParams[0] = new[] { "DEVPKEY_Device_BusReportedDeviceDesc" };
            pnpParams[1] = null;
            // GetDeviceProperties has an output parameter. After the call, the second array
            // element holds the returned property objects.
            entry.InvokeMethod("GetDeviceProperties", pnpParams);
            ManagementBaseObject[] devProps = (ManagementBaseObject[])pnpParams[1];
            if (devProps.Length > 0)
            {
                var prop = devProps[0].Properties.OfType<PropertyData>().FirstOrDefault(p => p.Name == "Data");
                // A value that is missing or not a string gives an empty string, so
                // GetEasyDeviceType always gets a non-null report.
                if (prop != null) return (prop.Value as string) ?? "";
            }
            return string.Empty;
        }

        // COM名でデバイスを特定する
        private static E_EASY_DEV_TYPE GetEasyDeviceType(string pnpName, string pnpBusReport)
        {
            // Checks run in order and the first match wins. The sensor unit is matched on the PnP
            // name; the two meters are matched on the bus report. A device matching none gets
            // EDT_NON but is still listed.
            if (pnpName.IndexOf(DEV_NAME_KEY_SENSOR_UNIT, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return E_EASY_DEV_TYPE.EDT_SENSOR_UNIT;
            }
            else if (pnpBusReport.IndexOf(DEV_NAME_KEY_LCR_METER, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return E_EASY_DEV_TYPE.EDT_LCR_MET;
            }
            else if (pnpBusReport.IndexOf(DEV_NAME_KEY_RES_METER, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return E_EASY_DEV_TYPE.EDT_RES_MET;
            }
            return E_EASY_DEV_TYPE.EDT_NON;
        }

        /// <summary>
        /// COMポートデータの登録と更新
        /// </summary>
        /// <param name="list">Com名リスト</param>
        /// <param name="comName">新規登録Com名</param>
        private static void AddComList(List<CComInfo> list, string comName, E_EASY_DEV_TYPE easyDevType)
        {
            CComInfo chkEntry;
            IEnumerable<CComInfo> query = from item in list
                                          where item.Name == comName
                                          select item;
            // Names are unique in the list. The first call with a given name creates the entry;
            // later calls only overwrite its type, so the last caller decides the type while the
            // Id is kept.
            if (!query.Any())
            {
                chkEntry = new CComInfo
                {
                    Name = comName,
                    EasyDevType = easyDevType
                };
                list.Add(chkEntry);
                return;
            }

            chkEntry = query.First();
            if (chkEntry.EasyDevType != easyDevType)
            {
                chkEntry.EasyDevType = easyDevType;
            }
        }

        /// <summary>
        /// Framework標準のシリアルポートを取得。
        /// </summary>
        /// <returns></returns>
        private static string[] GetFrameworkSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// use COM or LPT filter. 
        /// </summary>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        private static bool FilterComAndLpt(ManagementBaseObject pnpEntity)
        {
            // https://learn.microsoft.com/ja-jp/windows-hardware/drivers/install/system-defined-device-setup-classes-available-to-vendors#ports-includes-com-and-lpt-ports
            string gClassGuid = (string)pnpEntity.GetPropertyValue("ClassGuid");
            // The comparison ignores case. A null ClassGuid compares as unequal, so the entity is
            // skipped.
            if (0 == string.Compare(gClassGuid, "{4D36E978-E325-11CE-BFC1-08002BE10318}", true))
            {   // Ports (includes COM and LPT ports)
                return true;
            }
            return false;
        }
        #endregion

    }

}
