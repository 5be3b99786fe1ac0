/*
 * Exposes a settable observable collection of chart inputs, so that consumers can watch items
 * being added and removed.
 */
using System.Collections.ObjectModel;

namespace PowdImpedMeasApp
{
    interface IChartCommon
    {
        ObservableCollection<IDataChartInput> InputDatas { get; set; }
    }
}
