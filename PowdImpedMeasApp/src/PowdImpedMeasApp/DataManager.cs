/*
 * Gathers the application's setting groups into one object: application, measurement setup,
 * calibration, DCR, device thresholds and other. Initialize and Copy forward to each group in the
 * same fixed order. Copy writes into the groups this object already holds instead of taking src's,
 * so references to those groups stay valid across a Copy.
 */
namespace PowdImpedMeasApp
{
    /// <remarks>
    /// 設定ファイルを統合。
    /// </remarks>
    public class DataManager : DataCommon<DataManager>
    {
        #region アプリケーション

        /// <summary>
        /// アプリケーション
        /// </summary>
        public DataManagerApp App { get; set; } = new DataManagerApp();

        #endregion

        #region 測定設定条件
        /// <summary>
        /// 測定設定条件
        /// </summary>
        public DataManagerMeasSetup MeasSetup { get; set; } = new DataManagerMeasSetup();
        #endregion 測定設定条件

        #region 校正設定
        /// <summary>
        /// 校正設定
        /// </summary>
        public DataManagerCalib Calib { get; set; } = new DataManagerCalib();
        #endregion 校正設定

        #region DCR設定
        /// <summary>
        /// DCR設定
        /// </summary>
        public DataManagerDcr Dcr { get; set; } = new DataManagerDcr();
        /// <summary>
        /// デバイス閾値設定
        /// </summary>
        public DataManagerDeviceThreshold DeviceThreshold { get; set; } = new DataManagerDeviceThreshold();
        #endregion DCR設定

        #region その他
        /// <summary>
        /// その他
        /// </summary>
        public DataManagerOther Other { get; set; } = new DataManagerOther();

        #endregion その他

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Each group resets itself; none is replaced with a new instance.
            App.Initialize();
            MeasSetup.Initialize();
            Calib.Initialize();
            Dcr.Initialize();
            DeviceThreshold.Initialize();
            Other.Initialize();
        }
        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        /// <param name="src">コピー</param>
        public override void Copy(DataManager src)
        {
            // src and each of its groups must be non-null, since every line here dereferences them
            // without a check.
            App.Copy(src.App);
            MeasSetup.Copy(src.MeasSetup);
            Calib.Copy(src.Calib);
            Dcr.Copy(src.Dcr);
            DeviceThreshold.Copy(src.DeviceThreshold);
            Other.Copy(src.Other);
        }
        #endregion 公開メソッド
    }
}
