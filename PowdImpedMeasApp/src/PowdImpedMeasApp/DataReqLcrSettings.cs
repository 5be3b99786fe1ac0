/*
 * Serves as both a device request and a device output for LCR meter settings, holding each setting
 * as text plus an IsSuccess flag.
 */
namespace PowdImpedMeasApp
{
    class DataReqLcrSettings : IDataDevReq, IDataDevOutput
    {
        public bool IsSuccess { get; set; }

        public override string ToString()
        {
            // Every setting defaults to an empty string, so an unset field prints as, for example,
            // "Lev=," rather than failing. Entries are joined by commas without spaces.
            return $"{nameof(IsSuccess)}={IsSuccess}," +
                  $"Lev={Lev}," +
                  $"LevVolt={LevVolt}," +
                  $"LevCVolt={LevCVolt}," +
                  $"LevCCurr={LevCCurr}," +
                  $"RangAuto={RangAuto}," +
                  $"Range={Range}," +
                  $"Speed={Speed}," +
                  $"CorrCabl={CorrCabl}," +
                  $"CorrOpen={CorrOpen}," +
                  $"CorrShort={CorrShort}";
        }
        public string Lev { get; set; } = "";

        public string LevVolt { get; set; } = "";

        public string LevCVolt { get; set; } = "";

        public string LevCCurr { get; set; } = "";

        public string RangAuto { get; set; } = "";

        public string Range { get; set; } = "";

        public string Speed { get; set; } = "";

        public string CorrCabl { get; set; } = "";

        public string CorrOpen { get; set; } = "";

        public string CorrShort { get; set; } = "";
    }
}
