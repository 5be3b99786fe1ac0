/*
 * Bundles the data the measurement page works with: mode, sample, save and monitor settings, plus
 * one device-information block for each of four instruments. Initialize replaces every member with
 * a fresh object. Copy instead copies field by field into the objects already held, so anything
 * bound to them keeps the same reference. Both methods log an exception through m_wlog and then
 * rethrow it.
 */
using System;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary> 測定ページデータクラス </summary>
    public class DataPageMeas : DataCommon<DataPageMeas>
    {
        /// <summary>
        /// The fields behind the notifying properties start out with instances, so a new page
        /// object never exposes null through them.
        /// </summary>
        private DataMeasModeInfo m_modeInfo = new DataMeasModeInfo();

        /// <summary> 測定モード情報 </summary>
        public DataMeasModeInfo ModeInfo
        {
            get { return m_modeInfo; }
            set { SetProperty(ref m_modeInfo, value); }
        }

        private DataMaterialInfo m_matInfo = new DataMaterialInfo();

        /// <summary> 試料情報 </summary>
        public DataMaterialInfo MatInfo
        {
            get { return m_matInfo; }
            set { SetProperty(ref m_matInfo, value); }
        }

        /// <summary> 各機器情報 </summary>
        public DataDevInfo DevInfoIM { get; set; } = new DataDevInfo();
        /// <summary> 各機器情報 </summary>
        public DataDevInfo DevInfoRM { get; set; } = new DataDevInfo();
        /// <summary> 各機器情報 </summary>
        public DataDevInfo DevInfoDM { get; set; } = new DataDevInfo();
        /// <summary> 各機器情報 </summary>
        public DataDevInfo DevInfoPM { get; set; } = new DataDevInfo();

        private DataSaveIn m_saveIn = new DataSaveIn();

        /// <summary> 保存情報 </summary>
        public DataSaveIn SaveIn
        {
            get { return m_saveIn; }
            set { SetProperty(ref m_saveIn, value); }
        }

        private DataMonitor m_monitorInfo = new DataMonitor();

        /// <summary> モニター情報 </summary>
        public DataMonitor MonitorInfo
        {
            get { return m_monitorInfo; }
            set { SetProperty(ref m_monitorInfo, value); }
        }

        /// <summary> 初期化 </summary>
        public override void Initialize()
        {
            try
            {
                // ModeInfo, MatInfo, SaveIn and MonitorInfo are assigned through their setters and
                // therefore through SetProperty. The four DevInfo properties are plain
                // auto-properties and are assigned without that call.
                ModeInfo = new DataMeasModeInfo();
                MatInfo = new DataMaterialInfo();
                SaveIn = new DataSaveIn();
                MonitorInfo = new DataMonitor();
                DevInfoIM = new DataDevInfo();
                DevInfoRM = new DataDevInfo();
                DevInfoDM = new DataDevInfo();
                DevInfoPM = new DataDevInfo();
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary> コピー </summary>
        public override void Copy(DataPageMeas src)
        {
            try
            {
                // src and each of its members must be non-null. If one is null, the resulting
                // exception is logged and rethrown, and any members copied before it keep their
                // new values.
                ModeInfo.Copy(src.ModeInfo);
                MatInfo.Copy(src.MatInfo);
                SaveIn.Copy(src.SaveIn);
                MonitorInfo.Copy(src.MonitorInfo);
                DevInfoIM.Copy(src.DevInfoIM);
                DevInfoRM.Copy(src.DevInfoRM);
                DevInfoDM.Copy(src.DevInfoDM);
                DevInfoPM.Copy(src.DevInfoPM);
            }
            catch (Exception ex)
            {
                m_wlog.LogErr(ex);
                throw;
            }
        }
    }
}
