/*
 * Request and output object carrying nothing but an IsSuccess flag.
 */
namespace PowdImpedMeasApp
{
    class DataReqNull : IDataDevReq, IDataDevOutput
    {
        public bool IsSuccess { get; set; }

        public DataReqNull()
        {
        }
    }
}
