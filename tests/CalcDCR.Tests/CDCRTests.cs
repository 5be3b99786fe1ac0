/*
 * Checks how CDCR fits a circle to impedance sweep points and reads a resistance from it. RcSweep
 * builds an ideal parallel R and C sweep, and the tests either pass it through unchanged or alter
 * it. The altered inputs cover mismatched array lengths, too many flagged points, and given F1/F2
 * positions. Each test calls Calc and checks its return value, the two status codes it reports,
 * and the output fields.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CalcDCR.Tests
{
    public class CDCRTests
    {
        /// <summary>R と C の並列回路のスイープ（Rs-X 平面で中心 (R/2, 0)、半径 R/2 の円上）</summary>
        private static DataDcrInput RcSweep(double r, double c, int count)
        {
            // Frequencies are spaced evenly in log scale from 10 Hz to 10^5 Hz. With count 60, i =
            // 0 gives 10^1 and i = 59 gives 10^5. count must be at least 2, because count - 1 is a
            // divisor.
            var freqs = Enumerable.Range(0, count).Select(i => Math.Pow(10, 1 + i * 4.0 / (count - 1))).ToArray();
            var w = freqs.Select(f => 2 * Math.PI * f).ToArray();
            // The values follow Z = R / (1 + jωRC) for R in parallel with C. At ω = 1/(RC) = 1000
            // rad/s with R = 1000 and C = 1e-6, Rs = 500 and X = -500, the bottom of the circle.
            // All-zero StatList marks every point as valid.
            return new DataDcrInput
            {
                FreqsList = freqs,
                RsList = w.Select(x => r / (1 + Math.Pow(x * r * c, 2))).ToArray(),
                XList = w.Select(x => -x * r * r * c / (1 + Math.Pow(x * r * c, 2))).ToArray(),
                StatList = new int[count],
                DataExtraMethodNo = 1,
            };
        }

        [Fact]
        public void Calc_SweepOnCircle_GivesItsDcr()
        {
            // Dump 無効なら疑似円を求めても .\pseudo.csv は書かない
            File.Delete(@".\pseudo.csv");
            var dcr = new CDCR();
            var output = new DataDcrOutput();

            // The final true argument is passed while dumping is off. The fit still runs (radius
            // 500), yet no file may appear.
            Assert.True(dcr.Calc(RcSweep(1000, 1e-6, 60), output, out int extra, out int calc, true));

            Assert.Equal(CDCR.EXTRA_STAT_SUCCESS, extra);
            Assert.Equal(CDCR.CALC_STAT_SUCCESS, calc);
            // The circle centred at (500, 0) with radius 500 crosses the real axis at 0 and 1000,
            // and the DCR is that right crossing, R.
            Assert.Equal(1000, output.DCR, 6);
            Assert.Equal(1.0, output.Beta, 9);
            Assert.True(output.F1 < output.F2);
            Assert.Equal(500, dcr.GetPseudoCircle().Radius, 6);
            Assert.False(File.Exists(@".\pseudo.csv"));
        }

        [Fact]
        public void Calc_ArraysOfDifferentLengths_IsConsistencyError()
        {
            var input = RcSweep(1000, 1e-6, 60);
            // XList has 59 points while the frequency and Rs lists have 60.
            input.XList = input.XList.Take(59).ToArray();
            var output = new DataDcrOutput();

            Assert.False(new CDCR().Calc(input, output, out int extra, out int calc));

            Assert.Equal(CDCR.EXTRA_STAT_ERR_CONSISTENCY, extra);
            Assert.Equal(CDCR.CALC_STAT_ERR_CONSISTENCY, calc);
            // On this consistency failure the test expects DCR to be set to -2000.
            Assert.Equal(-2000, output.DCR);
        }

        [Fact]
        public void Calc_TooFewValidPoints_IsConsistencyError()
        {
            // 測定エラー(LCR の +OVER = 7)の点は除外され、有効点が 20 点を下回る
            var input = RcSweep(1000, 1e-6, 30);
            // 15 of the 30 points are flagged, which leaves 15 valid points.
            for (int i = 0; i < 15; i++) { input.StatList[i] = 7; }

            Assert.False(new CDCR().Calc(input, new DataDcrOutput(), out int extra, out _));

            Assert.Equal(CDCR.EXTRA_STAT_ERR_CONSISTENCY, extra);
        }

        [Fact]
        public void Calc_GivenF1EqualF2_IsF1EqualF2Error()
        {
            var input = RcSweep(1000, 1e-6, 60);
            // Method 0 uses the given F1Pos and F2Pos instead of choosing them.
            input.DataExtraMethodNo = 0;
            input.F1Pos = 5;
            input.F2Pos = 5;
            var dcr = new CDCR();
            dcr.SetJudgeThresh(1, 1);

            Assert.False(dcr.Calc(input, new DataDcrOutput(), out int extra, out int calc));

            Assert.Equal(CDCR.EXTRA_STAT_ERR_F1_EQUAL_F2, extra);
            Assert.Equal(CDCR.CALC_STAT_ERR_CONSISTENCY, calc);
        }

        [Fact]
        public void Calc_GivenF1F2_FitsOnlyTheirRange()
        {
            // 外部指定(再編集)の F1/F2 の間の点で円を当てはめる
            var input = RcSweep(1000, 1e-6, 60);
            input.DataExtraMethodNo = 0;
            input.F1Pos = 10;
            input.F2Pos = 40;
            var output = new DataDcrOutput();

            Assert.True(new CDCR().Calc(input, output, out _, out _));

            // F1 and F2 come back as the frequencies at indices 10 and 40.
            Assert.Equal(input.FreqsList[10], output.F1);
            Assert.Equal(input.FreqsList[40], output.F2);
            Assert.Equal(1000, output.DCR, 6);
        }

        [Fact]
        public void Calc_GivenF2BeyondTheValidPoints_IsOtherError()
        {
            // F2 が有効点の数を超える再編集は例外を投げず、その他エラーを返す
            var input = RcSweep(1000, 1e-6, 60);
            input.DataExtraMethodNo = 0;
            input.F1Pos = 10;
            // The indices of 60 points run from 0 to 59, so position 60 lies past the last valid
            // point.
            input.F2Pos = 60;

            Assert.False(new CDCR().Calc(input, new DataDcrOutput(), out int extra, out int calc));

            Assert.Equal(CDCR.EXTRA_STAT_OTHER, extra);
            Assert.Equal(CDCR.CALC_STAT_OTHER, calc);
        }
    }
}
