/*
 * Plain data holders for a calculation. An input object carries frequency, resistance, reactance
 * and flag arrays together with method selectors and two target positions. An output object
 * records the chosen frequencies and indices, the result value, fitted parameters and a status
 * code. An analysis object keeps the points, matrices and vectors captured just before the
 * calculation, and a circle object holds a centre, a radius and outline coordinates.
 * DataDcrInput.Copy is the only method; the other classes are independent auto-property records.
 */
namespace CalcDCR
{
    public class DataDcrInput
    {
        public double[] FreqsList { get; set; }   // 周波数リスト(Hz)
        public double[] RsList { get; set; }  // SSインピーダンス抵抗成分リスト(Ω)
        public double[] XList { get; set; }   // SSインピーダンス減衰リアクタンス成分リスト(Ω)
        public int[] StatList { get; set; }   // 不感帯フラグリスト
        public int DataExtraMethodNo { get; set; } // DCRのデータ抽出方法(0:データ抽出無し、1:対称化(上限値条件式あり)、2:端点反射(上限値条件式あり)))
        public int FittingMethodNo { get; set; } // 円の適合方法(numerical:最小二乗法、algebraic:代数的円適合法)
        /// <summary>
        /// F1Pos and F2Pos start at -1, a value no array index can take, so an unset position
        /// differs from index 0.
        /// </summary>
        public int F1Pos { get; set; } = -1; // 対象点1の値
        public int F2Pos { get; set; } = -1; // 対象点2の値

        /// <summary>
        /// Clone makes new arrays, so later writes to this object's four arrays do not reach src,
        /// while the scalar settings are copied by value; if src or any of its arrays is null, the
        /// Clone call throws NullReferenceException.
        /// </summary>
        public void Copy(DataDcrInput src)
        {
            FreqsList = (double[])src.FreqsList.Clone();
            RsList = (double[])src.RsList.Clone();
            XList = (double[])src.XList.Clone();
            StatList = (int[])src.StatList.Clone();
            DataExtraMethodNo = src.DataExtraMethodNo;
            FittingMethodNo = src.FittingMethodNo;
            F1Pos = src.F1Pos;
            F2Pos = src.F2Pos;
        }

    }

    public class DataDcrOutput
    {
        public double F1 { get; set; }
        public double F2 { get; set; }
        public int F1Index { get; set; }
        public int F2Index { get; set; }
        public double DCR { get; set; }   // DCR値
        public double A { get; set; }   // Centerパラメータ
        public double B { get; set; }   // 計算式のbパラメータ
        public double C { get; set; }   // Centerパラメータ
        public int StatusCode { get; set; } // 計算完了ステータスコード

        //以下、追加 --------------------------------------------------
        public double Beta { get; set; }                                  // ベータ値
        public double J { get; set; }                                     // 内角(deg)
        public int FreqMethodNo { get; set; }                             // DCRを導出するための周波数抽出方法
        public int FittingMethodNo { get; set; }                          // 円の適合方法
        public string DllVersion { get; set; } = "";
    }

    public class DataDcrAnalysisInfo
    {
        public CDCR.InPoint[] NormalPoints { get; set; }                  // DCR計算直前の抽出後のデータ
        public CDCR.InPoint[] FittingPoints { get; set; }                 // DCR計算直前の抽出後の座標平面に変換後のデータ
        /// <summary>
        /// MatrixA and InverseA are rectangular two-dimensional arrays, indexed as [row, column].
        /// </summary>
        public double[,] MatrixA { get; set; }                            // DCR計算直前の行列A
        public double[,] InverseA { get; set; }                           // DCR計算直前の逆行列A
        public double[] VectorV { get; set; }                             // DCR計算直前の行列V
        public double[] VectorU { get; set; }                             // 円を求めるための行列U
        public double D { get; set; }
    }

    // 疑似円パラメータ設定情報
    public class DataDcrPseudoCircle
    {
        public double CenterCoordinateX { get; set; }       // 疑似円の中心座標X
        public double CenterCoordinateY { get; set; }       // 疑似円の中心座標Y
        public double Radius { get; set; }                // 疑似円の半径
        public double[] OuterCoordinateX { get; set; }      // 疑似円の外周座標X
        public double[] OuterCoordinateY { get; set; }      // 疑似円の外周座標Y
    }
}
