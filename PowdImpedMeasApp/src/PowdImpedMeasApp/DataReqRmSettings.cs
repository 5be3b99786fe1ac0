/*
 * Request and output for resistance meter settings, carrying range, auto-range, speed and AdjStat
 * as text, each defaulting to empty, plus an IsSuccess flag.
 */
namespace PowdImpedMeasApp
{
    class DataReqRmSettings : IDataDevReq, IDataDevOutput
    {
        public bool IsSuccess { get; set; }

        public override string ToString()
        {
            return $"{nameof(IsSuccess)}={IsSuccess}," +
                    $"RangAuto={RangAuto}," +
                   $"Range={Range}," +
                  $"Speed={Speed}," +
                  $"AdjStat={AdjStat}";
        }
        public string RangAuto { get; set; } = "";

        public string Range { get; set; } = "";

        public string Speed { get; set; } = "";

        public string AdjStat { get; set; } = "";
    }
}
