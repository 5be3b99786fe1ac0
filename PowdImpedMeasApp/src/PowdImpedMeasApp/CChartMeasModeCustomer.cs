/*
 * Shapes chart X axes that count measurements: both public methods share one routine that pins the
 * axis from 0 to a whole-number maximum with integer ticks; the min argument is not used.
 */
using System;
using OxyPlot.Axes;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 測定モードごとのチャート軸の調整
    /// </summary>
    public static class CChartMeasModeCustomer
    {
        /// <summary>
        /// 交流連続の X軸（測定回数）：0から最大の回数まで整数の目盛り
        /// </summary>
        public static void FitXAxisModeACCount(Axis axis, double min, double max)
        {
            FitCountAxis(axis, max);
        }

        /// <summary>
        /// 直流の X軸（測定回数）：0から最大の回数まで整数の目盛り
        /// </summary>
        public static void FitXAxisModeDC(Axis axis, double min, double max)
        {
            FitCountAxis(axis, max);
        }

        /// <summary>
        /// 回数の軸：0から最大値（1以上）まで、目盛りは整数
        /// </summary>
        private static void FitCountAxis(Axis axis, double max)
        {
            axis.Minimum = 0;
            // Rounds up with a floor of 1: max 7.3 gives 8, and max 0 or below gives 1, so the
            // range is never empty.
            axis.Maximum = Math.Max(1, Math.Ceiling(max));
            axis.MinimumMajorStep = 1;
            axis.MinimumMinorStep = 1;
            axis.StringFormat = "0";
        }
    }
}
