/*
 * Decides the height of a grid row that shows tracker text for a plot. values[0] is expected to be
 * the hovered series and values[1] a string holding an axis title. When the series carries the
 * localized R title, the row gets one star only if the string equals one of three localized axis
 * titles, and zero height otherwise. Every other series or input shape keeps the one-star row.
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
/// TrackerをもつグラフのRowをを表示させないようにConverterで処理を行う
/// strに映っているAxis.Titleによって条件を分岐させる
/// </summary>
[ValueConversion(typeof(Series), typeof(Visibility))]          //型指定
public class TrackerXYRowConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        //R描画
        if (values.Length < 2)
        {
            return Visibility.Visible;
        }
        else if ((values[0] is Series) && (values[1] is string))
        {
                // The is-checks above guarantee that both casts succeed, and str cannot be null
                // here because a null value fails the is-string test.
                var series = (OxyPlot.Series.Series)values[0];
                var str = values[1] as string;
                var rSeriesTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.R.Text");
                if (series.Title == rSeriesTitle)
                {
                    var sweepAxisXTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Sweep.AxisX.Title");
                    var dcAxisYTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Dc.AxisY.Title");
                    var contAxisYTitle = CGFunc.GetResourceDictionaryString("REditControl.plotViewREdit.Cont.AxisY.Title");
                    // For example, with the R series and str equal to the Dc Y-axis title, this
                    // test is false and the row keeps 1*; any other title gives a zero-height row.
                    if (str != sweepAxisXTitle && str != dcAxisYTitle && str != contAxisYTitle)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(1, GridUnitType.Star);
                    }
                }
                else
                {
                    return new GridLength(1, GridUnitType.Star);
                }
        }
        else
        {
            return new GridLength(1, GridUnitType.Star);
        }
    }
    /// <summary>
    /// Only source-to-target conversion is used, so nothing is converted back.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { return null; }
}
}
