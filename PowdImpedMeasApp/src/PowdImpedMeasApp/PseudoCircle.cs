/*
 * Builds lists of circle points for OxyPlot scatter series: a noisy upper arc around a given
 * centre and radius, a least-squares circle fitted to measured points, and the point where that
 * fitted circle meets y = 0. CreateVirtualCircle fits x²+y²+Dx+Ey+F=0 by summing the normal
 * equations into a 3×4 augmented matrix. It solves that matrix by Gaussian elimination with
 * partial pivoting and stores the fitted centre and radius in _a2, _b2 and _r2. CreateVirtualTop
 * reads those fields, so it must run after CreateVirtualCircle. Before that call all three are
 * zero, and it returns x = 0.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Uを求めるために疑似円を作る
    /// 文献)https://www.marutsu.co.jp/contents/shop/marutsu/notation_disp.html?u=/contents/product/213/2136/215541/PDFs/A3_2_1_Hカット効果.pdf
    /// </summary>
    class PseudoCircle
    {
        Random _random = new Random();


        /// <summary>
        /// Centre x, centre y and radius of the circle passed to the constructor, used only by
        /// CreateCircle.
        /// </summary>
        double _a;
        double _b;
        double _r;


        /// <summary>
        /// Centre and radius found by the last CreateVirtualCircle call; zero until it runs.
        /// </summary>
        double _a2;
        double _b2;
        double _r2;

        public PseudoCircle(double a ,double b,double r)
        {
            _a = a;
            _b = b;
            _r = r;
        }

        /// <summary>
        /// Gives the x coordinate at angle splitTheta·pos on a circle of radius r centred at x = a.
        /// Angle 0 is the right-most point, a + r.
        /// </summary>
        double CalcEqualDivisionX(double splitTheta,int pos,double r, double a)
        {
            double theta = splitTheta * pos;
            return r * Math.Cos(theta) + a;
        }

        //元のグラフの円作成
        public List<ScatterPoint> CreateCircle(int plotNum)
        {
            List<ScatterPoint> scatterCircle = new List<ScatterPoint>();

            double x;
            double y;

            //Math.PI = 180度ラジアンに変換
            //1 / 4 πラジアン => 45度 => 1/4 円 
            // Math.PI / (plotNum * 2) は(plotNum * 2)が１周の分割後となる
            // 五秒データの間隔の等分の角度

            double two_pi = 2.0 * Math.PI;

            // Splitting 2π into 2·plotNum steps gives steps of π/plotNum, so plotNum points cover
            // the upper half circle. For plotNum = 4 the step is π/4.
            double splitTheta = two_pi / (plotNum * 2);

            // Runs backwards so x rises along the list. With plotNum = 4 the angles are 3π/4, π/2,
            // π/4 and 0, from near a − r up to a + r. A plotNum of 0 or less skips the loop and
            // returns an empty list.
            for (int i = plotNum - 1; 0 <= i; i--)
            {
                x = CalcEqualDivisionX(splitTheta, i, _r, _a);
                y = CalcCircle(x);
                // Adds noise to y only; x stays on the exact equal-angle grid.
                y = AddRand(y);

                scatterCircle.Add(new ScatterPoint(x, y));
            }

            return scatterCircle;

        }

        double AddRand(double y)
        {
            // Random.Next excludes its upper bound, so the offset is between −0.100 and +0.099 in
            // steps of 0.001.
            return y + _random.Next(-100, 100) * 0.001;
        }


        double CalcCircle(double x)
        {
            return CalcCircle(x, _a, _b, _r);
        }

        /// <summary>
        /// Returns the upper half of the circle, b + √(r² − (x − a)²). An x more than r from a
        /// gives NaN.
        /// </summary>
        double CalcCircle(double x,double a,double b,double r)
        {
            double r2 = Math.Pow(r, 2);
            double tmp = Math.Pow(x - a, 2);

            return Math.Sqrt(r2 - tmp) + b;
        }

        /// <summary>
        /// 疑似円の頂点部分を作る
        /// </summary>
        /// <returns></returns>
        public List<ScatterPoint> CreateVirtualTop()
        {
            List<ScatterPoint> scatterCircle = new List<ScatterPoint>();

            // Right-hand crossing of the fitted circle with y = 0, from (x − a2)² + b2² = r2².
            // When |b2| > r2 the circle does not reach the axis and x is NaN.
            double x = (Math.Sqrt(Math.Pow(_r2, 2) - Math.Pow(_b2, 2))) + _a2;
            scatterCircle.Add(new ScatterPoint(x, 0));
            return scatterCircle;

        }

        /// <summary>
        /// start end を取得
        /// </summary>
        /// <param name="measPoints"></param>
        /// <returns></returns>
        public List<ScatterPoint> GetCalcStartEnd(List<ScatterPoint> measPoints, int startIdx, int endIdx)
        {
            // Indexes the list directly, so an index outside measPoints throws; the same index
            // twice returns the same point twice.
            return new List<ScatterPoint>() { measPoints[startIdx], measPoints[endIdx] };
        }


        /// <summary>
        /// 疑似円を求める
        /// 2円までの対応可能
        /// </summary>
        /// <param name="org"></param>
        /// <returns></returns>
        public List<ScatterPoint> CreateVirtualCircle(List<ScatterPoint> org)
        {
            /*
             最小2乗法による円フィッティング(オブジェクト指向版)
             */

            double[][] matrix = new double[][]
            {
                new double[4],
                new double[4],
                new double[4]
            };

            // Each point adds to the sums of the three normal equations for D, E and F. Column 3
            // is the right-hand side, −Σ(x² + y²) weighted by x, y or 1.
            foreach (ScatterPoint p in org)
            {
                matrix[0][0] += p.X * p.X; // Σ[ i = 0..n-1 ](Xi・Xi)
                matrix[0][1] += p.X * p.Y; // Σ[ i = 0..n-1 ](Xi・Yi)
                matrix[0][2] += p.X;       // Σ[ i = 0..n-1 ](Xi)
                matrix[0][3] -= (p.X * p.X * p.X) + (p.X * p.Y * p.Y); // -Σ[ i = 0..n-1 ](Xi^3 + Xi・Yi^2)

                matrix[1][0] += p.X * p.Y; // Σ[ i = 0..n-1 ](Xi・Yi)
                matrix[1][1] += p.Y * p.Y; // Σ[ i = 0..n-1 ](Yi・Yi)
                matrix[1][2] += p.Y;       // Σ[ i = 0..n-1 ](Yi)
                matrix[1][3] -= (p.X * p.X * p.Y) + (p.Y * p.Y * p.Y); // -Σ[ i = 0..n-1 ](Xi^2・Yi + Yi^3)

                matrix[2][0] += p.X;    // Σ[ i = 0..n-1 ](Xi)
                matrix[2][1] += p.Y;    // Σ[ i = 0..n-1 ](Yi)
                matrix[2][2]++;         // n
                matrix[2][3] -= (p.X * p.X) + (p.Y * p.Y);    // -Σ[ i = 0..n-1 ](Xi^2 + Yi^2)

            }

            // The solution is [D, E, F]. Fewer than three points that are not all on one line
            // leave the system singular, and the division by a zero pivot gives infinities or NaN.
            double[] solution = gaussianElimination(matrix);

            //a,bの値を求める
            double tmpA = (solution[0]) / -2.0;
            // From x²+y²+Dx+Ey+F=0 the centre is (−D/2, −E/2) and r² = a² + b² − F. For example, D
            // = −4, E = 0, F = 3 gives centre (2, 0) and radius 1.
            double tmpB = (solution[1]) / -2.0;
            double tmpR = Math.Sqrt((-solution[2] + (tmpA * tmpA) + (tmpB * tmpB)));

            _a2 = tmpA;
            _b2 = tmpB;
            _r2 = tmpR;


            //グラフ描写
            List<ScatterPoint> retPts = new List<ScatterPoint>();

            // π/25: 25 points on the upper half, each mirrored to the lower half, 50 points in
            // all. The angles stop at 24π/25, so the left-most point a − r is not included.
            double theta = ((2.0 * Math.PI) / (25 * 2));


            for (int i = 0; i < 25; i++)
            {
                double x2 = CalcEqualDivisionX(theta, i, tmpR, tmpA);

                double y2 = CalcCircle(x2, tmpA, tmpB, tmpR);
                retPts.Add(new ScatterPoint(x2, y2));
                // −(y2 − 2b) equals 2b − y2, the reflection of y2 about the centre line y = b.
                retPts.Add(new ScatterPoint(x2, -((y2 - (tmpB * 2)))));
            }
            return retPts;
        }

        double[] gaussianElimination(double[][] matrix)
        {
            // Forward pass: for each pivot, move the row with the largest pivot entry up, scale
            // that row so the pivot becomes 1, and subtract multiples of it from the rows below so
            // their entries in that column become 0.
            for (int pivot = 0; pivot < matrix.Length; pivot++)
            {
                gaussianEliminationPartialPivotting(matrix, pivot);

                // A pivot of 0 means the matrix is singular; the division gives infinities or NaN,
                // not an exception.
                double pivotCoef = matrix[pivot][pivot];
                for (int col = 0; col < matrix[pivot].Length; col++)
                {
                    matrix[pivot][col] /= pivotCoef;
                }
                for (int row = pivot + 1; row < matrix.Length; row++)
                {
                    double mag = matrix[row][pivot];
                    for (int col = 0; col < matrix[row].Length; col++)
                    {
                        matrix[row][col] -= (matrix[pivot][col] * mag);
                    }
                }
            }

            List<double> resultList = new List<double>();

            // Back substitution from the last row up, collecting results in reverse order. Once a
            // row's unknown is known, that column in every earlier row is multiplied by it. The
            // later sum over those entries then directly gives the known part of each equation.
            for (int row = matrix.Length - 1; 0 <= row; row--)
            {
                double sum = 0.0;
                for (int col = row + 1; col < matrix[row].Length - 1; col++)
                {
                    sum += matrix[row][col];
                }
                double result = matrix[row][matrix[row].Length - 1] - sum;
                for (int col = row - 1; 0 <= col; col--)
                {
                    matrix[col][row] *= result;
                }
                resultList.Add(result);
            }
            // Results were found last unknown first, so reversing puts them back in the order D,
            // E, F.
            resultList.Reverse();
            return resultList.ToArray();
        }

        /// <summary>
        /// ガウス消去法で掃き出しのピボット選択部分
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="pivot"></param>
        void gaussianEliminationPartialPivotting(double[][] matrix, int pivot)
        {
            // Compares each remaining row against the current pivot entry, which is re-read after
            // every swap. The largest absolute value ends up on the pivot row, keeping the later
            // division as stable as possible.
            for (int row = pivot; row < matrix.Length; row++)
            {
                double pivotNum = matrix[pivot][pivot];
                if (Math.Abs(matrix[row][pivot]) > Math.Abs(pivotNum))
                {
                    double[] temp = matrix[pivot];
                    matrix[pivot] = matrix[row];
                    matrix[row] = temp;
                }
            }
        }
    }
}
