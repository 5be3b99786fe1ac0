/*
 * Converts the resistance meter range in the application-wide measurement setup when the RM type
 * changes. If the range changed, it copies the setup into the reference setup and saves it to the
 * setting screen's XML file. Nothing happens when either type is null or both have the same Name.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// RM の RmType を操作するクラスです。
    /// </summary>
    internal class CRmTypeConverter
    {
        public static void ConvertSetup(DataRmType srcInfo, DataRmType dstInfo, CLocalLogWrapper wlog = null)
        {
            DataMeasSetup measSetup = App.MeasSetupData;
            DataMeasRefSetup measRefSetup = App.MeasRefSetupData;
            bool isChanged = false;

            if ((null == srcInfo) || (null == dstInfo) || (srcInfo.Name == dstInfo.Name))
            {
                return;
            }

            // range of measure setup
            var result = dstInfo.ConvertRange(measSetup.RmSettings.RangeValue);
            // ConvertRange returns the new range value and its name as a pair. Unlike the LCR
            // converter, it converts from the current range value rather than from the name.
            string rangeValue = result.Item1;
            string rangeName = result.Item2;
            // Only the value is compared, so a result that differs from the stored setup in name
            // alone is not written.
            if (rangeValue != measSetup.RmSettings.RangeValue)
            {
                string oldValue = measSetup.RmSettings.RangeValue;
                string oldRangeName = measSetup.RmSettings.RangeName;

                measSetup.RmSettings.RangeValue = rangeValue;
                measSetup.RmSettings.RangeName = rangeName;
                wlog?.LogTrc("Convert RM range. ([" + srcInfo.Name + "]" + oldRangeName + "(" + oldValue + ") => [" + dstInfo.Name + "]" + measSetup.RmSettings.RangeName + "(" + measSetup.RmSettings.RangeValue + "))");
                isChanged = true;
            }
            if (isChanged)
            {
                // Measure Reference Setup to Measure Setup
                measRefSetup.Copy(measSetup);
                // write settings
                App.MeasSetupData.WriteXml(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.SETTING));

            }
        }
    }
}
