/*
 * Data classes that mirror one measurement CSV file: a header with app, device and sample
 * settings, per-row records, and a footer with calculated results. Sweep and continuous headers
 * default to an LCR device description and the DC header to an RM one, while continuous rows carry
 * LCR readings and DC rows carry RM readings. Every reference member starts non-null, so a freshly
 * built object can be read or printed before any field is filled. Numeric readings are HoldDouble
 * objects that keep the parsed value beside its source text and an error note, and each ToString
 * joins name=value pairs with commas, embedding the child objects' own ToString output.
 */
using System;

namespace PowdImpedMeasApp
{
	#region :測定結果のCSVFileの構造体型クラス
    /// <summary>
    /// One row of a continuous AC measurement: row index, time and temperature, with the LCR
    /// readings grouped in Data.
    /// </summary>
    internal class DataMeasCsvDataCont : IDataMeasRecord
    {
        public int Index { get; set; }

        /// <summary>
        /// Temp and Data contribute their own ToString text, so one call flattens the whole row,
        /// including every HoldDouble's D, Raw and Err, into a single line.
        /// </summary>
        override public string ToString()
        {
            return
                $"{nameof(Index)}={Index}," +
                $"{nameof(MeasTime)}={MeasTime}," +
                $"{nameof(Temp)}={Temp}," +
                $"{Data.ToString()}"
                ;
        }

        /// <summary>
        /// DateTime.MinValue stays in place until a time is assigned, so a record that never
        /// received a time can be told apart by comparing against it.
        /// </summary>
        public DateTime MeasTime { get; set; } = DateTime.MinValue;
        public HoldDouble Temp { get; set; } = new HoldDouble();
        /// <summary>
        /// Data is a public field rather than a property, unlike the other members, and is created
        /// here so it is never null on a new record.
        /// </summary>
        public DataMeasCsvDataLcr Data = new DataMeasCsvDataLcr();
    }

    /// <summary>
    /// One row of a DC measurement; same shape as the continuous row, but Data holds RM readings.
    /// </summary>
    internal class DataMeasCsvDataDc : IDataMeasRecord
    {
        public int Index { get; set; }

        override public string ToString()
        {
            return
                $"{nameof(Index)}={Index}," +
                $"{nameof(MeasTime)}={MeasTime}," +
                $"{nameof(Temp)}={Temp}," +
                $"{Data.ToString()}"
                ;
        }

        public DateTime MeasTime { get; set; } = DateTime.MinValue;
        public HoldDouble Temp { get; set; } = new HoldDouble();
        public DataMeasCsvDataRm Data = new DataMeasCsvDataRm();
    }

    /// <summary>
    /// LCR readings for one row; each HoldDouble keeps the parsed number and the text it came from,
    /// with units given beside each member.
    /// </summary>
    internal class DataMeasCsvDataLcr
    {
        override public string ToString()
        {
            return
                $"{nameof(Pressure)}={Pressure}," +
                $"{nameof(Thickness)}={Thickness}," +
                $"{nameof(Freq)}={Freq}," +
                $"{nameof(Rs)}={Rs}," +
                $"{nameof(X)}={X}," +
                $"{nameof(Vmoni)}={Vmoni}," +
                $"{nameof(Imoni)}={Imoni}," +
                $"{nameof(Status)}={Status}"
                ;
        }

        public HoldDouble Pressure { get; set; } = new HoldDouble();  //加圧 [N]
        public HoldDouble Thickness { get; set; } = new HoldDouble();  //試料厚さ [m]
        public HoldDouble Freq { get; set; } = new HoldDouble();  //印加周波数 [Hz]
        public HoldDouble Rs { get; set; } = new HoldDouble();  //直列等価抵抗 [Ω]
        public HoldDouble X { get; set; } = new HoldDouble();  //リアクタンス [Ω]
        public HoldDouble Vmoni { get; set; } = new HoldDouble();  //モニタ信号電圧 [V]
        public HoldDouble Imoni { get; set; } = new HoldDouble();  //モニタ信号電流 [A]
        public int Status { get; set; } // 補足データの有効ステータス
    }

    /// <summary>
    /// RM readings for one row; it also has its own Temp, separate from the Temp on the owning
    /// DataMeasCsvDataDc record.
    /// </summary>
    internal class DataMeasCsvDataRm
    {
        override public string ToString()
        {
            return
                $"{nameof(Pressure)}={Pressure}," +
                $"{nameof(Thickness)}={Thickness}," +
                $"{nameof(Rdc)}={Rdc}," +
                $"{nameof(Temp)}={Temp}," +
                $"{nameof(Status)}={Status}"
                ;
        }

        public HoldDouble Pressure { get; set; } = new HoldDouble();  //加圧 [N]
        public HoldDouble Thickness { get; set; } = new HoldDouble();  //試料厚さ [m]
        public HoldDouble Rdc { get; set; } = new HoldDouble();  //直流抵抗値 [Ω]
        public HoldDouble Temp { get; set; } = new HoldDouble();  //表面温度 [℃]
        public int Status { get; set; } // 補足データの有効ステータス
    }
	#endregion

	#region :測定結果のCSVFileの構造体型クラス
	/// <summary>
	/// Header for a sweep file; AppVersion is stored but left out of ToString.
	/// </summary>
	internal class DataMeasCsvHeaderSweep : IDataMeasCsvHeader
	{
		public string AppVersion { get; set; }

		/// <summary>
		/// Defaults to an LCR device description; the interface type lets the DC header put an RM
		/// description in the same slot.
		/// </summary>
		public IDataMeasCsvDev MeasDevice { get; set; } = new DataMeasCsvDevLcr();

        public DataMeasCsvSample Sample { get; set; } = new DataMeasCsvSample();

		override public string ToString()
		{
			return
				$"{nameof(MeasDevice)}={MeasDevice}," +
			    $"{nameof(Sample)}={Sample}"
				;
		}
	}

	internal class DataMeasCsvHeaderCont : IDataMeasCsvHeader
	{
		public string AppVersion { get; set; }

		public IDataMeasCsvDev MeasDevice { get; set; } = new DataMeasCsvDevLcr();

		public DataMeasCsvSample Sample { get; set; } = new DataMeasCsvSample();

		override public string ToString()
		{
			return
				$"{nameof(MeasDevice)}={MeasDevice}," +
				$"{nameof(Sample)}={Sample}"
				;
		}
	}

	internal class DataMeasCsvHeaderDc : IDataMeasCsvHeader
	{
		public string AppVersion { get; set; }

		/// <summary>
		/// The DC header is the only one of the three that starts with an RM device description.
		/// </summary>
		public IDataMeasCsvDev MeasDevice { get; set; } = new DataMeasCsvDevRm();

		public DataMeasCsvSample Sample { get; set; } = new DataMeasCsvSample();

		override public string ToString()
		{
			return
				$"{nameof(MeasDevice)}={MeasDevice}," +
				$"{nameof(Sample)}={Sample}"
				;
		}
	}

    /// <summary>
    /// LCR device settings as written in the file; all values are kept as text, with no numeric
    /// parsing done here.
    /// </summary>
    internal class DataMeasCsvDevLcr : IDataMeasCsvDev
    {
        override public string ToString()
        {
            return
                $"{nameof(IDs)}={IDs}," +
                $"SignalMode={SignalMode}," +
                $"LevelValue={LevelValue}," +
                $"LevelValueUnit={LevelValueUnit}," +
                $"Range={Range}," +
                $"RangeName={RangeName}," +
                $"Speed={Speed}," +
                $"Open={Open}," +
                $"Short={Short}," +
                $"Cabel={Cabel}"
                ;
        }

        public DataMeasCsvDevInfo IDs { get; set; } = new DataMeasCsvDevInfo();
        public string MeasMode { get; set; } = "ACSWEEP";

        /// <summary>
        /// Only an exact, case-sensitive "ACSWEEP" maps to AC_SWEEP; any other text, including
        /// empty or null, falls through to AC_CONT, so "acsweep" would read as continuous.
        /// </summary>
        public E_MEAS_MODE GetMeasMode()
        {
            if (MeasMode == "ACSWEEP") return E_MEAS_MODE.AC_SWEEP;
            else return E_MEAS_MODE.AC_CONT;
        }

        public string SignalMode { get; set; } = "";

        public string LevelValue { get; set; } = "";
        public string LevelValueUnit { get; set; } = "V";
        public string Range { get; set; } = "";
        public string RangeName { get; set; } = "";
        public string Speed { get; set; } = "";
        public string Open { get; set; } = "";
        public string Short { get; set; } = "";
        public string Cabel { get; set; } = "";
    }

    internal class DataMeasCsvDevRm : IDataMeasCsvDev
    {
        override public string ToString()
        {
            return
                $"{nameof(IDs)}={IDs}," +
                $"Range={Range}," +
                $"RangeName={RangeName}," +
                $"Speed={Speed}," +
                $"Adj0={Adj0}"
                ;
        }

        public DataMeasCsvDevInfo IDs { get; set; } = new DataMeasCsvDevInfo();
        public string MeasMode {get; set; } = "DC";

        /// <summary>
        /// Always returns DC, whatever text MeasMode holds.
        /// </summary>
        public E_MEAS_MODE GetMeasMode() { return E_MEAS_MODE.DC; }

        public string Range { get; set; } = "";
        public string RangeName { get; set; } = "";
        public string Speed { get; set; } = "";
        public string Adj0 { get; set; } = "";
    }

    internal class DataMeasCsvDevInfo
    {
        override public string ToString()
        {
            return
                $"Model={Model}," +
                $"SerialNo={SerialNo}," +
                $"Version={Version}"
                ;
        }

        public string Model { get; set; } = "";
        public string SerialNo { get; set; } = "";
        public string Version { get; set; } = "";
    }

	/// <summary>
	/// Sample description kept as text, so Diameter, Mass and TrueDensity stay exactly as written
	/// in the file.
	/// </summary>
	internal class DataMeasCsvSample
	{
		override public string ToString()
		{
			return
				$"Diameter={Diameter}," +
				$"Mass={Mass}," +
				$"TrueDensity={TrueDensity}," +
				$"SampleName={SampleName}," +
				$"Comment={Comment}"
				;
		}

		public string Diameter { get; set; } = "";
		public string Mass { get; set; } = "";
		public string TrueDensity { get; set; } = "";
		public string SampleName { get; set; } = "";
		public string Comment { get; set; } = "";
	}

    /// <summary>
    /// Sweep footer: the shared results in Common plus the status and method codes of the two
    /// fitting calculations, and the version text of the called library.
    /// </summary>
    internal class DataMeasCsvFooterSweep : IDataMeasCsvFooter
    {
        override public string ToString()
        {
            return
                $"{nameof(Common)}={Common}," +
                $"{nameof(FittingStatus1)}={FittingStatus1}," +
                $"{nameof(FittingStatus2)}={FittingStatus2}," +
                $"{nameof(ExtractionMethod)}={ExtractionMethod}," +
                $"{nameof(FittingMethod)}={FittingMethod}," +
                $"CallDllVersion={CallDllVersion}"
                ;
        }

        public DataMeasCsvFooterCommon Common { get; set; } = new DataMeasCsvFooterCommon();
        public int FittingStatus1 { get; set; }  //(O) フィッティング演算1のステータス（抽出処理演算ステータス
        public int FittingStatus2 { get; set; }  //(O) フィッティング演算2のステータス（フィッティング演算ステータス
        public int ExtractionMethod { get; set; }
        public int FittingMethod { get; set; }

        public string CallDllVersion { get; set; } = "";
    }

    internal class DataMeasCsvFooterCont : IDataMeasCsvFooter
    {
        override public string ToString()
        {
            return
                $"{nameof(Common)}={Common}"
                ;
        }

        public DataMeasCsvFooterCommon Common { get; set; } = new DataMeasCsvFooterCommon();
    }

    internal class DataMeasCsvFooterDc : IDataMeasCsvFooter
    {
        override public string ToString()
        {
            return
                $"{nameof(Common)}={Common}"
                ;
        }

        public DataMeasCsvFooterCommon Common { get; set; } = new DataMeasCsvFooterCommon();
    }

    /// <summary>
    /// Results shared by every footer type: the powder resistance R, the edit mode used for it, and
    /// the two row indices bounding the linear-regression interval.
    /// </summary>
    internal class DataMeasCsvFooterCommon
    {
        override public string ToString()
        {
            return
                $"{nameof(R)}={R}," +
                $"{nameof(REditMode)}={REditMode}," +
                $"{nameof(IndexA)}={IndexA}," +
                $"{nameof(IndexB)}={IndexB}," +
                $"CalcStatus={CalcStatus}"
                ;
        }

        public double R { get; set; }  //(O) 粉体抵抗
        public E_REDIT_MODE REditMode { get; set; }  //(I) nRパラメータ編集モード

        public int IndexA { get; set; }  //直線回帰区間index
        public int IndexB { get; set; }  //直線回帰区間index

        public string CalcStatus { get; set; } = "";
    }

    /// <summary>
    /// A numeric reading that keeps three things side by side: the parsed value D, the Raw text it
    /// came from, and an Err note. An empty Raw means the value was absent.
    /// </summary>
    internal class HoldDouble
	{
		public double D { get; set; }
		public string Raw { get; set; } = "";
		public string Err { get; set; } = "";

		/// <summary>
		/// Blank Raw wins over D: with D=0 and Raw="" the result is "", so a missing reading prints
		/// as blank rather than 0. Otherwise D is formatted, e.g. D=1234.5 with "F1" gives
		/// "1234.5"; the default "" gives the general format, and both depend on the current
		/// culture.
		/// </summary>
		public string Get(string format = "")
		{
			if (string.IsNullOrEmpty(Raw)) return Raw;
			return D.ToString(format);
		}

		/// <summary>
		/// All three parts are overwritten together; because err defaults to "", a Set without it
		/// also clears any earlier error.
		/// </summary>
		public void Set(double val, string raw, string err = "")
		{
			D = val;
			Raw = raw;
			Err = err;
		}

		override public string ToString()
		{
			return
				$"{nameof(D)}={D}," +
				$"{nameof(Raw)}={Raw}" +
				$"{nameof(Err)}={Err}"
				;
		}

		/// <summary>
		/// True whenever Err has text, regardless of D or Raw, so a reading can hold a value and
		/// still be flagged.
		/// </summary>
		public bool IsErr()
		{
			return string.IsNullOrEmpty(Err) == false;
		}
	}
	#endregion
}
