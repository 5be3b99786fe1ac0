/*
 * Decides whether tracker content bound to a series is shown, using the same rule as the row
 * converter but returning Visibility. values[0] is expected to be the series and values[1] an axis
 * title string. The R series is collapsed unless the string matches one of three localized titles,
 * and anything else stays visible. The titles are fetched from the resource dictionary on every
 * call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace PowdImpedMeasApp
{
/// <summary>
/// TrackerとしてBindされているプロパティがString型でAxisX.Title等が格納されているものとする
/// strのAxisタイトルとseriesのタイトルが一致した場合にTrackerを表示させる
/// </summary>
[ValueConversion(typeof(Series), typeof(Visibility))]          //型指定
public class TrackerXYVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        //(values.Length < 2の場合は)　何もしない　一応表示するようにしておく
        if (values.Length < 2)
        {
            return Visibility.Visible;
        }
        //要素数2に合わせておく(AxisX.Title, AxisY.Title)
        else if ((values[0] is Series) && (values[1] is string))
        {
            // The type test above ensures that both casts succeed and that str is non-null.
            var series = (OxyPlot.Series.Series)values[0];
            var str = values[1] as string;
            var rSeriesTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.R.Text");
            if (series.Title == rSeriesTitle)
            {
                var sweepAxisXTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Sweep.AxisX.Title");
                var dcAxisYTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Dc.AxisY.Title");
                var contAxisYTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Cont.AxisY.Title");
                // For example, for the R series with str equal to the Sweep X-axis title, this is
                // false and the result is Visible; an unlisted title gives Collapsed.
                if (str != sweepAxisXTitle && str != dcAxisYTitle && str != contAxisYTitle)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                return Visibility.Visible;
            }
        }
        else
        {
            return Visibility.Visible;
        }
    }
    /// <summary>
    /// The binding is used one way only, so ConvertBack supplies no values.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { return null; }
}
}
