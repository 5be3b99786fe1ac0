/*
 * Extends ScrollViewer with styling values for both scroll bars, a corner radius and a selectable
 * rule for when the mouse wheel scrolls. Every value except CornerRadius is an attached property,
 * so it can be set on any element. A shared change callback then copies that value into the first
 * ExpansionScrollViewer among the element's visual descendants: at once if the element is loaded,
 * otherwise from its Loaded event, which copies all attached values together. On each wheel event,
 * the preview override decides from the mode, the Shift keys and the scroll offsets whether to
 * scroll. It stores that decision in ScrollViewer's non-public HandlesMouseWheelScrolling through
 * reflection, and the wheel override reads it back to either scroll or let the event bubble on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;

namespace WpfCustomControl
{
    /// <summary>
    /// Two ways of setting a value meet here: on the viewer itself through the instance properties,
    /// or on an ancestor through the static attached accessors. A value set on the viewer takes
    /// precedence because UpdateProperty writes only into properties whose base value is still the
    /// registered default. There are twenty-five attached properties: the wheel mode plus twelve
    /// for each scroll bar. All of them are handled by the same callback, OnChangeProperty.
    /// </summary>
    public class ExpansionScrollViewer : ScrollViewer
    {
        #region Fields

        /// <summary>
        /// 获取或设置滚动视图的圆角半径。
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty;

        #region ExpansionScrollViewer

        /// <summary>
        /// 获取或设置一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式。
        /// </summary>
        public static readonly DependencyProperty MouseWheelHandlingModeProperty;

        #endregion

        #region VerticalScrollBar

        /// <summary>
        /// 获取或设置滚动条的宽度。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarWidthProperty;

        /// <summary>
        /// 获取或设置滚动条的圆角半径。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarCornerRadiusProperty;

        /// <summary>
        /// 获取或设置滚动条的边框的粗细（厚度）。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarBorderThicknessProperty;

        /// <summary>
        /// 获取或设置滚动条的边框的笔刷。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarBorderBrushProperty;

        /// <summary>
        /// 获取或设置滚动条的针对轨道区的的纯色笔刷。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarBackgroundProperty;

        /// <summary>
        /// 获取或设置滚动块的外边距。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarThumbMarginProperty;

        /// <summary>
        /// 获取或设置滚动块的圆角半径。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarThumbCornerRadiusProperty;

        /// <summary>
        /// 获取或设置滚动块的背景画笔。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarThumbBackgroundProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的可视化状态。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarButtonVisibilityProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的粗细（厚度）。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarButtonBorderThicknessProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的笔刷。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarButtonBorderBrushProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的针对轨道区的的纯色笔刷。
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarButtonBackgroundProperty;
        #endregion

        #region HorizontalScrollBar

        /// <summary>
        /// 获取或设置滚动条的高度。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarHeightProperty;

        /// <summary>
        /// 获取或设置滚动条的圆角半径。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarCornerRadiusProperty;

        /// <summary>
        /// 获取或设置滚动条的边框的粗细（厚度）。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarBorderThicknessProperty;

        /// <summary>
        /// 获取或设置滚动条的边框的笔刷。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarBorderBrushProperty;

        /// <summary>
        /// 获取或设置滚动条的背景画笔。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarBackgroundProperty;

        /// <summary>
        /// 获取或设置滚动块的外边距。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarThumbMarginProperty;

        /// <summary>
        /// 获取或设置滚动块的圆角半径。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarThumbCornerRadiusProperty;

        /// <summary>
        /// 获取或设置滚动块的背景画笔。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarThumbBackgroundProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的可视化状态。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarButtonVisibilityProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的粗细（厚度）。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarButtonBorderThicknessProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的笔刷。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarButtonBorderBrushProperty;

        /// <summary>
        /// 获取或设置滚动块的按钮的背景画笔。
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarButtonBackgroundProperty;

        #endregion

        /// <summary>
        /// 是否处理鼠标滚轮滚动
        /// </summary>
        public bool HandlesMouseWheelScrolling { get => GetHandlesMouseWheelScrolling(this); set => SetHandlesMouseWheelScrolling(this, value); }

        /// <summary>
        /// 获取一个值，该值指示是否处理鼠标滚轮滚动
        /// </summary>
        /// <param name="scrollViewer">滚动视图</param>
        /// <returns>一个值，该值指示是否处理鼠标滚轮滚动</returns>
        private static bool GetHandlesMouseWheelScrolling(ScrollViewer scrollViewer)
        {
            // A null viewer reports true, the same answer as when the reflected property cannot be
            // found, so callers fall back to treating the wheel as handled.
            if (null == scrollViewer) return true;
            // The non-public instance property is looked up on ScrollViewer by name on every call.
            // The string must match the framework member exactly, because a mismatch surfaces only
            // as the null result handled on the next line.
            var property = typeof(ScrollViewer).GetProperty("HandlesMouseWheelScrolling", BindingFlags.Instance | BindingFlags.NonPublic);
            // When the lookup finds nothing, the getter answers true instead of throwing, which
            // lets OnMouseWheel keep scrolling.
            if (null == property) return true;
            // The boxed result is unboxed directly to bool, so this relies on the reflected
            // property being declared as bool.
            return (bool)property.GetValue(scrollViewer);
        }

        /// <summary>
        /// 设置一个值，该值指示是否处理鼠标滚轮滚动
        /// </summary>
        /// <param name="scrollViewer">滚动视图</param>
        /// <param name="enable">一个值，该值指示是否处理鼠标滚轮滚动</param>
        private static void SetHandlesMouseWheelScrolling(ScrollViewer scrollViewer, bool enable)
        {
            // A null viewer is ignored, mirroring the getter's null guard.
            if (null == scrollViewer) return;
            // This is the same by-name lookup as in the getter. Both methods must use the
            // identical name and binding flags so they read and write one member.
            var property = typeof(ScrollViewer).GetProperty("HandlesMouseWheelScrolling", BindingFlags.Instance | BindingFlags.NonPublic);
            // When the property is missing, the setter does nothing. The getter then keeps
            // answering true, so OnMouseWheel scrolls whatever mode OnPreviewMouseWheel computed,
            // even Disable.
            if (null == property) return;
            // OnPreviewMouseWheel writes this on the viewer itself for every wheel event, and
            // OnMouseWheel reads it back for the same event.
            property.SetValue(scrollViewer, enable);
        }

        /// <summary>
        /// 鼠标滚轮滚动操作方式类型
        /// </summary>
        public enum MouseWheelHandlingModeType
        {
            /// <summary>
            /// 标准状态，正常滚动视图
            /// </summary>
            Normal,

            /// <summary>
            /// 只有可视状态，才滚动
            /// </summary>
            OnlyVvisible,

            /// <summary>
            /// 只有要可以滚动时，才滚动，
            /// </summary>
            OnlyScrollable,

            /// <summary>
            /// 禁用状态
            /// </summary>
            Disable,
        }

        /// <summary>
        /// 获取一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式</returns>
        public static MouseWheelHandlingModeType GetMouseWheelHandlingMode(DependencyObject d)
        {
            // The value is unboxed to the enum, so d must not be null. The result comes from
            // whatever source the property system picks, ending at the registered default of
            // Normal.
            return (MouseWheelHandlingModeType)d.GetValue(MouseWheelHandlingModeProperty);
        }

        /// <summary>
        /// 设置一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式</param>
        public static void SetMouseWheelHandlingMode(DependencyObject d, MouseWheelHandlingModeType value)
        {
            // Setting this on any FrameworkElement fires OnChangeProperty. That callback forwards
            // the mode to the first ExpansionScrollViewer under that element, provided the
            // viewer's own mode is still at its default source.
            d.SetValue(MouseWheelHandlingModeProperty, value);
        }

        /// <summary>
        /// 获取滚动条的宽度
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的宽度</returns>
        public static double GetVerticalScrollBarWidth(DependencyObject d)
        {
            // The value is unboxed as double. With no value set anywhere, this returns the system
            // vertical scroll bar width captured when the type was initialised.
            return (double)d.GetValue(VerticalScrollBarWidthProperty);
        }

        /// <summary>
        /// 设置滚动条的宽度
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的宽度</param>
        public static void SetVerticalScrollBarWidth(DependencyObject d, double value)
        {
            // A width set on a container, for example 8 on a Grid, reaches an inner viewer only
            // while that viewer's own width still comes from the registered default.
            d.SetValue(VerticalScrollBarWidthProperty, value);
        }

        /// <summary>
        /// 获取滚动条的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的圆角半径</returns>
        public static CornerRadius GetVerticalScrollBarCornerRadius(DependencyObject d)
        {
            // The registered default is default(CornerRadius), which gives square corners until a
            // value is set.
            return (CornerRadius)d.GetValue(VerticalScrollBarCornerRadiusProperty);
        }

        /// <summary>
        /// 设置滚动条的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的圆角半径</param>
        public static void SetVerticalScrollBarCornerRadius(DependencyObject d, CornerRadius value)
        {
            // Like every attached setter here, this stores the value on d and relies on the
            // registered change callback to propagate it. Nothing else is done in the setter.
            d.SetValue(VerticalScrollBarCornerRadiusProperty, value);
        }

        /// <summary>
        /// 获取滚动条的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的边框的粗细（厚度）</returns>
        public static Thickness GetVerticalScrollBarBorderThickness(DependencyObject d)
        {
            // The default is default(Thickness), so the scroll bar border has no width until a
            // thickness is supplied.
            return (Thickness)d.GetValue(VerticalScrollBarBorderThicknessProperty);
        }

        /// <summary>
        /// 设置滚动条的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的边框的粗细（厚度）</param>
        public static void SetVerticalScrollBarBorderThickness(DependencyObject d, Thickness value)
        {
            d.SetValue(VerticalScrollBarBorderThicknessProperty, value);
        }

        /// <summary>
        /// 获取滚动条的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的边框的笔刷</returns>
        public static Brush GetVerticalScrollBarBorderBrush(DependencyObject d)
        {
            // The default is one brush instance created in the static constructor and shared by
            // every element that has no own value.
            return (Brush)d.GetValue(VerticalScrollBarBorderBrushProperty);
        }

        /// <summary>
        /// 设置滚动条的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的边框的笔刷</param>
        public static void SetVerticalScrollBarBorderBrush(DependencyObject d, Brush value)
        {
            d.SetValue(VerticalScrollBarBorderBrushProperty, value);
        }

        /// <summary>
        /// 获取滚动条的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的针对轨道区的的纯色笔刷</returns>
        public static Brush GetVerticalScrollBarBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(VerticalScrollBarBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动条的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的针对轨道区的的纯色笔刷</param>
        public static void SetVerticalScrollBarBackground(DependencyObject d, Brush value)
        {
            d.SetValue(VerticalScrollBarBackgroundProperty, value);
        }

        /// <summary>
        /// 获取滚动块的外边距
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的外边距</returns>
        public static Thickness GetVerticalScrollBarThumbMargin(DependencyObject d)
        {
            // The thumb margin defaults to default(Thickness), meaning no space around the thumb.
            return (Thickness)d.GetValue(VerticalScrollBarThumbMarginProperty);
        }

        /// <summary>
        /// 设置滚动块的外边距
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的外边距</param>
        public static void SetVerticalScrollBarThumbMargin(DependencyObject d, Thickness value)
        {
            d.SetValue(VerticalScrollBarThumbMarginProperty, value);
        }

        /// <summary>
        /// 获取滚动块的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的圆角半径</returns>
        public static CornerRadius GetVerticalScrollBarThumbCornerRadius(DependencyObject d)
        {
            return (CornerRadius)d.GetValue(VerticalScrollBarThumbCornerRadiusProperty);
        }

        /// <summary>
        /// 设置滚动块的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的圆角半径</param>
        public static void SetVerticalScrollBarThumbCornerRadius(DependencyObject d, CornerRadius value)
        {
            d.SetValue(VerticalScrollBarThumbCornerRadiusProperty, value);
        }

        /// <summary>
        /// 获取滚动块的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的背景画笔</returns>
        public static Brush GetVerticalScrollBarThumbBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(VerticalScrollBarThumbBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动块的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的背景画笔</param>
        public static void SetVerticalScrollBarThumbBackground(DependencyObject d, Brush value)
        {
            d.SetValue(VerticalScrollBarThumbBackgroundProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的可视化状态
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的可视化状态</returns>
        public static Visibility GetVerticalScrollBarButtonVisibility(DependencyObject d)
        {
            // This is unboxed as Visibility and defaults to Visible, so the scroll buttons show
            // until hidden or collapsed.
            return (Visibility)d.GetValue(VerticalScrollBarButtonVisibilityProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的可视化状态
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的可视化状态</param>
        public static void SetVerticalScrollBarButtonVisibility(DependencyObject d, Visibility value)
        {
            // Collapsed set on an ancestor is copied only into a viewer whose button visibility is
            // still at its default source. A viewer with its own local Visible keeps it.
            d.SetValue(VerticalScrollBarButtonVisibilityProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的边框的粗细（厚度）。
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的边框的粗细（厚度）</returns>
        public static Thickness GetVerticalScrollBarButtonBorderThickness(DependencyObject d)
        {
            return (Thickness)d.GetValue(VerticalScrollBarButtonBorderThicknessProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的边框的粗细（厚度）</param>
        public static void SetVerticalScrollBarButtonBorderThickness(DependencyObject d, Thickness value)
        {
            d.SetValue(VerticalScrollBarButtonBorderThicknessProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的边框的笔刷</returns>
        public static Brush GetVerticalScrollBarButtonBorderBrush(DependencyObject d)
        {
            return (Brush)d.GetValue(VerticalScrollBarButtonBorderBrushProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的边框的笔刷</param>
        public static void SetVerticalScrollBarButtonBorderBrush(DependencyObject d, Brush value)
        {
            d.SetValue(VerticalScrollBarButtonBorderBrushProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的针对轨道区的的纯色笔刷</returns>
        public static Brush GetVerticalScrollBarButtonBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(VerticalScrollBarButtonBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的针对轨道区的的纯色笔刷</param>
        public static void SetVerticalScrollBarButtonBackground(DependencyObject d, Brush value)
        {
            d.SetValue(VerticalScrollBarButtonBackgroundProperty, value);
        }

        /// <summary>
        /// 获取滚动条的高度
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的高度</returns>
        public static double GetHorizontalScrollBarHeight(DependencyObject d)
        {
            // The counterpart of the vertical width getter. It defaults to the system horizontal
            // scroll bar height read when the type was initialised.
            return (double)d.GetValue(HorizontalScrollBarHeightProperty);
        }

        /// <summary>
        /// 设置滚动条的高度
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的高度</param>
        public static void SetHorizontalScrollBarHeight(DependencyObject d, double value)
        {
            // Setting this on a container takes effect in the inner viewer at once if the
            // container is loaded. Otherwise it takes effect when the container's Loaded event
            // fires.
            d.SetValue(HorizontalScrollBarHeightProperty, value);
        }

        /// <summary>
        /// 获取滚动条的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的圆角半径</returns>
        public static CornerRadius GetHorizontalScrollBarCornerRadius(DependencyObject d)
        {
            return (CornerRadius)d.GetValue(HorizontalScrollBarCornerRadiusProperty);
        }

        /// <summary>
        /// 设置滚动条的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的圆角半径</param>
        public static void SetHorizontalScrollBarCornerRadius(DependencyObject d, CornerRadius value)
        {
            d.SetValue(HorizontalScrollBarCornerRadiusProperty, value);
        }

        /// <summary>
        /// 获取滚动条的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的边框的粗细（厚度）</returns>
        public static Thickness GetHorizontalScrollBarBorderThickness(DependencyObject d)
        {
            return (Thickness)d.GetValue(HorizontalScrollBarBorderThicknessProperty);
        }

        /// <summary>
        /// 设置滚动条的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的边框的粗细（厚度）</param>
        public static void SetHorizontalScrollBarBorderThickness(DependencyObject d, Thickness value)
        {
            d.SetValue(HorizontalScrollBarBorderThicknessProperty, value);
        }

        /// <summary>
        /// 获取滚动条的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的边框的笔刷</returns>
        public static Brush GetHorizontalScrollBarBorderBrush(DependencyObject d)
        {
            return (Brush)d.GetValue(HorizontalScrollBarBorderBrushProperty);
        }

        /// <summary>
        /// 设置滚动条的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的边框的笔刷</param>
        public static void SetHorizontalScrollBarBorderBrush(DependencyObject d, Brush value)
        {
            d.SetValue(HorizontalScrollBarBorderBrushProperty, value);
        }

        /// <summary>
        /// 获取滚动条的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动条的背景画笔</returns>
        public static Brush GetHorizontalScrollBarBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(HorizontalScrollBarBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动条的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动条的背景画笔</param>
        public static void SetHorizontalScrollBarBackground(DependencyObject d, Brush value)
        {
            d.SetValue(HorizontalScrollBarBackgroundProperty, value);
        }

        /// <summary>
        /// 获取滚动块的外边距
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的外边距</returns>
        public static Thickness GetHorizontalScrollBarThumbMargin(DependencyObject d)
        {
            return (Thickness)d.GetValue(HorizontalScrollBarThumbMarginProperty);
        }

        /// <summary>
        /// 设置滚动块的外边距
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的外边距</param>
        public static void SetHorizontalScrollBarThumbMargin(DependencyObject d, Thickness value)
        {
            d.SetValue(HorizontalScrollBarThumbMarginProperty, value);
        }

        /// <summary>
        /// 获取滚动块的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的圆角半径</returns>
        public static CornerRadius GetHorizontalScrollBarThumbCornerRadius(DependencyObject d)
        {
            // The thumb corner radius is kept separately from the bar's own corner radius, so the
            // two can differ. Both default to square corners.
            return (CornerRadius)d.GetValue(HorizontalScrollBarThumbCornerRadiusProperty);
        }

        /// <summary>
        /// 设置滚动块的圆角半径
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的圆角半径</param>
        public static void SetHorizontalScrollBarThumbCornerRadius(DependencyObject d, CornerRadius value)
        {
            d.SetValue(HorizontalScrollBarThumbCornerRadiusProperty, value);
        }

        /// <summary>
        /// 获取滚动块的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的背景画笔</returns>
        public static Brush GetHorizontalScrollBarThumbBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(HorizontalScrollBarThumbBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动块的背景画笔
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的背景画笔</param>
        public static void SetHorizontalScrollBarThumbBackground(DependencyObject d, Brush value)
        {
            d.SetValue(HorizontalScrollBarThumbBackgroundProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的可视化状态
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的可视化状态</returns>
        public static Visibility GetHorizontalScrollBarButtonVisibility(DependencyObject d)
        {
            // This mirrors the vertical button visibility and is forwarded independently, so one
            // bar's buttons can be hidden while the other's stay.
            return (Visibility)d.GetValue(HorizontalScrollBarButtonVisibilityProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的可视化状态
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的可视化状态</param>
        public static void SetHorizontalScrollBarButtonVisibility(DependencyObject d, Visibility value)
        {
            d.SetValue(HorizontalScrollBarButtonVisibilityProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的边框的粗细（厚度）。
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的边框的粗细（厚度）</returns>
        public static Thickness GetHorizontalScrollBarButtonBorderThickness(DependencyObject d)
        {
            return (Thickness)d.GetValue(HorizontalScrollBarButtonBorderThicknessProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的边框的粗细（厚度）
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的边框的粗细（厚度）</param>
        public static void SetHorizontalScrollBarButtonBorderThickness(DependencyObject d, Thickness value)
        {
            d.SetValue(HorizontalScrollBarButtonBorderThicknessProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的边框的笔刷</returns>
        public static Brush GetHorizontalScrollBarButtonBorderBrush(DependencyObject d)
        {
            return (Brush)d.GetValue(HorizontalScrollBarButtonBorderBrushProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的边框的笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的边框的笔刷</param>
        public static void SetHorizontalScrollBarButtonBorderBrush(DependencyObject d, Brush value)
        {
            d.SetValue(HorizontalScrollBarButtonBorderBrushProperty, value);
        }

        /// <summary>
        /// 获取滚动块的按钮的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <returns>滚动块的按钮的针对轨道区的的纯色笔刷</returns>
        public static Brush GetHorizontalScrollBarButtonBackground(DependencyObject d)
        {
            return (Brush)d.GetValue(HorizontalScrollBarButtonBackgroundProperty);
        }

        /// <summary>
        /// 设置滚动块的按钮的针对轨道区的的纯色笔刷
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="value">滚动块的按钮的针对轨道区的的纯色笔刷</param>
        public static void SetHorizontalScrollBarButtonBackground(DependencyObject d, Brush value)
        {
            // This is the last of the twenty-five attached setters. UpdateProperty has one
            // matching block for each of them.
            d.SetValue(HorizontalScrollBarButtonBackgroundProperty, value);
        }

        #endregion

        /// <summary>
        /// Assigns all the static DependencyProperty fields. The static constructor runs before any
        /// accessor of the class can read them. Each attached registration passes the same
        /// OnChangeProperty callback, which tells the properties apart only by e.Property.Name.
        /// </summary>
        static ExpansionScrollViewer()
        {
            // This is the only property registered as an ordinary, non-attached dependency
            // property, and it has no change callback. UpdateProperty therefore never copies it,
            // and it affects only the viewer it is set on.
            CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(CornerRadius)));

            #region ExpansionScrollViewer
            // Attached registration lets XAML set the mode on any element. The name passed must
            // equal the CLR property name, because UpdateProperty compares e.Property.Name against
            // nameof values to pick the block to run.
            MouseWheelHandlingModeProperty = DependencyProperty.RegisterAttached(nameof(MouseWheelHandlingMode), typeof(MouseWheelHandlingModeType), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(MouseWheelHandlingModeType.Normal, OnChangeProperty));
            #endregion

            #region VerticalScrollBar
            // SystemParameters.VerticalScrollBarWidth is read once here. The default therefore
            // stays at the value current when the type was first initialised, even if the system
            // setting changes later.
            VerticalScrollBarWidthProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarWidth), typeof(double), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(SystemParameters.VerticalScrollBarWidth, OnChangeProperty));

            // The bar's corner radius defaults to square corners and shares the common callback
            // like every other attached property here.
            VerticalScrollBarCornerRadiusProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarCornerRadius), typeof(CornerRadius), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(CornerRadius), OnChangeProperty));

            VerticalScrollBarBorderThicknessProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarBorderThickness), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            // Each default brush is a single instance created in this constructor and used as the
            // default by every element of the type that does not provide its own.
            VerticalScrollBarBorderBrushProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarBorderBrush), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            // The track background uses the same default colour as the border brush, so by default
            // the border does not stand apart from the track.
            VerticalScrollBarBackgroundProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            VerticalScrollBarThumbMarginProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarThumbMargin), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            VerticalScrollBarThumbCornerRadiusProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarThumbCornerRadius), typeof(CornerRadius), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(CornerRadius), OnChangeProperty));

            // The thumb's default brush uses a different colour from the track and border
            // defaults.
            VerticalScrollBarThumbBackgroundProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarThumbBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 205, 205, 205)), OnChangeProperty));

            // The buttons default to Visible for both scroll bars; see the horizontal registration
            // below.
            VerticalScrollBarButtonVisibilityProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarButtonVisibility), typeof(Visibility), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(Visibility.Visible, OnChangeProperty));

            VerticalScrollBarButtonBorderThicknessProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarButtonBorderThickness), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            VerticalScrollBarButtonBorderBrushProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarButtonBorderBrush), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            // The button background default matches the track and border defaults.
            VerticalScrollBarButtonBackgroundProperty = DependencyProperty.RegisterAttached(nameof(VerticalScrollBarButtonBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));
            #endregion

            #region HorizontalScrollBar
            // SystemParameters.HorizontalScrollBarHeight is read once at type initialisation, just
            // like the vertical width.
            HorizontalScrollBarHeightProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarHeight), typeof(double), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(SystemParameters.HorizontalScrollBarHeight, OnChangeProperty));

            HorizontalScrollBarCornerRadiusProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarCornerRadius), typeof(CornerRadius), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(CornerRadius), OnChangeProperty));

            HorizontalScrollBarBorderThicknessProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarBorderThickness), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            HorizontalScrollBarBorderBrushProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarBorderBrush), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            HorizontalScrollBarBackgroundProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            HorizontalScrollBarThumbMarginProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarThumbMargin), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            HorizontalScrollBarThumbCornerRadiusProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarThumbCornerRadius), typeof(CornerRadius), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(CornerRadius), OnChangeProperty));

            // The horizontal thumb default matches the vertical thumb default, so both bars look
            // alike until styled.
            HorizontalScrollBarThumbBackgroundProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarThumbBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 205, 205, 205)), OnChangeProperty));

            HorizontalScrollBarButtonVisibilityProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarButtonVisibility), typeof(Visibility), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(Visibility.Visible, OnChangeProperty));

            HorizontalScrollBarButtonBorderThicknessProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarButtonBorderThickness), typeof(Thickness), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(default(Thickness), OnChangeProperty));

            HorizontalScrollBarButtonBorderBrushProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarButtonBorderBrush), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));

            HorizontalScrollBarButtonBackgroundProperty = DependencyProperty.RegisterAttached(nameof(HorizontalScrollBarButtonBackground), typeof(Brush), typeof(ExpansionScrollViewer)
                , new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 240, 240, 240)), OnChangeProperty));
            #endregion

            // Overriding the default style key makes WPF look up the theme style keyed by
            // ExpansionScrollViewer instead of ScrollViewer's. The template that consumes these
            // properties comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpansionScrollViewer), new FrameworkPropertyMetadata(typeof(ExpansionScrollViewer)));
        }

        #region Fields

        /// <summary>
        /// 获取或设置滚动视图的圆角半径。
        /// </summary>
        public CornerRadius CornerRadius
        {
            // This is an ordinary instance getter. Unlike the other instance properties, it does
            // not route through a static accessor.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            // Setting this has no side effect beyond storing the value, because its registration
            // has no callback.
            set { SetValue(CornerRadiusProperty, value); }
        }

        #region ExpansionScrollViewer

        /// <summary>
        /// 获取或设置一个值，该值指示的是当鼠标滑轮滚动时，滚动视图中的内容的处理模式。
        /// </summary>
        public MouseWheelHandlingModeType MouseWheelHandlingMode { get => GetMouseWheelHandlingMode(this); set => SetMouseWheelHandlingMode(this, value); }

        #endregion

        #region VerticalScrollBar

        /// <summary>
        /// 获取或设置滚动条的宽度
        /// </summary>
        public double VerticalScrollBarWidth { get => GetVerticalScrollBarWidth(this); set => SetVerticalScrollBarWidth(this, value); }

        /// <summary>
        /// 获取或设置滚动条的圆角半径
        /// </summary>
        public CornerRadius VerticalScrollBarCornerRadius { get => GetVerticalScrollBarCornerRadius(this); set => SetVerticalScrollBarCornerRadius(this, value); }

        /// <summary>
        /// 获取或设置滚动条的边框的粗细（厚度）
        /// </summary>
        public Thickness VerticalScrollBarBorderThickness { get => GetVerticalScrollBarBorderThickness(this); set => SetVerticalScrollBarBorderThickness(this, value); }

        /// <summary>
        /// 获取或设置滚动条的边框的笔刷
        /// </summary>
        public Brush VerticalScrollBarBorderBrush { get => GetVerticalScrollBarBorderBrush(this); set => SetVerticalScrollBarBorderBrush(this, value); }

        /// <summary>
        /// 获取或设置滚动条的针对轨道区的的纯色笔刷
        /// </summary>
        public Brush VerticalScrollBarBackground { get => GetVerticalScrollBarBackground(this); set => SetVerticalScrollBarBackground(this, value); }

        /// <summary>
        /// 获取或设置滚动块的外边距
        /// </summary>
        public Thickness VerticalScrollBarThumbMargin { get => GetVerticalScrollBarThumbMargin(this); set => SetVerticalScrollBarThumbMargin(this, value); }

        /// <summary>
        /// 获取或设置滚动块的圆角半径
        /// </summary>
        public CornerRadius VerticalScrollBarThumbCornerRadius { get => GetVerticalScrollBarThumbCornerRadius(this); set => SetVerticalScrollBarThumbCornerRadius(this, value); }

        /// <summary>
        /// 获取或设置滚动块的背景画笔
        /// </summary>
        public Brush VerticalScrollBarThumbBackground { get => GetVerticalScrollBarThumbBackground(this); set => SetVerticalScrollBarThumbBackground(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的可视化状态
        /// </summary>
        public Visibility VerticalScrollBarButtonVisibility { get => GetVerticalScrollBarButtonVisibility(this); set => SetVerticalScrollBarButtonVisibility(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的粗细（厚度）
        /// </summary>
        public Thickness VerticalScrollBarButtonBorderThickness { get => GetVerticalScrollBarButtonBorderThickness(this); set => SetVerticalScrollBarButtonBorderThickness(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的笔刷
        /// </summary>
        public Brush VerticalScrollBarButtonBorderBrush { get => GetVerticalScrollBarButtonBorderBrush(this); set => SetVerticalScrollBarButtonBorderBrush(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的针对轨道区的的纯色笔刷
        /// </summary>
        public Brush VerticalScrollBarButtonBackground { get => GetVerticalScrollBarButtonBackground(this); set => SetVerticalScrollBarButtonBackground(this, value); }

        #endregion

        #region HorizontalScrollBar

        /// <summary>
        /// 获取或设置滚动条的高度
        /// </summary>
        public double HorizontalScrollBarHeight { get => GetHorizontalScrollBarHeight(this); set => SetHorizontalScrollBarHeight(this, value); }

        /// <summary>
        /// 获取或设置滚动条的圆角半径
        /// </summary>
        public CornerRadius HorizontalScrollBarCornerRadius { get => GetHorizontalScrollBarCornerRadius(this); set => SetHorizontalScrollBarCornerRadius(this, value); }

        /// <summary>
        /// 获取或设置滚动条的边框的粗细（厚度）
        /// </summary>
        public Thickness HorizontalScrollBarBorderThickness { get => GetHorizontalScrollBarBorderThickness(this); set => SetHorizontalScrollBarBorderThickness(this, value); }

        /// <summary>
        /// 获取或设置滚动条的边框的笔刷
        /// </summary>
        public Brush HorizontalScrollBarBorderBrush { get => GetHorizontalScrollBarBorderBrush(this); set => SetHorizontalScrollBarBorderBrush(this, value); }

        /// <summary>
        /// 获取或设置滚动条的背景画笔
        /// </summary>
        public Brush HorizontalScrollBarBackground { get => GetHorizontalScrollBarBackground(this); set => SetHorizontalScrollBarBackground(this, value); }

        /// <summary>
        /// 获取或设置滚动块的外边距
        /// </summary>
        public Thickness HorizontalScrollBarThumbMargin { get => GetHorizontalScrollBarThumbMargin(this); set => SetHorizontalScrollBarThumbMargin(this, value); }

        /// <summary>
        /// 获取或设置滚动块的圆角半径
        /// </summary>
        public CornerRadius HorizontalScrollBarThumbCornerRadius { get => GetHorizontalScrollBarThumbCornerRadius(this); set => SetHorizontalScrollBarThumbCornerRadius(this, value); }

        /// <summary>
        /// 获取或设置滚动块的背景画笔
        /// </summary>
        public Brush HorizontalScrollBarThumbBackground { get => GetHorizontalScrollBarThumbBackground(this); set => SetHorizontalScrollBarThumbBackground(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的可视化状态
        /// </summary>
        public Visibility HorizontalScrollBarButtonVisibility { get => GetHorizontalScrollBarButtonVisibility(this); set => SetHorizontalScrollBarButtonVisibility(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的粗细（厚度）
        /// </summary>
        public Thickness HorizontalScrollBarButtonBorderThickness { get => GetHorizontalScrollBarButtonBorderThickness(this); set => SetHorizontalScrollBarButtonBorderThickness(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的边框的笔刷
        /// </summary>
        public Brush HorizontalScrollBarButtonBorderBrush { get => GetHorizontalScrollBarButtonBorderBrush(this); set => SetHorizontalScrollBarButtonBorderBrush(this, value); }

        /// <summary>
        /// 获取或设置滚动块的按钮的背景画笔
        /// </summary>
        public Brush HorizontalScrollBarButtonBackground { get => GetHorizontalScrollBarButtonBackground(this); set => SetHorizontalScrollBarButtonBackground(this, value); }

        #endregion

        #endregion

        /// <summary>
        /// 判断指定的依赖属性的值是否为默认值
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="p">依赖属性</param>
        /// <returns>一个值，该值指示的是指定的依赖属性的值是否为默认值</returns>
        private static bool IsDefaultProperty(DependencyObject d, DependencyProperty p)
        {
            // Returns true only when the base value comes from the registered default, not from a
            // local value, style, template, inheritance or binding. For example, a viewer whose
            // VerticalScrollBarWidth is set in XAML has BaseValueSource Local, so this returns
            // false. SetCurrentValue changes the effective value but not the base source, so a
            // viewer that already received a copy still passes this test and keeps following its
            // ancestor.
            return BaseValueSource.Default == DependencyPropertyHelper.GetValueSource(d, p).BaseValueSource;
        }

        /// <summary>
        /// 更新属性值
        /// </summary>
        /// <param name="frameworkElement">框架元素</param>
        /// <param name="propertyName">属性名称，如果该参数为 null，则遍历全部属性</param>
        /// <returns>一个值，该值指示是否找到了更新目标对象</returns>
        private static bool UpdateProperty(FrameworkElement frameworkElement, string propertyName = null)
        {
            #region 获取更新目标对象

            //如果是 ExpansionScrollViewer 类型，则直接转换使用
            if (!(frameworkElement is ExpansionScrollViewer scrollViewer))
            {
                //如果不是 ExpansionScrollViewer 类型，则在其可视化后代中查找第一个 ExpansionScrollViewer 类型
                scrollViewer = WpfControlHelper.FindVisualChild<ExpansionScrollViewer>(frameworkElement);
                // When no viewer is found under the element, nothing is updated and the method
                // returns false without forcing a layout pass.
                if (null == scrollViewer)
                {
                    // Returning here also skips UpdateLayout, so an element with no nested viewer
                    // costs only the search.
                    return false;
                }
            }

            #endregion

            // A null or empty name means the Loaded path, which runs every block below. Otherwise
            // only the block whose nameof equals e.Property.Name runs. For example, setting
            // VerticalScrollBarWidth on a ListBox passes "VerticalScrollBarWidth", so only the
            // width block copies.
            if (string.IsNullOrEmpty(propertyName) || nameof(MouseWheelHandlingMode) == propertyName)
            {
                // Skips the copy when the viewer has its own mode from a local value, style or
                // binding. A mode set directly on the viewer therefore wins over one set on an
                // ancestor.
                if (IsDefaultProperty(scrollViewer, MouseWheelHandlingModeProperty))
                {
                    // Reads the value from the element the property was set on and writes it with
                    // SetCurrentValue, which changes the effective value without removing bindings
                    // or styles on the viewer. When frameworkElement is the viewer itself, this
                    // writes its own value back. Because the value is equal, no further change
                    // callback is raised.
                    scrollViewer.SetCurrentValue(MouseWheelHandlingModeProperty, GetMouseWheelHandlingMode(frameworkElement));
                }
            }

            // Each block below follows the same pattern as the mode block: match the name, check
            // the default source, then copy the value from frameworkElement into the viewer.
            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarWidth) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarWidthProperty))
                {
                    // For example, a Grid with VerticalScrollBarWidth 8 holding a viewer with no
                    // width of its own gives the viewer 8. A viewer with a local width of 12 keeps
                    // 12.
                    scrollViewer.SetCurrentValue(VerticalScrollBarWidthProperty, GetVerticalScrollBarWidth(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarCornerRadius) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarCornerRadiusProperty))
                {
                    // The CornerRadius value type is copied whole, so all four corner values come
                    // from the ancestor together.
                    scrollViewer.SetCurrentValue(VerticalScrollBarCornerRadiusProperty, GetVerticalScrollBarCornerRadius(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarBorderThickness) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarBorderThicknessProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarBorderThicknessProperty, GetVerticalScrollBarBorderThickness(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarBorderBrush) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarBorderBrushProperty))
                {
                    // The brush object read from the ancestor is the one stored on the viewer. A
                    // viewer with its own border brush from a style keeps that brush.
                    scrollViewer.SetCurrentValue(VerticalScrollBarBorderBrushProperty, GetVerticalScrollBarBorderBrush(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarBackgroundProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarBackgroundProperty, GetVerticalScrollBarBackground(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarThumbMargin) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarThumbMarginProperty))
                {
                    // The thumb margin is copied only for the vertical bar here. The horizontal
                    // margin has its own block, so each bar can be given a separate margin.
                    scrollViewer.SetCurrentValue(VerticalScrollBarThumbMarginProperty, GetVerticalScrollBarThumbMargin(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarThumbCornerRadius) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarThumbCornerRadiusProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarThumbCornerRadiusProperty, GetVerticalScrollBarThumbCornerRadius(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarThumbBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarThumbBackgroundProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarThumbBackgroundProperty, GetVerticalScrollBarThumbBackground(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarButtonVisibility) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarButtonVisibilityProperty))
                {
                    // For example, Collapsed set on a container replaces a viewer's default
                    // Visible, and the template then hides the vertical buttons.
                    scrollViewer.SetCurrentValue(VerticalScrollBarButtonVisibilityProperty, GetVerticalScrollBarButtonVisibility(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarButtonBorderThickness) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarButtonBorderThicknessProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarButtonBorderThicknessProperty, GetVerticalScrollBarButtonBorderThickness(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarButtonBorderBrush) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarButtonBorderBrushProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarButtonBorderBrushProperty, GetVerticalScrollBarButtonBorderBrush(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(VerticalScrollBarButtonBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, VerticalScrollBarButtonBackgroundProperty))
                {
                    scrollViewer.SetCurrentValue(VerticalScrollBarButtonBackgroundProperty, GetVerticalScrollBarButtonBackground(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarHeight) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarHeightProperty))
                {
                    // This mirrors the vertical width block. A height of 6 on a container gives a
                    // default-height viewer inside a height of 6.
                    scrollViewer.SetCurrentValue(HorizontalScrollBarHeightProperty, GetHorizontalScrollBarHeight(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarCornerRadius) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarCornerRadiusProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarCornerRadiusProperty, GetHorizontalScrollBarCornerRadius(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarBorderThickness) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarBorderThicknessProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarBorderThicknessProperty, GetHorizontalScrollBarBorderThickness(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarBorderBrush) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarBorderBrushProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarBorderBrushProperty, GetHorizontalScrollBarBorderBrush(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarBackgroundProperty))
                {
                    // Even on the Loaded path, which copies every value, each property is checked
                    // separately. One viewer can therefore take some values from its ancestor and
                    // keep its own for others.
                    scrollViewer.SetCurrentValue(HorizontalScrollBarBackgroundProperty, GetHorizontalScrollBarBackground(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarThumbMargin) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarThumbMarginProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarThumbMarginProperty, GetHorizontalScrollBarThumbMargin(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarThumbCornerRadius) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarThumbCornerRadiusProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarThumbCornerRadiusProperty, GetHorizontalScrollBarThumbCornerRadius(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarThumbBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarThumbBackgroundProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarThumbBackgroundProperty, GetHorizontalScrollBarThumbBackground(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarButtonVisibility) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarButtonVisibilityProperty))
                {
                    // For example, Hidden set on a container reaches the viewer only if the
                    // viewer's horizontal button visibility still comes from the default.
                    scrollViewer.SetCurrentValue(HorizontalScrollBarButtonVisibilityProperty, GetHorizontalScrollBarButtonVisibility(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarButtonBorderThickness) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarButtonBorderThicknessProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarButtonBorderThicknessProperty, GetHorizontalScrollBarButtonBorderThickness(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarButtonBorderBrush) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarButtonBorderBrushProperty))
                {
                    scrollViewer.SetCurrentValue(HorizontalScrollBarButtonBorderBrushProperty, GetHorizontalScrollBarButtonBorderBrush(frameworkElement));
                }
            }

            if (string.IsNullOrEmpty(propertyName) || nameof(HorizontalScrollBarButtonBackground) == propertyName)
            {
                if (IsDefaultProperty(scrollViewer, HorizontalScrollBarButtonBackgroundProperty))
                {
                    // This is the last of the twenty-five blocks. A name that matches none of
                    // them, which includes CornerRadius, copies nothing but still reaches the
                    // layout pass.
                    scrollViewer.SetCurrentValue(HorizontalScrollBarButtonBackgroundProperty, GetHorizontalScrollBarButtonBackground(frameworkElement));
                }
            }

            //强制更新布局
            scrollViewer.UpdateLayout();

            // This is reached whether or not any block copied a value. True only means that a
            // target viewer was found.
            return true;
        }

        /// <summary>
        /// Handles elements whose attached values changed before they were loaded. By then the
        /// element's visual tree exists, so the search for a nested viewer can succeed. The handler
        /// is never detached, so each later Loaded event, for example after the element is re-added
        /// to a tree, repeats the full copy.
        /// </summary>
        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Only FrameworkElement senders are handled, which is always the case for handlers
            // attached in OnChangeProperty.
            if (sender is FrameworkElement frameworkElement)
            {
                // With no name given, every attached value is copied in one pass. This covers any
                // number of changes made before loading.
                UpdateProperty(frameworkElement);
            }
        }

        /// <summary>
        /// 当属性值发生修改后调用了回调方法
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">属性值改变后参数</param>
        private static void OnChangeProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements take part. An attached value set on any other
            // DependencyObject is stored but never forwarded.
            if (d is FrameworkElement frameworkElement)
            {
                // A loaded element is updated at once, but only for the property that just
                // changed.
                if (frameworkElement.IsLoaded)
                {
                    // The registered property name selects the single matching block in
                    // UpdateProperty.
                    UpdateProperty(frameworkElement, e.Property.Name);
                }
                else
                {
                    // Removing the handler before adding it keeps at most one subscription from
                    // this class, however many properties change before loading. For example, five
                    // attached setters in XAML on one element still lead to a single full update.
                    frameworkElement.Loaded -= FrameworkElement_Loaded;
                    // The deferred update then copies every attached value, not just the last one
                    // that changed.
                    frameworkElement.Loaded += FrameworkElement_Loaded;
                }
            }
        }

        #region Override

        /// <summary>
        /// Runs before OnMouseWheel and only decides whether this wheel notch should scroll. The
        /// result goes into the reflected flag that OnMouseWheel reads for the same event.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Starts at true, so a mode value outside the enum falls through the default case and
            // scrolls.
            var hHandlesMouseWheelScrolling = true;
            switch (MouseWheelHandlingMode)
            {
                // Normal always scrolls, whatever the offsets or scroll bar visibility.
                case MouseWheelHandlingModeType.Normal:
                    hHandlesMouseWheelScrolling = true;
                    break;
                // Holding either Shift key means horizontal scrolling, matching OnMouseWheel, so
                // the horizontal bar's computed visibility decides. Otherwise the vertical bar
                // decides. Hidden and Collapsed both count as not visible.
                case MouseWheelHandlingModeType.OnlyVvisible:
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // For example, with content narrower than the viewer the horizontal bar is
                        // not Visible, so a Shift+wheel is left unhandled.
                        hHandlesMouseWheelScrolling = ComputedHorizontalScrollBarVisibility == Visibility.Visible;
                    }
                    else
                    {
                        // Without Shift, a viewer whose vertical bar is not Visible passes the
                        // wheel on to its ancestors.
                        hHandlesMouseWheelScrolling = ComputedVerticalScrollBarVisibility == Visibility.Visible;
                    }
                    break;
                // Scrolls only when there is room in the wheel's direction. At an end the event
                // stays unhandled and can reach an outer scrollable ancestor.
                case MouseWheelHandlingModeType.OnlyScrollable:
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // A negative delta moves right in OnMouseWheel, so it needs space before
                        // the end. HorizontalOffset 150 with ScrollableWidth 200 scrolls, but 200
                        // with 200 does not.
                        if (e.Delta < 0)
                        {
                            hHandlesMouseWheelScrolling = HorizontalOffset < ScrollableWidth;
                        }
                        else
                        {
                            // A positive or zero delta moves left, which needs an offset above 0.
                            // At offset 0 the wheel is passed on.
                            hHandlesMouseWheelScrolling = HorizontalOffset > 0d;
                        }
                    }
                    else
                    {
                        // The same test without Shift, applied to vertical offsets.
                        if (e.Delta < 0)
                        {
                            // For example, VerticalOffset 480 with ScrollableHeight 480 and Delta
                            // -120 gives false, so at the bottom the wheel is not consumed here.
                            hHandlesMouseWheelScrolling = VerticalOffset < ScrollableHeight;
                        }
                        else
                        {
                            // Delta 0 takes this branch as well, matching OnMouseWheel, which
                            // treats it as upward. At VerticalOffset 0 it is not handled.
                            hHandlesMouseWheelScrolling = VerticalOffset > 0d;
                        }
                    }
                    break;
                // Disable never scrolls. OnMouseWheel then leaves every wheel event unhandled, so
                // ancestors receive it.
                case MouseWheelHandlingModeType.Disable:
                    hHandlesMouseWheelScrolling = false;
                    break;
                // An undefined enum value keeps the initial true.
                default:
                    break;
            }
            // This is written on every wheel event, so the decision from one notch never carries
            // over to the next.
            HandlesMouseWheelScrolling = hHandlesMouseWheelScrolling;
        }

        /// <summary>
        /// Handles the wheel directly instead of through ScrollViewer's base handling. It checks
        /// the flag set in the preview, then scrolls one wheel step through ScrollInfo, in the
        /// direction given by the Shift keys and the sign of Delta.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // An event already handled lower in the tree, for example by an inner viewer, is
            // ignored, so one notch scrolls only one viewer.
            if (e.Handled) return;
            // When the preview decided not to scroll, the event stays unhandled and keeps bubbling
            // to ancestors.
            if (!HandlesMouseWheelScrolling) return;
            // When ScrollInfo is null, nothing scrolls, but the event is still marked handled at
            // the end.
            if (null != ScrollInfo)
            {
                // Holding either Shift key turns the wheel into horizontal scrolling. The key
                // state is read again here, just as in the preview, so both decisions agree.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (e.Delta < 0)
                    {
                        // A negative delta, from the wheel turned toward the user, scrolls right.
                        ScrollInfo.MouseWheelRight();
                    }
                    else
                    {
                        // A positive delta scrolls left, and so does a zero delta.
                        ScrollInfo.MouseWheelLeft();
                    }
                }
                else
                {
                    if (e.Delta < 0)
                    {
                        // Without Shift, a negative delta scrolls down by one wheel step.
                        ScrollInfo.MouseWheelDown();
                    }
                    else
                    {
                        // A positive or zero delta scrolls up.
                        ScrollInfo.MouseWheelUp();
                    }
                }
            }
            // Marking the event handled stops ancestors from also scrolling on the same notch.
            e.Handled = true;
        }

        #endregion
    }
}
