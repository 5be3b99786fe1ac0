#region Using

using System;
using System.Collections.Generic;
using System.Windows;

#endregion Using

namespace PowdImpedMeasApp
{
    /// <summary>数値計算用関数クラス</summary>
    internal class CMathFunc
    {
        /// <summary>対数補間計算</summary>
        /// <remarks>
        /// 以下式による対数補完計算
        /// X(n) = exp( ( 1-r(n) )ln(A) + r(n)ln(B) )
        /// X(n) = Output
        /// r(n) = n/(N-1)
        /// n = 0～N-1　整数
        /// N = 2以上の整数     (X(0)=A、X(N-1)=B)
        /// ※A、Bは正の実数値でN>=2
        /// </remarks>
        /// <param name="A">補間の始点の値</param>
        /// <param name="B">補間の終点の値</param>
        /// <param name="N">補間点の数</param>
        /// <returns>補間した値のリスト。引数が不正な場合は空のリスト</returns>
        public static List<double> LogInterpolation(double A, double B, int N)
        {
            // Returns N values spaced evenly on a log scale from A to B. For example, A=1, B=100,
            // N=3 gives 1, 10, 100. Both endpoints are included. Non-positive A or B, or N below
            // 2, gives an empty list rather than an exception.
            List<double> result = new List<double>();
            if (A <= 0 || B <= 0 || N < 2)
            {
                Console.WriteLine("エラー: A、Bは正の値で、Nは2以上である必要があります。");
                return result;
            }

            // 0から1の等間隔な値を使ってLogInterpolation計算を実行
            for (int i = 0; i < N; i++)
            {
                // N >= 2 keeps N-1 from being zero. r runs from 0 for the first point to 1 for the
                // last.
                double r = (double)i / (N - 1);
                double x = Math.Exp((1.0 - r) * Math.Log(A) + r * Math.Log(B));
                result.Add(x);
            }
            return result;
        }

    }
}
