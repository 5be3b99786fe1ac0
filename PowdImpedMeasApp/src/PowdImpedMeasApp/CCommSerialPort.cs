/*
 * Finds serial ports on the machine through WMI and talks over one of them with text commands.
 * Search builds a name table and returns its keys, and the table is only rebuilt when the system's
 * list of port names changes. Open replaces any port already open with a new one, Send writes a
 * CRLF-terminated command, and Receive returns whatever has arrived so far. Close drops the port
 * and clears the recorded name list, so the next Search rebuilds the table. The public static
 * filters decide which Plug and Play entities count as device ports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using DS.LogSpace;

namespace PowdImpedMeasApp
{
    internal class CCommSerialPort : ICommLib<string, CSerialSettings, string>
    {
        /// <summary>
        /// Port names seen at the last table rebuild. It starts empty, so the first Search with at
        /// least one port present always rebuilds the table.
        /// </summary>
        private string[] m_currPorts = new string[0];

        /// <summary>
        /// Null until Open runs and again after Close. If Open fails, it can hold a port object
        /// that is not open.
        /// </summary>
        protected SerialPort m_port;
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why every log call uses
        /// ?.
        /// </summary>
        protected CLocalLogWrapper m_wlog;
        /// <summary>
        /// Maps a port name to a caption or a PnP DeviceID. Search returns only the keys.
        /// </summary>
        protected Dictionary<string, string> m_portsTbl = new Dictionary<string, string>();

        public CCommSerialPort()
        {
        }

        public CCommSerialPort(ILocalLog logger) : this()
        {
            // The given logger is used only to report a failure while building the wrapper. All
            // later logging goes through m_wlog.
            if (logger == null)
            {
                throw new ArgumentNullException("logger is NULL.");
            }

            string cls = GetType().Name;

            try
            {
                m_wlog = new CLocalLogWrapper(cls, new[] { E_LOG_ID.APP });
            }
            catch (Exception ex)
            {
                logger.Err(cls, ex);
                throw;
            }
        }

        public virtual List<string> Search(ICommSearchCondition condition)
        {
            try
            {
                // A null condition, or one of another type, falls back to serial ports plus the
                // device filter.
                var cond = condition as CCommSerialPortSearchCondition;
                if (cond == null)
                {
                    cond = new CCommSerialPortSearchCondition()
                    {
                        IncludeSerialPort = true,
                        Filter = FilterBrilavelDevice,
                    };
                }

                // May leave the table as it was if the port names have not changed since the last
                // rebuild, even when a different condition is passed.
                EnumComPorts(m_portsTbl, cond);

                var ports = new List<string>();
                foreach (var item in m_portsTbl.Keys)
                {
                    ports.Add(item);
                }

                return ports;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 指定の条件でシリアルポートをオープンします
        /// </summary>
        /// <param name="connectInfo"></param>
        /// <returns></returns>
        public bool Open(CSerialSettings connectInfo)
        {
            var settings = connectInfo;
            if (settings == null)
            {
                throw new ArgumentException("connectInfo is not set.");
            }

            // Reopening is allowed: the old port is closed with a warning rather than left open.
            if (IsOpen())
            {
                m_wlog?.LogWrn("Already open this port.(" + connectInfo.PortName + ")");
                Close();
            }

            m_port = new SerialPort();

            try
            {
                m_port.PortName = settings.PortName;
                m_port.BaudRate = settings.BaudRate;

                // A zero DataBits leaves the SerialPort default in place.
                if (settings.DataBits != 0)
                {
                    m_port.DataBits = settings.DataBits;
                }

                m_port.Parity = settings.ParitySet;
                m_port.StopBits = settings.StopBitsSet;
                m_port.RtsEnable = settings.RtsEnable;
                m_port.WriteTimeout = settings.Timeout;
                m_port.ReadBufferSize = settings.ReadBufferSize;

                m_port.Open();

                // Clears anything queued before this session so the first exchange starts with
                // empty buffers.
                m_port.DiscardOutBuffer();
                m_port.DiscardInBuffer();

                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                m_wlog?.LogDbg(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                return false;
            }
        }

        /// <summary>
        /// オープンされているポートをクローズさせます
        /// </summary>
        public void Close()
        {
            if (m_port == null)
            {
                return;
            }

            try
            {
                m_port.Close();
                m_port = null;

                // Resetting the recorded names makes the next EnumComPorts differ from the current
                // list and rebuild the table.
                m_currPorts = new string[0];
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 現在のポートがオープンしているか否かを返却します
        /// </summary>
        public bool IsOpen()
        {
            // A port object that exists but failed to open, or any error while checking, gives
            // false.
            try
            {
                if (m_port != null && m_port.IsOpen)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                return false;
            }
        }

        /// <summary>
        /// コマンドを送信します
        /// </summary>
        /// <paramref name="command">コマンド文字列</paramref>
        /// <returns></returns>
        public bool Send(string command)
        {
            // Every command is terminated with CRLF here, so callers pass the bare command text.
            command += "\r\n";

            try
            {
                // Drops unread input before writing, so a later Receive sees only bytes that
                // arrive after this command.
                m_port.DiscardInBuffer();
                m_port.DiscardOutBuffer();

                m_port.Write(command);

                return true;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        public bool Receive(out string result)
        {
            result = "";

            try
            {
                // ReadExisting returns only what is buffered at this moment. The text can be
                // partial or empty, yet the method still returns true.
                result = m_port.ReadExisting();

                return true;
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// ComポートとClsidテーブルの作成
        /// </summary>
        private int EnumComPorts(Dictionary<string, string> tbl, CCommSerialPortSearchCondition condition)
        {
            var currPort = GetFrameworkSerialPorts();

            // The table is rebuilt only when the current names differ from the recorded ones in
            // content or order.
            if (!m_currPorts.SequenceEqual(currPort))
            {
                tbl.Clear();

                if (condition.IncludeSerialPort)
                {
                    // Serial-port entries go in first. Because duplicates are skipped, a name
                    // found here keeps its caption value over a later PnP match.
                    AddSerialPorts(tbl);
                }

                AddComAndLptPorts(tbl, condition.Filter);

                m_currPorts = currPort;
            }

            return tbl.Count;
        }

        private static void AddSerialPorts(Dictionary<string, string> tbl)
        {
            ManagementClass mcPorts = new ManagementClass("Win32_SerialPort");
            ManagementObjectCollection colPorts = mcPorts.GetInstances();

            foreach (ManagementObject port in colPorts)
            {
                string deviceId = (string)port.GetPropertyValue("DeviceID");
                string caption = (string)port.GetPropertyValue("Caption");

                // The first entry for a name wins, and later duplicates are ignored.
                if (!tbl.ContainsKey(deviceId))
                {
                    tbl.Add(deviceId, caption);
                }
            }
        }

        private static void AddComAndLptPorts(Dictionary<string, string> tbl, Func<ManagementBaseObject, bool> filter)
        {
            //COM,LPT
            Regex regex = new Regex(@"COM\d+", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            ManagementClass mcProp = new ManagementClass("Win32_PNPEntity");
            ManagementObjectCollection ports = mcProp.GetInstances();

            foreach (ManagementObject prop in ports)
            {
                // The fixed class GUID check runs first. The caller's filter only sees entities
                // that pass it.
                if (!FilterComAndLpt(prop))
                {
                    continue;
                }

                if (filter != null && !filter(prop))
                {
                    continue;
                }

                string caption = (string)prop.GetPropertyValue("Caption");
                // Takes the first "COMn" in the caption, case-insensitively. For a caption like
                // "USB Serial Device (COM3)" the key is "COM3" and the value is that entity's
                // DeviceID. Captions without a match are skipped.
                var match = regex.Match(caption);

                if (match.Success)
                {
                    if (!tbl.ContainsKey(match.Value))
                    {
                        tbl.Add(match.Value, (string)prop.GetPropertyValue("DeviceID"));
                    }
                }
            }
        }

        private static void AddFrameworkSerialPortTbl(Dictionary<string, string> tbl)
        {
            var ports = SerialPort.GetPortNames();

            foreach (var port in ports)
            {
                if (!tbl.ContainsKey(port))
                {
                    tbl.Add(port, "unknown");
                }
            }
        }

        private static string[] GetFrameworkSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// COMポート、LPTポートを対象とするフィルター
        /// </summary>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        private static bool FilterComAndLpt(ManagementBaseObject pnpEntity)
        {
            string classGuid = (string)pnpEntity.GetPropertyValue("ClassGuid");

            // The third argument makes the comparison ignore case, and a missing ClassGuid never
            // equals the constant.
            if (String.Compare(classGuid, "{4D36E978-E325-11CE-BFC1-08002BE10318}", true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 日置デバイスを対象とするフィルター
        /// </summary>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        public static bool FilterBrilavelDevice(ManagementBaseObject pnpEntity)
        {
            string manufacturer = (string)pnpEntity.GetPropertyValue("Manufacturer");
            string service = (string)pnpEntity.GetPropertyValue("Service");

            // Both the manufacturer and the service must match, ignoring case. A missing property
            // gives false.
            if (String.Compare(manufacturer, "BRILAVEL E.E. CORPORATION", true) == 0)
            {
                if (String.Compare(service, "BrilavelUsbCdc", true) == 0 || // 3533本体で使っている
                    String.Compare(service, "BRILAVEL_USBCDC", true) == 0)   // SF2559/2558で使っている
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 日置デバイスを対象外とするフィルター
        /// </summary>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        public static bool FilterExccludeBrilavelDevice(ManagementBaseObject pnpEntity)
        {
            // Any entity that fails the device filter passes here, including ones with missing
            // properties.
            return !FilterBrilavelDevice(pnpEntity);
        }

        /// <summary>
        /// Microsoft標準ドライバを対象とするフィルター
        /// </summary>
        /// <remarks>
        /// 3533本体で使っていると思われるもの
        /// </remarks>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        public static bool FilterStandardDriver(ManagementBaseObject pnpEntity)
        {
            string manufacturer = (string)pnpEntity.GetPropertyValue("Manufacturer");
            string service = (string)pnpEntity.GetPropertyValue("Service");

            // Unlike the other filters, these comparisons are case-sensitive, so the exact casing
            // of both strings is required.
            if (String.Compare(manufacturer, "Microsoft") == 0 &&
                String.Compare(service, "usbser") == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 日置デバイスかMicrosoft標準ドライバを対象とするフィルター
        /// </summary>
        /// <param name="pnpEntity"></param>
        /// <returns></returns>
        public static bool FilterBrilavelOrStandardDriver(ManagementBaseObject pnpEntity)
        {
            //プロパティ内容
            //https://msdn.microsoft.com/en-us/library/aa394216(v=vs.85).aspx?f=255&MSPPError=-2147217396

            if (FilterBrilavelDevice(pnpEntity) || FilterStandardDriver(pnpEntity))
            {
                return true;
            }

            return false;
        }

        public static bool FilterExccludeBrilavelAndStandardDriver(ManagementBaseObject pnpEntity)
        {
            // Rejects both device ports and standard-driver ports and passes everything else.
            return !FilterBrilavelOrStandardDriver(pnpEntity);
        }
    }
}
