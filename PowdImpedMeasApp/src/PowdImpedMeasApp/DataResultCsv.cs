using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 解析結果CSVファイルの内容（ヘッダーとレコード）
    /// </summary>
    class DataResultCsv
    {
        /// <summary>アプリケーションバージョン</summary>
        public string AppVersion { get; set; } = "";

        /// <summary>レコード（測定ファイルごとに1行）</summary>
        public List<DataResultCsvRecord> Records { get; } = new List<DataResultCsvRecord>();
    }

    /// <summary>
    /// 解析結果CSVファイルの1レコード（測定ファイル1件。文字列は出力する形）
    /// </summary>
    class DataResultCsvRecord
    {
        /// <summary>測定ファイル名</summary>
        public string FileName { get; set; } = "";
        /// <summary>サンプル名</summary>
        public string SampleName { get; set; } = "";
        /// <summary>コメント</summary>
        public string Comment { get; set; } = "";
        /// <summary>測定モード</summary>
        public string MeasMode { get; set; } = "";
        /// <summary>サンプル直径[mm]</summary>
        public string DiameterMM { get; set; } = "";
        /// <summary>荷重[kN]</summary>
        public HoldDouble LoadKN { get; } = new HoldDouble();
        /// <summary>加圧力[MPa]</summary>
        public HoldDouble PressureMPa { get; } = new HoldDouble();
        /// <summary>測定厚み[mm]</summary>
        public HoldDouble ThicknessMM { get; } = new HoldDouble();
        /// <summary>サンプル質量[g]</summary>
        public HoldDouble MassG { get; } = new HoldDouble();
        /// <summary>真密度[g/cm3]</summary>
        public HoldDouble TrueDensityGCm3 { get; } = new HoldDouble();
        /// <summary>温度[℃]</summary>
        public HoldDouble TemperatureDeg { get; } = new HoldDouble();
        /// <summary>温度[K]</summary>
        public HoldDouble TemperatureKelvin { get; } = new HoldDouble();
        /// <summary>嵩密度[g/cm3]</summary>
        public HoldDouble BulkDensityGCm3 { get; } = new HoldDouble();
        /// <summary>充填率[%]</summary>
        public HoldDouble FillRatePct { get; } = new HoldDouble();
        /// <summary>空隙率[%]</summary>
        public HoldDouble VoidRationPct { get; } = new HoldDouble();
        /// <summary>体積抵抗[Ω]</summary>
        public HoldDouble ROhm { get; } = new HoldDouble();
        /// <summary>体積抵抗率[Ω・cm]</summary>
        public HoldDouble VolumeResistivity { get; } = new HoldDouble();
        /// <summary>導電率[S/cm]</summary>
        public HoldDouble Conductivity { get; } = new HoldDouble();
        /// <summary>イオン伝導率[S/cm]</summary>
        public HoldDouble IonConductivity { get; } = new HoldDouble();
        /// <summary>比誘電率</summary>
        public HoldDouble RelativeDielectricConstant { get; } = new HoldDouble();
    }
}
