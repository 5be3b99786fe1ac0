/*
 * One measurement row: an index, its measurement time and a Temp value held as HoldDouble.
 */
using System;

namespace PowdImpedMeasApp
{
    interface IDataMeasRecord
    {
        int Index { get; set; }
        DateTime MeasTime { get; set; }
        HoldDouble Temp { get; set; }
    }
}
