/*
 * Checks the text that CMeasSetupDisp builds for the measurement trigger as the selected trigger
 * type changes. It uses one settings object with every trigger field filled in.
 */
using DS.LogSpace;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>測定ページが表示する測定条件の概要（CMeasSetupDisp）</summary>
    public class MeasPageTests
    {
        public MeasPageTests()
        {
            // DataCommon を作る前にロガーを登録する（起動と同じ順序）
            CLocalLogWrapper.RegistLogger(new CLocalLog("APP"), new CLocalLog("DATA_ACQ"), new CLocalLog("ANALYSIS"));
        }

        [Fact]
        public void TriggerSummary_ShowsTheSettingsOfTheSelectedTrigger()
        {
            var disp = new CMeasSetupDisp();
            var trigger = new DataMeasSetupMeasTrigger();
            trigger.FluctuationAmountTimeout.Value = 5;
            trigger.FluctuationAmountDisplacement.Value = 2.5;
            trigger.FixedIntervalTime.Value = 30;

            // A new trigger starts as immediate start, so the timeout and interval values are not
            // shown.
            Assert.Equal("Meas trig: start imm", disp.CreateStringMeasTrigger(trigger));
            trigger.MeasTrigger = E_MEAS_TRIGGER.FLUCTUATION_AMOUNT;
            // Seconds are zero-padded to three digits. The displacement is shown with one decimal,
            // and the expected string is formatted with the same culture, so the decimal separator
            // matches.
            Assert.Equal($"Meas trig: 005 sec {2.5:F1} um", disp.CreateStringMeasTrigger(trigger));
            trigger.MeasTrigger = E_MEAS_TRIGGER.FIXED_INTERVAL;
            // Fixed interval shows only its time, 30 as 030.
            Assert.Equal("Meas trig: 030 sec", disp.CreateStringMeasTrigger(trigger));
        }
    }
}
