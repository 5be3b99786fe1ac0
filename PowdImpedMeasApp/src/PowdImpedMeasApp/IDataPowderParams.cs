/*
 * Powder parameter results: valid and support tables keyed by E_POWDER_PARAM, an Average item and
 * a list of per-item values. One parameter's values can be read as an array or as an average, and
 * each call to the average passes a flag for erroneous R values.
 */
using System.Collections.Generic;

namespace PowdImpedMeasApp
{
    interface IDataPowderParams
    {
        Dictionary<E_POWDER_PARAM,bool> ValidTable { get; }
        Dictionary<E_POWDER_PARAM,bool> SupportTable { get; }
        DataPowderParamItem Average { get; }
        List<DataPowderParamItem> Items { get; }

        double[] GetDataArray(E_POWDER_PARAM paramType);
        double GetDataAverage(E_POWDER_PARAM paramType, bool isErrRSetNaN);

        void ClearEachItems();
    }
}
