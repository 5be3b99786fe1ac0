/*
 * The enum lists the powder parameters a measurement file can report. DataPowderParamItem stores
 * one value per parameter, defaulting to NaN when not set, and GetValue maps each enum member to
 * its property. DataPowderParams holds one item per measurement point plus an average, and reads
 * values through GetValue. GetDataAverage can hide the values derived from R when the R fitting
 * has failed. ValidTable and SupportTable are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 粉体パラメータの種類
    /// </summary>
    public enum E_POWDER_PARAM
    {
        /// <summary>荷重[kN]</summary>
        LOAD_KN,
        /// <summary>圧力[MPa]</summary>
        PRESS_MPA,
        /// <summary>厚さ[mm]</summary>
        THICKNESS,
        /// <summary>質量[g]</summary>
        MASS,
        /// <summary>真密度[g/cm3]</summary>
        TRUE_DENSITY,
        /// <summary>温度[℃]</summary>
        TEMPERATURE_DEG,
        /// <summary>温度[K]</summary>
        TEMPERATURE_K,
        /// <summary>嵩密度[g/cm3]</summary>
        BULK_DENSITY,
        /// <summary>充填率[%]</summary>
        FILL_RATE,
        /// <summary>空隙率[%]</summary>
        VOID_RATION,
        /// <summary>Rs / Rdc[Ω]</summary>
        RS_RDC,
        /// <summary>並列抵抗 Rp[Ω]</summary>
        RP,
        /// <summary>並列静電容量 Cp[F]</summary>
        CP,
        /// <summary>R[Ω]</summary>
        R,
        /// <summary>体積抵抗率[Ω･cm]</summary>
        VOLUME_RESISTIVITY,
        /// <summary>導電率[S/cm]</summary>
        CONDUCTIVITY,
        /// <summary>イオン伝導率[S/cm]</summary>
        ION_CONDUCTIVITY,
        /// <summary>誘電率[F/m]</summary>
        DIELECTRIC_CONSTANT,
        /// <summary>比誘電率</summary>
        RELATIVE_DIELECTRIC_CONSTANT,
    }

    /// <summary>
    /// 測定ファイル1件の粉体パラメータ（測定点ごとと平均）
    /// </summary>
    class DataPowderParams : IDataPowderParams
    {
        /// <summary>有効なパラメータ</summary>
        public Dictionary<E_POWDER_PARAM, bool> ValidTable { get; set; } = new Dictionary<E_POWDER_PARAM, bool>();
        /// <summary>測定モードが対応するパラメータ</summary>
        public Dictionary<E_POWDER_PARAM, bool> SupportTable { get; set; } = new Dictionary<E_POWDER_PARAM, bool>();
        /// <summary>平均</summary>
        public DataPowderParamItem Average { get; set; } = new DataPowderParamItem();
        /// <summary>測定点ごとの値</summary>
        public List<DataPowderParamItem> Items { get; set; } = new List<DataPowderParamItem>();

        /// <summary>
        /// 測定点ごとの値
        /// </summary>
        public double[] GetDataArray(E_POWDER_PARAM paramType)
        {
            // Returns one value per item, in item order. With no items, for example after
            // ClearEachItems, the result is an empty array.
            return Items.Select(item => item.GetValue(paramType)).ToArray();
        }

        /// <summary>
        /// 平均値
        /// </summary>
        /// <param name="paramType">パラメータ</param>
        /// <param name="isErrRSetNaN">true:Rの演算がエラーのとき、Rから求める値を NaN とする</param>
        public double GetDataAverage(E_POWDER_PARAM paramType, bool isErrRSetNaN)
        {
            // All three conditions must hold. Example: FittingStatus1 = 2 and CONDUCTIVITY with
            // the flag true gives NaN. PRESS_MPA under the same failure returns its stored value.
            // With the flag false, the stored Conductivity is returned even though the fitting
            // failed.
            if (isErrRSetNaN && Average.IsErrR() && DataPowderParamItem.IsDerivedFromR(paramType))
            {
                return double.NaN;
            }
            return Average.GetValue(paramType);
        }

        /// <summary>
        /// 測定点ごとの値を破棄する（平均は残す）
        /// </summary>
        public void ClearEachItems()
        {
            // Average is kept, so GetDataAverage still works after the per-point data is dropped.
            Items.Clear();
        }
    }

    /// <summary>
    /// 粉体パラメータ（1測定点、または平均）
    /// </summary>
    class DataPowderParamItem
    {
        #region プロパティ
        /// <summary>
        /// Index, DiameterMM and AreaSizeCM2 default to 0 rather than NaN. GetValue cannot reach
        /// them; only ToCsvString includes them.
        /// </summary>
        public int Index { get; set; }
        public int DiameterMM { get; set; }
        public double AreaSizeCM2 { get; set; }
        /// <summary>
        /// NaN marks a value that has not been set, and it passes through GetValue unchanged.
        /// </summary>
        public double LoadKN { get; set; } = double.NaN;
        public double PressureMPa { get; set; } = double.NaN;
        public double ThicknessMM { get; set; } = double.NaN;
        public double MassG { get; set; } = double.NaN;
        public double TrueDensityGCm3 { get; set; } = double.NaN;
        public double TemperatureDeg { get; set; } = double.NaN;
        public double TemperatureKelvin { get; set; } = double.NaN;
        public double BulkDensityGCm3 { get; set; } = double.NaN;
        public double FillRatePct { get; set; } = double.NaN;
        public double VoidRationPct { get; set; } = double.NaN;
        public double RsRdcOhm { get; set; } = double.NaN;
        public double RpOhm { get; set; } = double.NaN;
        public double CpF { get; set; } = double.NaN;
        public double ROhm { get; set; } = double.NaN;
        /// <summary>Rのフィッティングステータス（抽出）</summary>
        public int FittingStatus1 { get; set; }
        /// <summary>Rのフィッティングステータス（計算）</summary>
        public int FittingStatus2 { get; set; }
        public double VolumeResistivity { get; set; } = double.NaN;
        public double Conductivity { get; set; } = double.NaN;
        public double IonConductivity { get; set; } = double.NaN;
        /// <summary>
        /// CapacitanceF has no enum member. CP maps to CpF, so this value appears only in the CSV
        /// dump.
        /// </summary>
        public double CapacitanceF { get; set; } = double.NaN;
        public double DielectricConstantFM { get; set; } = double.NaN;
        /// <summary>真空の誘電率[F/m]</summary>
        public double DielectricConstantOfVacuumFM { get; } = 8.8541878128E-12;
        public double RelativeDielectricConstant { get; set; } = double.NaN;
        #endregion

        #region メソッド
        /// <summary>
        /// パラメータの値
        /// </summary>
        public double GetValue(E_POWDER_PARAM paramType)
        {
            // Each enum member returns its matching property.
            switch (paramType)
            {
                case E_POWDER_PARAM.LOAD_KN: return LoadKN;
                case E_POWDER_PARAM.PRESS_MPA: return PressureMPa;
                case E_POWDER_PARAM.THICKNESS: return ThicknessMM;
                case E_POWDER_PARAM.MASS: return MassG;
                case E_POWDER_PARAM.TRUE_DENSITY: return TrueDensityGCm3;
                case E_POWDER_PARAM.TEMPERATURE_DEG: return TemperatureDeg;
                case E_POWDER_PARAM.TEMPERATURE_K: return TemperatureKelvin;
                case E_POWDER_PARAM.BULK_DENSITY: return BulkDensityGCm3;
                case E_POWDER_PARAM.FILL_RATE: return FillRatePct;
                case E_POWDER_PARAM.VOID_RATION: return VoidRationPct;
                case E_POWDER_PARAM.RS_RDC: return RsRdcOhm;
                case E_POWDER_PARAM.RP: return RpOhm;
                case E_POWDER_PARAM.CP: return CpF;
                case E_POWDER_PARAM.R: return ROhm;
                case E_POWDER_PARAM.VOLUME_RESISTIVITY: return VolumeResistivity;
                case E_POWDER_PARAM.CONDUCTIVITY: return Conductivity;
                case E_POWDER_PARAM.ION_CONDUCTIVITY: return IonConductivity;
                case E_POWDER_PARAM.DIELECTRIC_CONSTANT: return DielectricConstantFM;
                case E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT: return RelativeDielectricConstant;
            }
            // A value outside the listed members, such as (E_POWDER_PARAM)99, gives NaN.
            return double.NaN;
        }

        /// <summary>
        /// Rの演算がエラーか（フィッティングのステータスが成功以外、またはエラー値）
        /// </summary>
        public bool IsErrR()
        {
            // The separate NaN test is needed because NaN never compares equal to anything. A
            // fresh item, with both statuses 0 and ROhm still NaN, therefore counts as an error.
            return FittingStatus1 != 0 || FittingStatus2 != 0 || ROhm == CDCRWrapper.GetDcrDefaultValue() || double.IsNaN(ROhm);
        }

        /// <summary>
        /// Rから求めるパラメータか
        /// </summary>
        public static bool IsDerivedFromR(E_POWDER_PARAM paramType)
        {
            // Only these four count as derived from R. RS_RDC, RP, CP and the dielectric values
            // are never masked by GetDataAverage.
            return paramType == E_POWDER_PARAM.R ||
                   paramType == E_POWDER_PARAM.VOLUME_RESISTIVITY ||
                   paramType == E_POWDER_PARAM.CONDUCTIVITY ||
                   paramType == E_POWDER_PARAM.ION_CONDUCTIVITY;
        }

        /// <summary>
        /// CSVの1行（ダンプ用）
        /// </summary>
        /// <param name="delimiter">区切り文字</param>
        /// <param name="isTitle">true:タイトル行</param>
        public string ToCsvString(string delimiter, bool isTitle = false)
        {
            // List order fixes the column order of both the title row and the value rows, which
            // keeps the two aligned. The titles are the property names, 25 columns in all.
            var fields = new List<(string title, object value)>
            {
                (nameof(Index), Index),
                (nameof(DiameterMM), DiameterMM),
                (nameof(AreaSizeCM2), AreaSizeCM2),
                (nameof(LoadKN), LoadKN),
                (nameof(PressureMPa), PressureMPa),
                (nameof(ThicknessMM), ThicknessMM),
                (nameof(MassG), MassG),
                (nameof(TrueDensityGCm3), TrueDensityGCm3),
                (nameof(TemperatureDeg), TemperatureDeg),
                (nameof(TemperatureKelvin), TemperatureKelvin),
                (nameof(BulkDensityGCm3), BulkDensityGCm3),
                (nameof(FillRatePct), FillRatePct),
                (nameof(VoidRationPct), VoidRationPct),
                (nameof(RsRdcOhm), RsRdcOhm),
                (nameof(RpOhm), RpOhm),
                (nameof(CpF), CpF),
                (nameof(ROhm), ROhm),
                (nameof(FittingStatus1), FittingStatus1),
                (nameof(FittingStatus2), FittingStatus2),
                (nameof(VolumeResistivity), VolumeResistivity),
                (nameof(Conductivity), Conductivity),
                (nameof(IonConductivity), IonConductivity),
                (nameof(CapacitanceF), CapacitanceF),
                (nameof(DielectricConstantFM), DielectricConstantFM),
                (nameof(RelativeDielectricConstant), RelativeDielectricConstant),
            };
            // Values are converted with Convert.ToString under the current culture, so the decimal
            // separator and the NaN text follow the culture settings.
            return string.Join(delimiter, fields.Select(item => isTitle ? item.title : Convert.ToString(item.value)));
        }
        #endregion
    }
}
