/*
 * Adapts the application-wide measurement setup when the LCR type in use changes, and keeps the
 * stored range consistent with a given type. Both methods edit App.MeasSetupData in place,
 * converting values through a DataLcrType and tracing each change to the optional log. Only when
 * something changed is the setup given to App.MeasRefSetupData.Copy and written to the setting
 * screen's XML file. ConvertSetup does nothing unless both types are present and their names
 * differ.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// LCR の LCRType を操作するクラスです。
    /// </summary>
    internal class CLcrTypeConverter
    {
        public static void ConvertSetup(DataLcrType srcInfo, DataLcrType dstInfo, CLocalLogWrapper wlog = null)
        {
            DataMeasSetup measSetup = App.MeasSetupData;
            DataMeasRefSetup measRefSetup = App.MeasRefSetupData;
            bool isChanged = false;

            // Types are compared by Name only, so two distinct objects with the same name count as
            // the same type and nothing is converted.
            if ((null == srcInfo) || (null == dstInfo) || (srcInfo.Name == dstInfo.Name))
            {
                return;
            }

            // Old values are captured first because ConvertFrequency works on the setting objects
            // themselves, and the trace line needs the values from before and after.
            double oldStartFreq = measSetup.SweepSettings.StartFrequency.Value;
            double oldStopFreq = measSetup.SweepSettings.StopFrequency.Value;
            double oldContFreq = measSetup.ContinuousSettings.Frequency.Value;

            // The |= operator keeps isChanged true once any frequency has changed. All three
            // conversions still run, because |= does not short-circuit.
            isChanged |= dstInfo.ConvertFrequency(measSetup.SweepSettings.StartFrequency);  // sweep mode start frequency
            isChanged |= dstInfo.ConvertFrequency(measSetup.SweepSettings.StopFrequency);   // sweep mode stop frequency
            isChanged |= dstInfo.ConvertFrequency(measSetup.ContinuousSettings.Frequency);  // continue mode frequency
            if (isChanged)
            {
                wlog?.LogTrc(string.Format("Convert LCR frequency. ([{0}] start:{1}, stop:{2}, cont:{3} => [{4}] start:{5}, stop:{6}, cont:{7})",
                    srcInfo.Name, oldStartFreq, oldStopFreq, oldContFreq, dstInfo.Name,
                    measSetup.SweepSettings.StartFrequency.Value, measSetup.SweepSettings.StopFrequency.Value, measSetup.ContinuousSettings.Frequency.Value));
            }
            // range of measure setup
            {
                // The current range name is looked up in the destination type to get its range
                // value, with "1" passed as the second argument. The name is then rebuilt from
                // that value, so name and value agree for the new type.
                string rangeValue = dstInfo.GetRangeValue(measSetup.LcrSettings.RangeName, "1");
                if (rangeValue != measSetup.LcrSettings.RangeValue)
                {
                    string oldValue = measSetup.LcrSettings.RangeValue;
                    string rangeName = measSetup.LcrSettings.RangeName;

                    measSetup.LcrSettings.RangeValue = rangeValue;
                    measSetup.LcrSettings.RangeName = dstInfo.GetRangeName(rangeValue);
                    wlog?.LogTrc("Convert LCR range. ([" + srcInfo.Name + "]" + rangeName + "(" + oldValue + ") => [" + dstInfo.Name + "]" + measSetup.LcrSettings.RangeName + "(" + measSetup.LcrSettings.RangeValue + "))");
                    isChanged = true;
                }
            }
            // cable length of measure setup
            {
                // The cable length is converted by the destination type and is written back and
                // traced only when the result differs from the stored text.
                string cableLength = dstInfo.ConvertCableLength(measSetup.LcrSettings.CableLength, "1");
                if (cableLength != measSetup.LcrSettings.CableLength)
                {
                    wlog?.LogTrc("Convert LCR cable length. ([" + srcInfo.Name + "]" + measSetup.LcrSettings.CableLength + " => [" + dstInfo.Name + "]" + cableLength + ")");
                    measSetup.LcrSettings.CableLength = cableLength;
                    isChanged = true;
                }
            }
            // Reached when a frequency, range or cable length changed. measRefSetup.Copy receives
            // the converted setup before that setup is saved to the setting file.
            if (isChanged)
            {
                // Measure Reference Setup to Measure Setup
                measRefSetup.Copy(measSetup);
                // write settings
                App.MeasSetupData.WriteXml(CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.SETTING));

            }
        }

        /// <summary>
        /// Fix the LCR range setting to a value that the given LCRType can handle.
        /// </summary>
        /// <param name="srcInfo">LCRType object. (null: default type)</param>
        /// <param name="wlog">log.</param>
        public static void ProtectSetupIntegrity(DataLcrType srcInfo, CLocalLogWrapper wlog = null)
        {
            DataMeasSetup measSetup = App.MeasSetupData;
            DataMeasRefSetup measRefSetup = App.MeasRefSetupData;
            bool isChanged = false;

            // A null type falls back to the application's default LCR type, so the range check
            // always has a type to check against.
            if (srcInfo == null)
            {
                srcInfo = App.LcrTypeDefault;
            }
            // Only the LCR range is checked here, against a single type; frequencies and cable
            // length are left alone.
            string rangeValue = srcInfo.GetRangeValue(measSetup.LcrSettings.RangeName, "1");
            // If the stored range name resolves to a value other than the stored value, the value
            // is replaced and the name is rebuilt from it. If they already match, nothing is
            // written to file.
            if (measSetup.LcrSettings.RangeValue != rangeValue)
            {
                string oldValue = measSetup.LcrSettings.RangeValue;
                string rangeName = measSetup.LcrSettings.RangeName;

                measSetup.LcrSettings.RangeValue = rangeValue;
                measSetup.LcrSettings.RangeName = srcInfo.GetRangeName(rangeValue);
                wlog?.LogTrc("Fixed LCR range value. ([" + srcInfo.Name + "]" + rangeName + "(" + oldValue + ") => " + measSetup.LcrSettings.RangeName + "(" + measSetup.LcrSettings.RangeValue + "))");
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
