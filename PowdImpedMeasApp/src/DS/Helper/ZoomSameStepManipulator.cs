/*
 * On each wheel step, zooms both default axes by one shared factor around the data point under the
 * pointer, even when the pointer is over an axis.
 */
using OxyPlot;

namespace DS.Helper
{
    /// <summary>
    /// X軸とY軸を同じ倍率でズームするステップズーム（マウスホイール）
    /// 軸の上でも両方の軸をズームするので、X軸とY軸の目盛りの比は変わらない
    /// </summary>
    public class ZoomSameStepManipulator : ZoomStepManipulator
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ZoomSameStepManipulator(IPlotView plotView) : base(plotView)
        {
        }

        /// <summary>
        /// ズームの実行（ホイール1回分）
        /// </summary>
        public override void Started(OxyMouseEventArgs e)
        {
            PlotModel model = PlotView.ActualModel;
            if (model == null)
            {
                return;
            }
            // The default axes are taken on every step, not the axes under the pointer.
            XAxis = model.DefaultXAxis;
            YAxis = model.DefaultYAxis;
            if (XAxis == null || YAxis == null)
            {
                return;
            }

            double step = FineControl ? Step / 3 : Step;
            // Step 0.1 gives 1.1 and step -0.1 gives 1/1.1 ≈ 0.909, so one step each way cancels
            // out; FineControl first divides the step by three.
            double scale = step > 0 ? 1 + step : 1 / (1 - step);
            DataPoint current = InverseTransform(e.Position.X, e.Position.Y);
            // The same factor on both axes keeps the pointer's data point in place.
            XAxis.ZoomAt(scale, current.X);
            YAxis.ZoomAt(scale, current.Y);
            PlotView.InvalidatePlot(false);
            e.Handled = true;
        }
    }
}
