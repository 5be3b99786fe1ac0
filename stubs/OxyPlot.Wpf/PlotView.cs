// スタブ：OxyPlot.Wpf.PlotView の代わり（OxyPlot.Wpf は NuGet で提供されていない）。
// ビューが設定するプロパティ（Model, Controller）を持つだけの素のコントロールで、何も描画しない。
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// PlotModel を表示するコントロール（スタブ：描画しない）
    /// </summary>
    public class PlotView : Control
    {
        /// <summary>表示するモデル</summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        /// <summary>操作のコントローラ</summary>
        public static readonly DependencyProperty ControllerProperty =
            DependencyProperty.Register(nameof(Controller), typeof(IPlotController), typeof(PlotView));

        /// <summary>表示するモデル</summary>
        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            // Setting Model only stores the value here, whereas the OxyPlot PlotView also attaches
            // the model and redraws it.
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>操作のコントローラ</summary>
        public IPlotController Controller
        {
            get { return (IPlotController)GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }
    }
}
