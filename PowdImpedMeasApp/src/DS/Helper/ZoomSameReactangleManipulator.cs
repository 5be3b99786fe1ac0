/*
 * Draws a zoom rectangle while the left button is dragged, holds its height to width ratio at the
 * value given at construction, and zooms both axes to it on release. Started shows an empty
 * rectangle at the press point, Delta resizes it on every move, and Completed hides it and zooms
 * only when it is large enough.
 */
using System;
using OxyPlot;

namespace DS.Helper
{
    /// <summary>
    /// 縦横比を保ったままの矩形ズーム（左ドラッグ）
    /// 矩形の高さ/幅をプロット領域と同じ比にするので、X軸とY軸の目盛りの比は変わらない
    /// </summary>
    public class ZoomSameReactangleManipulator : MouseManipulator
    {
        /// <summary>プロット領域の高さ/幅</summary>
        private readonly double m_yRatio;

        /// <summary>ズームする矩形</summary>
        private OxyRect m_zoomRectangle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="plotView">対象のビュー</param>
        /// <param name="yRatio">プロット領域の高さ/幅（1より大きいと縦長）</param>
        public ZoomSameReactangleManipulator(IPlotView plotView, double yRatio) : base(plotView)
        {
            // NaN, infinite, zero or negative ratios fall back to 1, which also keeps the division
            // in Delta finite.
            m_yRatio = (double.IsNaN(yRatio) || double.IsInfinity(yRatio) || yRatio <= 0) ? 1 : yRatio;
        }

        /// <summary>
        /// ドラッグ開始
        /// </summary>
        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);
            m_zoomRectangle = new OxyRect(StartPosition.X, StartPosition.Y, 0, 0);
            PlotView.ShowZoomRectangle(m_zoomRectangle);
            PlotView.SetCursorType(CursorType.ZoomRectangle);
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグ中：大きい方の辺に合わせて縦横比を保った矩形にする
        /// </summary>
        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);
            double dx = e.Position.X - StartPosition.X;
            double dy = e.Position.Y - StartPosition.Y;
            // The direction the pointer moved further decides the size: with ratio 0.5, dx 100 and
            // dy -30 the width is max(100, 60) = 100 and the height 50; with dx 20 and dy 80 the
            // width is 160 and the height 80.
            double width = Math.Max(Math.Abs(dx), Math.Abs(dy) / m_yRatio);
            double height = width * m_yRatio;
            // Dragging left or up grows the rectangle back from the start point instead of giving
            // a negative width or height.
            double left = dx < 0 ? StartPosition.X - width : StartPosition.X;
            double top = dy < 0 ? StartPosition.Y - height : StartPosition.Y;
            m_zoomRectangle = new OxyRect(left, top, width, height);
            PlotView.ShowZoomRectangle(m_zoomRectangle);
            e.Handled = true;
        }

        /// <summary>
        /// ドラッグ終了：矩形の範囲にズームする
        /// </summary>
        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);
            PlotView.HideZoomRectangle();
            PlotView.SetCursorType(CursorType.Default);
            // Both sides must exceed 10 screen units, so a click or a short drag does not zoom.
            if (m_zoomRectangle.Width > 10 && m_zoomRectangle.Height > 10 && XAxis != null && YAxis != null)
            {
                // The screen corners are turned into data coordinates, so the axes get the data
                // range under the rectangle.
                DataPoint p0 = InverseTransform(m_zoomRectangle.Left, m_zoomRectangle.Top);
                DataPoint p1 = InverseTransform(m_zoomRectangle.Right, m_zoomRectangle.Bottom);
                XAxis.Zoom(p0.X, p1.X);
                YAxis.Zoom(p0.Y, p1.Y);
                // Passing false redraws without updating the series data.
                PlotView.InvalidatePlot(false);
            }
            e.Handled = true;
        }
    }
}
