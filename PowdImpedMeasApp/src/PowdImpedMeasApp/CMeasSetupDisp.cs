/*
 * Builds a multi-line text summary of the current measurement setup from App.MeasSetupData for
 * display. GetString picks the pieces that depend on the mode. Sweep and continuous AC show the
 * signal level and the LCR range and speed. DC shows the resistance meter range and speed, with a
 * blank line where the level would be. Electrode diameter and trigger settings are then appended.
 * Each mode block is padded with trailing line breaks to four lines, so the following lines start
 * at the same position in every mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

using ioxp = OxyPlot.Wpf;


namespace PowdImpedMeasApp
{
    class CMeasSetupDisp
    {
        /// <summary>
        /// Display labels for the three modes; the Create methods index this table only with these
        /// keys.
        /// </summary>
        readonly Dictionary<E_MEAS_MODE, string> MeasModeToStr = new Dictionary<E_MEAS_MODE, string>()
        {
            {E_MEAS_MODE.AC_SWEEP, "Sweep" },
            {E_MEAS_MODE.AC_CONT, "Continuous" },
            {E_MEAS_MODE.DC, "DC" },
        };

        public CMeasSetupDisp()
        {

        }

        public  string GetString(E_MEAS_MODE measMode, DataLcrType lcrTypeInfo, DataRmType rmTypeInfo)
        {
            // 情報取得
            DataMeasSetup setupInfo = App.MeasSetupData;

            StringBuilder builder = new StringBuilder();

            // Null type info is replaced by the application defaults, so through GetString the
            // "unknown (null)" branches below are reached only when those defaults are null as
            // well.
            if (lcrTypeInfo == null) lcrTypeInfo = App.LcrTypeDefault;
            if (rmTypeInfo == null) rmTypeInfo = App.RmTypeDefault;

            // 測定モードごとに表示文字列生成
            string measModeString = "";
            string lcrInfoString = "";
            string levelInfoString = "";
            // Any other mode value leaves all three strings empty, and only the electrode and
            // trigger parts are produced.
            switch (measMode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    measModeString = CreateStringSweep(setupInfo);
                    lcrInfoString = CreateStringLCR(setupInfo.LcrSettings, lcrTypeInfo);
                    levelInfoString = CreateStringLevel(setupInfo.MeasLevel);
                    break;
                case E_MEAS_MODE.AC_CONT:
                    measModeString = CreateStringCont(setupInfo);
                    lcrInfoString = CreateStringLCR(setupInfo.LcrSettings, lcrTypeInfo);
                    levelInfoString = CreateStringLevel(setupInfo.MeasLevel);
                    break;
                case E_MEAS_MODE.DC:
                    measModeString = CreateStringDC(setupInfo);
                    lcrInfoString = CreateStringRM(setupInfo.RmSettings, rmTypeInfo);
                    // The single line break stands in for the one-line level text of the AC modes,
                    // so the line count stays the same.
                    levelInfoString = "\n";
                    break;
            }

            string elecInfoString = CreateStringElectrode(setupInfo.Electrode);
            string measTriggerString = CreateStringMeasTrigger(setupInfo.MeasTrigger);

            // Order: mode block, level line, range and speed lines, a line break, the electrode
            // line, a blank line, then the trigger line.
            builder.Append(measModeString);
            builder.Append(levelInfoString);
            builder.Append(lcrInfoString);
            builder.Append('\n');
            builder.Append(elecInfoString);
            builder.Append('\n');
            builder.Append('\n');
            builder.Append(measTriggerString);

            return builder.ToString();
        }

        public string CreateStringSweep(DataMeasSetup setupData)
        {
            // Produces four lines, for example "Sweep", " -start: 100 Hz", " -stop: 1000 Hz" and "
            // -num: 10 pt", each ending in a line break.
            return MeasModeToStr[E_MEAS_MODE.AC_SWEEP] +
                "\n -start: " + GetExtDoubleString(setupData.SweepSettings.StartFrequency) + " Hz" +
                "\n -stop: " + GetExtDoubleString(setupData.SweepSettings.StopFrequency) + " Hz" +
                "\n -num: " + GetExtIntString(setupData.SweepSettings.Num) + " pt" +          
                "\n";
        }
        public string CreateStringCont(DataMeasSetup setupData)
        {
            // The extra line break pads this three-line block to four lines, matching the sweep
            // block.
            return MeasModeToStr[E_MEAS_MODE.AC_CONT] +
                "\n -freq: " + GetExtDoubleString(setupData.ContinuousSettings.Frequency) + " Hz" +
                "\n -num: " + GetExtIntString(setupData.ContinuousSettings.MeasCount) + " pt" +
                "\n\n";
        }    
        public string CreateStringDC(DataMeasSetup setupData)
        {
            // DC reuses ContinuousSettings.MeasCount for its point count, and two extra line
            // breaks pad the block to four lines.
            return MeasModeToStr[E_MEAS_MODE.DC] +
                "\n -num: " + GetExtIntString(setupData.ContinuousSettings.MeasCount) + " pt" +
                "\n\n\n";
        }

        public string CreateStringLevel(DataMeasSetupMeasLevel levelInfo)
        {
            StringBuilder builder = new StringBuilder("Level: ");

            switch (levelInfo.MeasLevel)
            {
                case E_MEAS_LEVEL.AUTO:
                    // Auto level shows the signal mode name from the lookup table followed by
                    // AutoVoltage in volts; a level value that is neither AUTO nor MANUAL leaves
                    // just "Level: " with no line break.
                    builder.Append("Auto " + CGDefine.LcrSignalModeEnum[levelInfo.AutoSignalMode] + " ");
                    builder.Append(GetExtDoubleString(levelInfo.AutoVoltage) + " V\n");
                    break;
                case E_MEAS_LEVEL.MANUAL:
                    switch (levelInfo.ManualSignalMode)
                    {
                        // Only CC shows the manual current in amperes; every other signal mode
                        // shows the manual voltage in volts.
                        case E_LCR_SIGNAL_MODE.CC:
                            builder.Append(CGDefine.LcrSignalModeEnum[levelInfo.ManualSignalMode] + " ");
                            builder.Append(GetExtDoubleString(levelInfo.ManualCurrentA));
                            builder.Append(" A");
                            break;
                        default:
                            builder.Append(CGDefine.LcrSignalModeEnum[levelInfo.ManualSignalMode] + " ");
                            builder.Append(GetExtDoubleString(levelInfo.ManualVoltage));
                            builder.Append(" V");
                            break;
                    }
                    builder.Append("\n");
                    break;
            }

            return builder.ToString();
        }

        public string CreateStringMeasTrigger(DataMeasSetupMeasTrigger triggerInfo)
        {
            string measTriggerString = "Meas trig: ";
            // A trigger value not listed here leaves only the "Meas trig: " prefix.
            switch (triggerInfo.MeasTrigger)
            {
                case E_MEAS_TRIGGER.START_IMMEDIATELY:
                    measTriggerString += "start imm";
                    break;
                case E_MEAS_TRIGGER.FLUCTUATION_AMOUNT:
                    // Example result: "Meas trig: 10 sec 5 um", the timeout followed by the
                    // displacement amount.
                    measTriggerString += GetExtIntString(triggerInfo.FluctuationAmountTimeout) + " sec";
                    measTriggerString += " " + GetExtDoubleString(triggerInfo.FluctuationAmountDisplacement) + " um";
                    break;
                case E_MEAS_TRIGGER.FIXED_INTERVAL:
                    measTriggerString += GetExtIntString(triggerInfo.FixedIntervalTime) + " sec";
                    break;
            }

            return measTriggerString;
        }

        public string CreateStringElectrode(DataMeasSetupElectrode elecInfo)
        {
            // Example result: "Electrode: φ10 mm"; this line has no trailing line break.
            return "Electrode: φ" + GetExtIntString(elecInfo.Diameter) + " mm";
        }

        public string CreateStringLCR(DataMeasSetupLcrSettings lcrInfo, DataLcrType lcrTypeInfo)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("Range: ");
            // Auto range prints "Auto". Otherwise the first range entry whose Value equals
            // RangeValue supplies its Name, a null Name prints nothing, and a value with no match
            // prints "unknown (value)".
            if (lcrInfo.RangeAuto == E_ON_OFF.ON)
            {
                builder.Append("Auto");
            }
            else
            {
                if (lcrTypeInfo != null)
                {
                    var foundRanges = lcrTypeInfo.Ranges.Where(item => item.Value == lcrInfo.RangeValue);

                    if (foundRanges.Any())
                    {
                        builder.Append(foundRanges.First().Name ?? "");
                    }
                    else
                    {
                        builder.Append("unknown (" + lcrInfo.RangeValue + ")");
                    }
                }
                else
                {
                    builder.Append("unknown (null)");
                }
            }
            builder.Append("\n");

            // AppendLine ends this line with Environment.NewLine, whereas the other breaks in this
            // class are a bare '\n'.
            builder.AppendLine("Speed: " + CGDefine.LcrSpeedEnum[lcrInfo.Speed]);

            return builder.ToString();
        }

        public string CreateStringRM(DataMeasSetupRmSettings rmInfo, DataRmType rmTypeInfo)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("Range: ");
            if (rmInfo.RangeAuto == E_ON_OFF.ON)
            {
                builder.Append("Auto");
            }
            else
            {
                if (rmTypeInfo != null)
                {
                    // Same lookup as the LCR range above, but against the resistance meter's range
                    // table.
                    var foundRanges = rmTypeInfo.Ranges.Where(item => item.Value == rmInfo.RangeValue);

                    if (foundRanges.Any())
                    {
                        builder.Append(foundRanges.First().Name ?? "");
                    }
                    else
                    {
                        builder.Append("unknown (" + rmInfo.RangeValue + ")");
                    }
                }
                else
                {
                    builder.Append("unknown (null)");
                }
            }
            builder.Append("\n");

            builder.AppendLine("Speed: " + CGDefine.RmSpeedEnum[rmInfo.Speed]);

            return builder.ToString();
        }

        public string GetExtDoubleString(DataExpansionDouble data)
        {
            // The text is whatever DataExpansionDouble's ToString produces; no unit or rounding is
            // added here.
            return data.ToString();
        }

        public string GetExtIntString(DataExpansionInt data)
        {
            return data.ToString();
        }
    }
}
