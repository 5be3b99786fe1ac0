/*
 * Tests the rules that turn instrument status codes into valid, warning or error, and that decide
 * which CSV records count as valid. It also tests log spacing of sweep frequencies.
 */
using System.Linq;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>計測器のステータスの判定（測定点の有効・警告・エラー）</summary>
    public class MeasStatusTests
    {
        /// <summary>
        /// Each case maps a raw LCR status code to the status the app uses.
        /// </summary>
        [Theory]
        [InlineData(0, E_STATUS.SUCCESS)]   // 正常
        [InlineData(2, E_STATUS.SUCCESS)]   // 参照値範囲外は正常扱い
        [InlineData(7, E_STATUS.WARNING)]   // +OVER
        [InlineData(-7, E_STATUS.WARNING)]  // -OVER
        [InlineData(19, E_STATUS.ERROR)]    // 過電流
        [InlineData(1, E_STATUS.ERROR)]     // 未測定
        [InlineData(6, E_STATUS.ERROR)]     // 計測器が返さない値
        public void GetStatusLcr_MapsTheInstrumentsRawCode(int raw, E_STATUS expected)
        {
            Assert.Equal(expected, CDevStatMgr.GetStatusLcr(raw));
        }

        [Fact]
        public void CheckRecordError_OnlyNormalRecordsAreValid()
        {
            var normal = new DataMeasCsvDataSweep();
            var over = new DataMeasCsvDataSweep();
            over.Data.Status = (int)E_MEAS_VAL_ERR_LCR.PLUS_OVER;
            var dcOver = new DataMeasCsvDataDc();
            dcOver.Data.Status = (int)E_MEAS_VAL_ERR_RM.OVER_RANGE;

            Assert.True(CMeasCsv.CheckRecordError(normal, E_MEAS_MODE.AC_SWEEP));
            Assert.False(CMeasCsv.CheckRecordError(over, E_MEAS_MODE.AC_SWEEP));
            Assert.False(CMeasCsv.CheckRecordError(dcOver, E_MEAS_MODE.DC));
            // A normal sweep record is still rejected in DC mode, so the record type must match
            // the mode.
            Assert.False(CMeasCsv.CheckRecordError(normal, E_MEAS_MODE.DC));
        }

        [Fact]
        public void LogInterpolation_SpacesSweepFrequenciesGeometrically()
        {
            // Five points from 10 to 100000 step by a factor of 10, which is 100000/10 = 10^4
            // split over four intervals.
            var freqs = CMathFunc.LogInterpolation(10, 100000, 5);

            Assert.Equal(new[] { 10.0, 100, 1000, 10000, 100000 }, freqs.Select(f => System.Math.Round(f, 6)));
            // A zero start has no logarithm, and a single point has no interval, so both give an
            // empty result.
            Assert.Empty(CMathFunc.LogInterpolation(0, 100, 5));
            Assert.Empty(CMathFunc.LogInterpolation(10, 100, 1));
        }
    }
}
