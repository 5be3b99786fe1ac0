/*
 * Footer of a measurement CSV, holding one settable common block.
 */
namespace PowdImpedMeasApp
{
    interface IDataMeasCsvFooter
    {
        DataMeasCsvFooterCommon Common { get; set; }
    }
}
