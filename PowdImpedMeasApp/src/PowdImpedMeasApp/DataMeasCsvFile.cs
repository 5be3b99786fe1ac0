/*
 * Containers for measurement CSV content, one for each measurement mode (AC sweep, AC continuous,
 * DC). Each holds a mode-specific header, a list of records and a mode-specific footer behind the
 * shared IDataMeasCsv shape. Clear swaps in fresh objects rather than emptying the old ones. The
 * sweep record type turns one row into a key=value string.
 */
using System;
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    #region :測定結果のCSVFile（ヘッダー、レコード、フッター）
    /// <summary>
    /// AC周波数スイープ測定のCSVファイル
    /// </summary>
    internal class DataMeasCsvSweep : IDataMeasCsv
    {
        /// <summary>
        /// The starting values match what Clear builds, so a new instance and a cleared one look
        /// the same.
        /// </summary>
        public IDataMeasCsvHeader Header { get; set; } = new DataMeasCsvHeaderSweep();
        public List<IDataMeasRecord> Records { get; set; } = new List<IDataMeasRecord>();
        public IDataMeasCsvFooter Footer { get; set; } = new DataMeasCsvFooterSweep();

        /// <summary>内容を初期化する</summary>
        public void Clear()
        {
            // Clear assigns new objects, so any code still holding the old Header, Records list or
            // Footer keeps the old contents and does not see the reset.
            Header = new DataMeasCsvHeaderSweep();
            Records = new List<IDataMeasRecord>();
            Footer = new DataMeasCsvFooterSweep();
        }
    }

    /// <summary>
    /// AC周波数連続測定のCSVファイル
    /// </summary>
    internal class DataMeasCsvCont : IDataMeasCsv
    {
        public IDataMeasCsvHeader Header { get; set; } = new DataMeasCsvHeaderCont();
        public List<IDataMeasRecord> Records { get; set; } = new List<IDataMeasRecord>();
        public IDataMeasCsvFooter Footer { get; set; } = new DataMeasCsvFooterCont();

        /// <summary>内容を初期化する</summary>
        public void Clear()
        {
            Header = new DataMeasCsvHeaderCont();
            Records = new List<IDataMeasRecord>();
            Footer = new DataMeasCsvFooterCont();
        }
    }

    /// <summary>
    /// DC測定のCSVファイル
    /// </summary>
    internal class DataMeasCsvDc : IDataMeasCsv
    {
        public IDataMeasCsvHeader Header { get; set; } = new DataMeasCsvHeaderDc();
        public List<IDataMeasRecord> Records { get; set; } = new List<IDataMeasRecord>();
        public IDataMeasCsvFooter Footer { get; set; } = new DataMeasCsvFooterDc();

        /// <summary>内容を初期化する</summary>
        public void Clear()
        {
            Header = new DataMeasCsvHeaderDc();
            Records = new List<IDataMeasRecord>();
            Footer = new DataMeasCsvFooterDc();
        }
    }

    /// <summary>
    /// AC周波数スイープ測定のレコード
    /// </summary>
    internal class DataMeasCsvDataSweep : IDataMeasRecord
    {
        /// <summary>
        /// Index comes first in the record string.
        /// </summary>
        public int Index { get; set; }

        override public string ToString()
        {
            // Builds "Index=…,MeasTime=…,Temp=…," followed by Data's own string. For example, with
            // Index 3 the text starts "Index=3,MeasTime=". MeasTime is formatted by
            // DateTime.ToString under the current culture.
            return
                $"{nameof(Index)}={Index}," +
                $"{nameof(MeasTime)}={MeasTime}," +
                $"{nameof(Temp)}={Temp}," +
                $"{Data.ToString()}"
                ;
        }

        /// <summary>
        /// DateTime.MinValue stays in place until a time is assigned.
        /// </summary>
        public DateTime MeasTime { get; set; } = DateTime.MinValue;
        public HoldDouble Temp { get; set; } = new HoldDouble();
        /// <summary>
        /// Data is a public field, unlike the other members, which are properties. Its ToString
        /// supplies the tail of the record string.
        /// </summary>
        public DataMeasCsvDataLcr Data = new DataMeasCsvDataLcr();
    }
    #endregion
}
