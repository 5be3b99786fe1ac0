/*
 * Splits a measurement CSV into a header, a list of records and a footer, each of them settable.
 */
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    interface IDataMeasCsv
    {
        // header
        IDataMeasCsvHeader Header { get; set; }
        // main
        List<IDataMeasRecord> Records { get; set; }
        // footer
        IDataMeasCsvFooter Footer { get; set; }
    }
}
