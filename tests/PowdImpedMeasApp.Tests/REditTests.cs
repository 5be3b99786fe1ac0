/*
 * Tests the R re-edit logic. In continuous and DC data, R is averaged over the valid records
 * between two cursor indices. A pseudo circle is fitted to sweep points and drawn, and its
 * crossing with the real axis is found.
 */
using System;
using System.Linq;
using OxyPlot.Series;
using Xunit;

namespace PowdImpedMeasApp.Tests
{
    /// <summary>Rの再編集：連続・直流のRの求め直し、掃引の疑似円</summary>
    public class REditTests
    {
        /// <summary>
        /// Builds continuous records from (Rs, X, status) tuples in order, so tuple index equals
        /// record index.
        /// </summary>
        private static DataMeasCsvCont ContData(params (double Rs, double X, int Status)[] points)
        {
            var data = new DataMeasCsvCont();
            foreach (var p in points)
            {
                var record = new DataMeasCsvDataCont();
                record.Data.Rs.D = p.Rs;
                record.Data.X.D = p.X;
                record.Data.Status = p.Status;
                data.Records.Add(record);
            }
            return data;
        }

        [Fact]
        public void CalcCommonR_Cont_AveragesRpOfValidRecordsBetweenTheCursors()
        {
            // Rp = (Rs^2 + X^2) / Rs : 100, (無効), 200, 400
            var data = ContData((100, 0, 0), (200, 0, (int)E_MEAS_VAL_ERR_LCR.PLUS_OVER), (100, 100, 0), (400, 0, 0));

            // Indices 0 to 2 include the invalid record, so the average is (100 + 200) / 2 = 150.
            Assert.True(REditLogic.CalcCommonR(data, E_MEAS_MODE.AC_CONT, 0, 2, E_REDIT_COMMON_CALC_TYPE.AVERAGE, out double average));
            Assert.Equal(150, average, 9);
            // ONE_POINT takes the record at the first cursor, index 3, which gives 400.
            Assert.True(REditLogic.CalcCommonR(data, E_MEAS_MODE.AC_CONT, 3, 0, E_REDIT_COMMON_CALC_TYPE.ONE_POINT, out double one));
            Assert.Equal(400, one, 9);
            // The only record in range 1 to 1 is invalid, so there is nothing to average.
            Assert.False(REditLogic.CalcCommonR(data, E_MEAS_MODE.AC_CONT, 1, 1, E_REDIT_COMMON_CALC_TYPE.AVERAGE, out _));
        }

        [Fact]
        public void CalcCommonR_Dc_AveragesRdcAndSkipsOverRange()
        {
            var data = new DataMeasCsvDc();
            // The over-range 1e9 record is skipped, so the average is (10 + 30) / 2 = 20.
            foreach (var (rdc, status) in new[] { (10.0, 0), (1e9, (int)E_MEAS_VAL_ERR_RM.OVER_RANGE), (30.0, 0) })
            {
                var record = new DataMeasCsvDataDc();
                record.Data.Rdc.D = rdc;
                record.Data.Status = status;
                data.Records.Add(record);
            }

            Assert.True(REditLogic.CalcCommonR(data, E_MEAS_MODE.DC, 0, 2, E_REDIT_COMMON_CALC_TYPE.AVERAGE, out double r));
            Assert.Equal(20, r, 9);
        }

        [Fact]
        public void PseudoCircle_FitsTheCursorRangeAndCrossesTheRealAxisAtR()
        {
            // 中心(5, -3)、半径5の円上の点：実軸との交点の右側は x = 5 + 4 = 9
            var points = Enumerable.Range(1, 8)
                .Select(i => new ScatterPoint(5 + 5 * Math.Cos(i * 0.3), -3 - 5 * Math.Sin(i * 0.3))).ToList();
            var circle = new PseudoCircle(0, 0, 0);

            var drawn = circle.CreateVirtualCircle(points);

            // The drawn circle has 50 points, all at distance 5 from the fitted centre (5, -3).
            Assert.Equal(50, drawn.Count);
            Assert.All(drawn, p => Assert.Equal(5, Math.Sqrt(Math.Pow(p.X - 5, 2) + Math.Pow(p.Y + 3, 2)), 6));
            // Setting y = 0 gives (x - 5)^2 + 9 = 25, so x = 1 or 9, and the right crossing is
            // reported.
            Assert.Equal(9, circle.CreateVirtualTop().Single().X, 6);
        }
    }
}
