/*
 * Builds and drives one OxyPlot scatter chart held in TargetModel. CreateModelBase swaps in a
 * styled model that carries a legend, and ClearModelBase swaps in a bare one. Callers then build
 * axes with CreateAxisLine or CreateAxisLog and series with CreateSeriesScatter, attach them with
 * AddAxis and AddSeris, fill points through the RegistPlots overloads or AddPlot, and redraw with
 * Disp. The range helpers treat axis index 0 as the Y range, axis index 1 as the X range, and
 * series 0 as a scatter series, so the order in which axes are added matters. CreateController and
 * CreateEmptyController build the input bindings for a view showing this model.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Unless a method takes a model argument, it reads or changes the current TargetModel.
    /// Replacing that model drops every axis, series and legend that was attached before.
    /// </summary>
    public class CChartPartsCreator
    {
        /// <summary>
        /// Chooses how CreateController binds left drag and the mouse wheel: OxyPlot's stock zoom
        /// commands, or the DS.Helper manipulators that receive the plot area's height/width ratio
        /// or a wheel step.
        /// </summary>
        public enum E_SW_ZOOM_TYPE
        {
            /// <summary>
            /// Left drag zooms a rectangle and the wheel uses ZoomWheel.
            /// </summary>
            E_ZOOM_DEFALT,
            /// <summary>
            /// Left drag passes the current height/width ratio of the plot area to a manipulator,
            /// and the wheel passes its step to HandleZoomSameStepByWheel.
            /// </summary>
            E_ZOOM_SAME_RATION,
        }

        #region 定数
        /// <summary>
        /// Applied as the model's DefaultFontSize by SetDefaultPlotModel.
        /// </summary>
        private const int DEF_FONT_SIZE = 9;
        private const string FONT_DEFAULT = "Segoe UI";

        // 文字、枠などの色
        private const string DEF_TEXT_COLOR = "#FF4F4F4F";
        /// <summary>
        /// Border color of the plot area, applied in SetDefaultPlotModel.
        /// </summary>
        private const string DEF_BOARDER_COLOR = "#FFDBDBDB";

        // プロットエリア
        private readonly OxyThickness DEF_PLOT_MARGINS = new OxyThickness(double.NaN, 0, double.NaN, double.NaN);   // デフォルトの余白
        /// <summary>
        /// One thickness for all four sides of the plot area border.
        /// </summary>
        private const double DEF_PLOT_BORDER_THICKNESS = 0.5;

        // 凡例
        private const LegendPosition DEF_LEG_POS = LegendPosition.RightTop;
        /// <summary>
        /// With Outside placement the legend sits beside the plot area rather than over the data.
        /// </summary>
        private const LegendPlacement DEF_LEG_PLACE = LegendPlacement.Outside;
        private const int DEF_LEG_FONT_SIZE = 9;
        private const int DEF_LEG_LINE_SPACE = 5;
        /// <summary>
        /// This and the next three zero values pack the legend tightly against the plot and against
        /// its own symbols.
        /// </summary>
        private const int DEF_LEG_MARGIN = 0;
        private const int DEF_LEG_COL_SPACE = 0;
        private const int DEF_LEG_PADDING = 0;
        private const int DEF_LEG_SYMBOL_MARGIN = 0;

        // 軸項目
        private const TickStyle DEF_AXIS_TICKSTYLE = TickStyle.Inside;
        private const LineStyle DEF_AXIS_MJR_GRID_LINE_STYLE = LineStyle.Automatic;
        private const LineStyle DEF_AXIS_MNR_GRID_LINE_STYLE = LineStyle.Solid;
        private const int DEF_AXIS_FONT_SIZE = 9;   // 軸の文字サイズ
        private const string DEF_AXIS_TEXT_COLOR = "#FF4F4F4F";
        private const double DEF_AXIS_FONT_WEIGHTS = 400;
        private const string DEF_AXIS_BOARDER_COLOR = "#FFDBDBDB";
        private const double DEF_AXIS_MJR_GRID_LINE_THICKNESS = 1;
        /// <summary>
        /// A thickness of zero keeps minor gridlines from showing, even though their style is
        /// Solid.
        /// </summary>
        private const double DEF_AXIS_MNR_GRID_LINE_THICKNESS = 0;
        /// <summary>
        /// Thickness, color and style of the single extra gridline drawn at value 0 when an axis
        /// asks for it.
        /// </summary>
        private const double DEF_AXIS_EXT_GRID_LINE_THICKNESS = 2;
        private const string DEF_AXIS_EXT_GRID_LINE_COLOR = "#FFDBDBDB";
        private const OxyPlot.LineStyle DEF_AXIS_EXT_GRID_LINE_STYLE = OxyPlot.LineStyle.Solid;
        /// <summary>
        /// Default for the titleDistance parameter of both axis factories.
        /// </summary>
        private const double DEF_AXIS_TITLE_DISTANCE = 3;

        // 系列項目
        private const MarkerType DEF_SERI_MARKER_TYPE = MarkerType.Circle;
        /// <summary>
        /// Default markerSize for CreateSeriesScatter.
        /// </summary>
        private const double DEF_SERI_MARKER_SIZE = 4.0;
        private const double DEF_SERI_MARKER_STROKE_THICKNESS = 2.0;
        /// <summary>
        /// Parsed as the fill when fillColorNo is outside the palette. It is the same string as the
        /// first palette entry.
        /// </summary>
        private const string DEF_SERI_FILL_COLOR = "#BF007F";   // デフォルトの塗と線の色

        // 対数軸で使用する正の最小値
        private const double CHART_MIN_POSITIVE = 1e-48;

        /// <summary>
        /// Palette indexed by fillColorNo in CreateSeriesScatter. It has 24 entries, so valid
        /// indexes run from 0 to 23, and GetSeriColorNoMax reports 23.
        /// </summary>
        private readonly List<OxyColor> DEF_SERI_MARKER_COLOR_LIST = new List<OxyColor>
        {
            OxyColor.Parse("#BF007F"),
            OxyColor.Parse("#0080FF"),
            OxyColor.Parse("#9F9F00"),
            OxyColor.Parse("#7E7E7E"),
            OxyColor.Parse("#A0D396"),
            OxyColor.Parse("#988360"),
            OxyColor.Parse("#F26C61"),
            OxyColor.Parse("#FEC615"),
            OxyColor.Parse("#79CCC2"),
            OxyColor.Parse("#73675C"),
            OxyColor.Parse("#F57E4D"),
            OxyColor.Parse("#FC9D37"),
            OxyColor.Parse("#40A1C3"),
            OxyColor.Parse("#D1D4DA"),
            OxyColor.Parse("#F15521"),
            OxyColor.Parse("#F9E036"),
            OxyColor.Parse("#22C0B8"),
            OxyColor.Parse("#BCADD4"),
            OxyColor.Parse("#F78965"),
            OxyColor.Parse("#F1F5D0"),
            OxyColor.Parse("#8BD4EA"),
            OxyColor.Parse("#DC8DBD"),
            OxyColor.Parse("#FCB764"),
            OxyColor.Parse("#DEE565")
        };
        #endregion

        /// <summary>
        /// ロガー
        /// </summary>
        private CLocalLogWrapper m_wlog;

        // モデルが作成したかどうか？
        public bool IsCreateModel { get; private set; }

        /// <summary>
        /// 作成したモデル
        /// モデルはオブジェクトの作成と同時に作られ
        /// 当クラスの持つ各メソッドによってそのプロパティなどを変更する
        /// </summary>
        public PlotModel TargetModel { get; private set; }

        /// <summary>
        /// 凡例を表示するかどうか？
        /// </summary>
        private bool m_isLegendVisible = true;
        /// <summary>
        /// The value is kept in this object as well as set on the current model, so CreateModelBase
        /// can apply it again to each new model it builds. ClearModelBase does not apply it.
        /// </summary>
        public bool IsLegendVisible
        {
            get { return m_isLegendVisible; }
            set
            {
                TargetModel.IsLegendVisible = value;
                m_isLegendVisible = value;
            }
        }

        /// <summary>
        /// Read only when CreateLegend runs, so a change takes effect on the next CreateModelBase
        /// and does not move an existing legend.
        /// </summary>
        public LegendPosition LegendPosition { get; set; } = LegendPosition.RightTop;

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CChartPartsCreator()
        {
            try
            {
                // ロガーの初期化
                m_wlog = new CLocalLogWrapper(GetType().Name, new E_LOG_ID[] { E_LOG_ID.APP });
                // The model already exists after construction, so TargetModel is not null, but
                // IsCreateModel stays false until CreateModelBase runs.
                TargetModel = new PlotModel();
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

        #region M1.モデルに関わる部分
        /// <summary>
        /// 0#. 描画領域に対するクリア
        /// </summary>
        public void CreateModelBase()
        {
            try
            {
                // The model is a new object: a caller still holding the previous TargetModel keeps
                // the old instance, with its old axes, series and legend.
                TargetModel = new PlotModel();

                //
                // 0-1. 描画領域（モデル）に必要な基本的な設定
                //
                SetDefaultPlotModel(TargetModel);

                //
                // 0-2. 凡例をモデルに登録する
                //
                var legend = CreateLegend();
                // The legend takes the LegendPosition value current at this moment.
                TargetModel.Legends.Add(legend);

                // 凡例を表示するか？
                TargetModel.IsLegendVisible = IsLegendVisible;

                // Set only after styling and the legend have been applied. An exception before
                // this point leaves the flag unchanged.
                IsCreateModel = true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// モデル初期化
        /// </summary>
        public void ClearModelBase()
        {
            try
            {
                // Unlike CreateModelBase, no default styling, legend or legend visibility is
                // applied here.
                TargetModel = new PlotModel();
                IsCreateModel = false;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        #endregion

        #region M2.凡例に関わる部分
        /// <summary>
        /// 要素作成
        /// </summary>
        public Legend CreateLegend()
        {
            try
            {
                var legend = new Legend();

                // Uses the settable property, not DEF_LEG_POS, so callers can change the position
                // before building the model.
                legend.LegendPosition = LegendPosition;
                legend.LegendPlacement = DEF_LEG_PLACE;
                legend.LegendFontSize = DEF_LEG_FONT_SIZE;
                // Lets the outside legend use the full extent of the model area when it is laid
                // out.
                legend.AllowUseFullExtent = true;
                legend.LegendLineSpacing = DEF_LEG_LINE_SPACE;
                legend.LegendMargin = DEF_LEG_MARGIN;
                legend.LegendColumnSpacing = DEF_LEG_COL_SPACE;
                legend.LegendPadding = DEF_LEG_PADDING;
                legend.LegendSymbolMargin = DEF_LEG_SYMBOL_MARGIN;

                return legend;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        #endregion

        #region M2.軸に関わる部分
        /// <summary>
        /// 線形_整数
        /// </summary>
        public LinearAxis CreateAxisLine(AxisPosition pos, string title, bool isDispExtraGridLine = false, string format = "",
            double minimum = double.MinValue, double maximum = double.MaxValue, double titleDistance = DEF_AXIS_TITLE_DISTANCE, 
            bool valueInverse = false, bool isTitlteHidden = false)
        {
            try
            {
                // minimum and maximum use double.MinValue and double.MaxValue as "not given"
                // markers. Those exact values leave the limits unset, so OxyPlot picks the range
                // itself.
                var axis = new LinearAxis
                {
                    Position = pos,
                    TickStyle = DEF_AXIS_TICKSTYLE,
                    MajorGridlineStyle = DEF_AXIS_MJR_GRID_LINE_STYLE,
                    MinorGridlineStyle = DEF_AXIS_MNR_GRID_LINE_STYLE,
                    FontSize = DEF_AXIS_FONT_SIZE,
                    TextColor = OxyColor.Parse(DEF_AXIS_TEXT_COLOR),
                    FontWeight = DEF_AXIS_FONT_WEIGHTS,
                    AxislineColor = OxyColor.Parse(DEF_AXIS_BOARDER_COLOR),
                    MajorGridlineColor = OxyColor.Parse(DEF_AXIS_BOARDER_COLOR),
                    MajorGridlineThickness = DEF_AXIS_MJR_GRID_LINE_THICKNESS,
                    MinorGridlineThickness = DEF_AXIS_MNR_GRID_LINE_THICKNESS,
                    AxisTitleDistance = titleDistance,
                    Title = title,
                };

                if (!string.IsNullOrEmpty(format))
                {
                    axis.StringFormat = format;
                }

                // For example, minimum 0 with the default maximum fixes only the lower end at 0
                // and leaves the upper end automatic.
                if (minimum != double.MinValue)
                {
                    axis.Minimum = minimum;
                }
                if (maximum != double.MaxValue)
                {
                    axis.Maximum = maximum;
                }

                // 補助線を追加
                if(isDispExtraGridLine)
                {
                    // Draws one emphasized line where the axis value is 0.
                    axis.ExtraGridlines = new double[] { 0 };
                    axis.ExtraGridlineThickness = DEF_AXIS_EXT_GRID_LINE_THICKNESS;
                    axis.ExtraGridlineColor = OxyColor.Parse(DEF_AXIS_EXT_GRID_LINE_COLOR);
                    axis.ExtraGridlineStyle = DEF_AXIS_EXT_GRID_LINE_STYLE;
                }

                // 軸反転
                if(valueInverse)
                {
                    // Swapping the start and end fractions makes values grow in the opposite
                    // screen direction.
                    axis.StartPosition = 1;
                    axis.EndPosition = 0;
                }

                // タイトル疑惑
                if(isTitlteHidden)
                {
                    // TitlePosition is a fraction of the axis length, so -10 puts the title ten
                    // axis lengths before the axis start. The negative distance also pulls it
                    // toward the axis. The Title text itself is kept.
                    axis.TitlePosition = -10;
                    axis.AxisTitleDistance = -10;
                }

                return axis;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 対数
        /// </summary>
        public LogarithmicAxis CreateAxisLog(AxisPosition pos, string title, bool isDispExtraGridLine = false, 
            string format = "", double minimum = double.MinValue, double maximum = double.MaxValue, double titleDistance = DEF_AXIS_TITLE_DISTANCE, bool valueInverse = false, bool isTitlteHidden = false)
        {
            try
            {
                // Same styling, sentinels, extra gridline, inversion and title options as
                // CreateAxisLine, applied to a logarithmic axis.
                var axis = new LogarithmicAxis
                {
                    Position = pos,
                    TickStyle = DEF_AXIS_TICKSTYLE,
                    MajorGridlineStyle = DEF_AXIS_MJR_GRID_LINE_STYLE,
                    MinorGridlineStyle = DEF_AXIS_MNR_GRID_LINE_STYLE,
                    FontSize = DEF_AXIS_FONT_SIZE,
                    TextColor = OxyColor.Parse(DEF_AXIS_TEXT_COLOR),
                    FontWeight = DEF_AXIS_FONT_WEIGHTS,
                    AxislineColor = OxyColor.Parse(DEF_AXIS_BOARDER_COLOR),
                    MajorGridlineColor = OxyColor.Parse(DEF_AXIS_BOARDER_COLOR),
                    MajorGridlineThickness = DEF_AXIS_MJR_GRID_LINE_THICKNESS,
                    MinorGridlineThickness = DEF_AXIS_MNR_GRID_LINE_THICKNESS,
                    AxisTitleDistance = titleDistance,
                    Title = title,
                };

                if (!string.IsNullOrEmpty(format))
                {
                    axis.StringFormat = format;
                }

                // Same double.MinValue and double.MaxValue markers as in the linear factory: those
                // values leave the limit automatic.
                if (minimum != double.MinValue)
                {
                    axis.Minimum = minimum;
                }
                if(maximum != double.MaxValue)
                {
                    axis.Maximum = maximum;
                }
                // 補助線を追加
                if (isDispExtraGridLine)
                {
                    axis.ExtraGridlines = new double[] { 0 };
                    axis.ExtraGridlineThickness = DEF_AXIS_EXT_GRID_LINE_THICKNESS;
                    axis.ExtraGridlineColor = OxyColor.Parse(DEF_AXIS_EXT_GRID_LINE_COLOR);
                    axis.ExtraGridlineStyle = DEF_AXIS_EXT_GRID_LINE_STYLE;
                }

                // 軸反転
                if (valueInverse)
                {
                    axis.StartPosition = 1;
                    axis.EndPosition = 0;
                }

                // タイトル疑惑
                if (isTitlteHidden)
                {
                    axis.TitlePosition = -10;
                    axis.AxisTitleDistance = -10;
                }
                return axis;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// 軸情報を取得
        /// </summary>
        public Axis GetAxis(int index, PlotModel model = null)
        {
            // Falls back to the current TargetModel when no model is passed.
            if (model == null) model = TargetModel;

            // Returns null instead of throwing when the index is negative or past the end. For
            // example, index 2 on a model with two axes gives null.
            if (index < 0 || model == null || model.Axes.Count <= index)
            {
                return null;
            }
            return model.Axes[index];
        }

        /// <summary>
        /// 軸情報を取得
        /// </summary>
        public ElementCollection<Axis> GetAxesCollection()
        {
            // Returns the live collection, so changes to it act directly on the model.
            return TargetModel.Axes;
        }


        #endregion

        #region M3.操作に関する部分
        /// <summary>
        /// イベントコントローラ作成
        /// </summary>
        public PlotController CreateController(E_SW_ZOOM_TYPE zoomType = E_SW_ZOOM_TYPE.E_ZOOM_DEFALT)
        {
            try
            {
                // Starts from the default PlotController bindings, then overrides them. Binding a
                // gesture to null removes its default command.
                var controller = new PlotController();

                // マウスイベントのバインド
                controller.BindMouseDown(OxyMouseButton.XButton1, null);
                // With the line above, this clears the side buttons, the middle button,
                // Ctrl+Alt+left and Ctrl+right, so they do nothing on this chart.
                controller.BindMouseDown(OxyMouseButton.XButton2, null);
                controller.BindMouseDown(OxyMouseButton.Middle, null);
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control | OxyModifierKeys.Alt, null);
                controller.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Control, null);


                // 左ドラッグでズーム
                if (zoomType == E_SW_ZOOM_TYPE.E_ZOOM_DEFALT)
                {
                    // Replaces the default left-button binding with rectangle zoom.
                    controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);
                }
                else
                {
                    // The ratio is worked out on each press, so it follows the latest layout. For
                    // example, an area 300 high and 600 wide gives yRatio 0.5.
                    var cmd = new DelegatePlotCommand<OxyMouseDownEventArgs>((view, ctrl, args) =>
                    {
                        double yRatio = 1;
                        // Reads TargetModel at the time of the press, not when the controller is
                        // created.
                        double ph = TargetModel.PlotArea.Height;
                        double pw = TargetModel.PlotArea.Width;

                        // yRatio > 1 : 縦長
                        // yRatio < 1 : 横長
                        yRatio = ph / pw;
                        ctrl.AddMouseManipulator(view, new DS.Helper.ZoomSameReactangleManipulator(view, yRatio), args);
                    });
                    controller.BindMouseDown(OxyMouseButton.Left, cmd);
                }

                // 右クリックで軸リセット
                controller.BindMouseDown(OxyMouseButton.Right, PlotCommands.ResetAt);

                // 最近傍データのみを追跡する
                controller.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);

                // ホイールでズーム
                if (zoomType == E_SW_ZOOM_TYPE.E_ZOOM_DEFALT)
                {
                    controller.BindMouseWheel(PlotCommands.ZoomWheel);
                }
                else
                {
                    // Each wheel event is passed to HandleZoomSameStepByWheel with factor 1.
                    var cmd = new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, ctrl, args) =>
                    {
                        HandleZoomSameStepByWheel(view, args, 1);
                    });
                    controller.BindMouseWheel(cmd);
                }
                // Later bindings to the same gesture replace earlier ones, so left and right press
                // end up with the commands bound last.
                return controller;
            }
            catch(System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// ホイール操作(にフックさせたイベント)
        /// - ズームの縦横比が等しいバージョン
        /// </summary>
        /// <param name="view"></param>
        /// <param name="args"></param>
        /// <param name="factor"></param>
        static void HandleZoomSameStepByWheel(IPlotView view, OxyMouseWheelEventArgs args, double factor = 1)
        {
            // The step scales with the wheel delta. For example, delta 120 with factor 1 gives a
            // step of 0.12, and delta -120 gives -0.12. FineControl is on while Ctrl is held.
            var manipulator = new DS.Helper.ZoomSameStepManipulator(view)
            {
                Step = args.Delta * 0.001 * factor,
                FineControl = args.IsControlDown
            };

            // Use the Started event to handle that the mouse wheel was used.
            manipulator.Started(args);
        }

        /// <summary>
        /// イベントを受け付けない
        /// </summary>
        /// <returns></returns>
        public PlotController CreateEmptyController()
        {
            try
            {
                // Builds a controller for a chart that should ignore input. Each gesture below is
                // bound to null, which removes any default command for it.
                var controller = new PlotController();

                // Plain and modified mouse presses come first, covering Alt, Ctrl and Ctrl+Alt
                // combinations on the left and right buttons.
                controller.BindMouseDown(OxyMouseButton.XButton1, null);
                controller.BindMouseDown(OxyMouseButton.XButton2, null);
                controller.BindMouseDown(OxyMouseButton.Middle, null);
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Alt, null);
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control, null);
                controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Control | OxyModifierKeys.Alt, null);
                controller.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Alt, null);
                controller.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Control, null);
                controller.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Control | OxyModifierKeys.Alt, null);

                // The arrow keys have default pan commands, so they are cleared too.
                controller.BindKeyDown(OxyKey.Up, null);
                controller.BindKeyDown(OxyKey.Down, null);
                controller.BindKeyDown(OxyKey.Left, null);
                controller.BindKeyDown(OxyKey.Right, null);

                // 左ドラッグでズーム
                controller.BindMouseDown(OxyMouseButton.Left, null);
                // 右ドラッグでパン
                controller.BindMouseDown(OxyMouseButton.Right, null);

                // 最近傍データのみを追跡する
                controller.BindMouseEnter(null);

                // ホイールでズーム
                controller.BindMouseWheel(null);
                // The plain wheel and each modifier combination are cleared separately because
                // each combination is a separate binding.
                controller.BindMouseWheel(OxyModifierKeys.Alt, null);
                controller.BindMouseWheel(OxyModifierKeys.Control, null);
                controller.BindMouseWheel(OxyModifierKeys.Alt | OxyModifierKeys.Control, null);

                return controller;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        #endregion

        #region M4.系列に関する部分
        /// <summary>
        /// 系列作成
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public ScatterSeries CreateSeriesScatter(string title = "", int fillColorNo = -1, string fillColor = DEF_SERI_FILL_COLOR,
            bool isStroke = false, double markerSize = DEF_SERI_MARKER_SIZE)
        {
            try
            {
                // Fill color is chosen in this order: a palette index from 0 to 23, then the
                // fillColor string, then palette entry 0. With the defaults (-1 and
                // DEF_SERI_FILL_COLOR) the string is parsed. An index of 30 also falls through to
                // the string. An index of -1 with an empty string gives palette entry 0.
                var seri = new ScatterSeries
                {
                    Title = title,
                    MarkerType = DEF_SERI_MARKER_TYPE,
                    MarkerSize = markerSize,
                };

                // 塗りつぶしの色は未指定の場合デフォルト初期化
                if (0 <= fillColorNo && fillColorNo < DEF_SERI_MARKER_COLOR_LIST.Count)
                {
                    seri.MarkerFill = DEF_SERI_MARKER_COLOR_LIST[fillColorNo];
                }
                else if(!string.IsNullOrEmpty(fillColor))
                {
                    // A string that OxyColor.Parse cannot read throws, and the exception is logged
                    // and rethrown below.
                    seri.MarkerFill = OxyColor.Parse(fillColor);
                }
                else
                {
                    seri.MarkerFill = DEF_SERI_MARKER_COLOR_LIST[0];
                }

                // 縁取りは色が指定された場合色の濃淡を設定
                if(isStroke)
                {
                    // The outline is a darker shade of the chosen fill, worked out by
                    // GetStrokeColor.
                    seri.MarkerStroke = GetStrokeColor(seri.MarkerFill);
                    seri.MarkerStrokeThickness = DEF_SERI_MARKER_STROKE_THICKNESS;
                }

                return seri;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        public int GetSeriColorNoMax()
        {
            // Highest valid fillColorNo, which is one less than the palette size.
            return DEF_SERI_MARKER_COLOR_LIST.Count - 1;
        }

        /// <summary>
        /// 塗り色から線色リクエスト
        /// </summary>
        /// <param name="baseColor"></param>
        /// <returns></returns>
        private OxyColor GetStrokeColor(OxyColor baseColor)
        {
            // Takes 40 from each channel and stops at 0. For example, (100, 20, 200) becomes (60,
            // 0, 160). FromRgb builds an opaque color, so the fill's alpha is not carried over.
            int r = baseColor.R - 40;
            int g = baseColor.G - 40;
            int b = baseColor.B - 40;
            byte rc = r < 0 ? (byte)0 : (byte)r;
            byte gc = g < 0 ? (byte)0 : (byte)g;
            byte bc = b < 0 ? (byte)0 : (byte)b;

            return OxyColor.FromRgb(rc, gc, bc);
        }

        /// <summary>
        /// 系列情報を取得
        /// </summary>
        public ElementCollection<Series> GetSeriesCollection()
        {
            // Returns the live collection of the current model.
            return TargetModel.Series;
        }

        #endregion

        #region M5.基本設定
        /// <summary>
        /// プロットモデルのデフォルト設定
        /// </summary>
        /// <param name="model"></param>
        public void SetDefaultPlotModel(PlotModel model)
        {
            try
            {
                // Called by CreateModelBase. It can also style a model built elsewhere.
                model.DefaultFont = FONT_DEFAULT;
                model.DefaultFontSize = DEF_FONT_SIZE;
                // In OxyThickness order (left, top, right, bottom), only the top margin is fixed
                // at 0. The NaN sides are left for OxyPlot to size automatically.
                model.PlotMargins = DEF_PLOT_MARGINS;
                // 枠線
                model.PlotAreaBorderColor = OxyColor.Parse(DEF_BOARDER_COLOR);
                model.PlotAreaBorderThickness = new OxyThickness(DEF_PLOT_BORDER_THICKNESS);
                // 枠内の原点を0にセット
                model.PlotArea.Offset(0, 0);
                model.PlotAndAxisArea.Offset(0, 0);
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        #endregion

        #region M6.プロット値の登録
        /// <summary>
        /// プロット値のセット
        /// </summary>
        /// <param name="pointsList"></param>
        public bool RegistPlots(List<List<ScatterPoint>> pointsList)
        {
            // Returns false without changing anything when there is no model.
            try
            {
                // モデルが未作成
                if (TargetModel == null) return false;

                // pointsList[i] goes to series i. The loop stops at the first index that has no
                // series or whose series is not scatter, and series already filled stay changed.
                // For example, three lists and two series fill series 0 and 1, then return false.
                // An empty list returns true and changes nothing.
                for (int i = 0; i < pointsList.Count; i++)
                {
                    // 系列数超過
                    if (TargetModel.Series.Count <= i) return false;

                    var seri = TargetModel.Series[i] as ScatterSeries;
                    // 系列が散布図でない
                    if (seri == null) return false;

                    // Clearing first makes this a replacement, not an append.
                    seri.Points.Clear();
                    seri.Points.AddRange(pointsList[i]);
                }

                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// プロット値の登録（単発）
        /// </summary>
        /// <param name="seriIdx"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public bool RegistPlots(int seriIdx, List<ScatterPoint> points)
        {
            try
            {
                ScatterSeries seri;

                // An index outside the series list gives false. A series at that index that is not
                // scatter makes the cast in TryGetSeries throw.
                if (!TryGetSeries(seriIdx, out seri)) return false;

                seri.Points.Clear();
                seri.Points.AddRange(points);

                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        /// <summary>
        /// プロット値の登録（単発）（系列との名称も登録する場合）
        /// </summary>
        public bool RegistPlots(int seriIdx, List<ScatterPoint> points, string title)
        {
            // The series index doubles as the palette index, so series 2 gets palette entry 2 when
            // it has to be created.
            return RegistPlots(seriIdx, points, title, seriIdx);
        }

        /// <summary>
        /// プロット値の登録（単発）（系列との名称・色も登録する場合）
        /// </summary>
        public bool RegistPlots(int seriIdx, List<ScatterPoint> points, string title, int colorIdx)
        {
            try
            {
                ScatterSeries seri;
                // A missing series is appended, so it takes the next free index and not
                // necessarily seriIdx. For example, with two series and seriIdx 5 it becomes
                // series 2.
                if (!TryGetSeries(seriIdx, out seri))
                {
                    // 系列生成
                    seri = CreateSeriesScatter(title, colorIdx);
                    AddSeris(seri);
                }

                // 名称更新
                seri.Title = title;
                // Plot値更新
                seri.Points.Clear();
                // The title is overwritten even for a series that already existed, then the points
                // are replaced.
                seri.Points.AddRange(points);

                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }
        
        /// <summary>
        /// プロット情報を追加
        /// </summary>
        /// <param name="seriIdx"></param>
        /// <param name="point"></param>
        public bool AddPlot(int seriIdx, ScatterPoint point)
        {
            try
            {
                ScatterSeries seri;

                // Appends one point without redrawing. Call Disp afterwards to show it.
                if (!TryGetSeries(seriIdx, out seri)) return false;
                seri.Points.Add(point);
                return true;
            }
            catch (System.Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        #endregion

        #region M7.モデルのデータ設定・取得
        /// <summary>
        /// 軸情報を追加
        /// </summary>
        /// <param name="axis"></param>
        public void AddAxis(Axis axis)
        {
            // The order of additions sets the axis indexes: the first axis added is index 0, which
            // the range helpers treat as Y, and the second is index 1, treated as X.
            TargetModel.Axes.Add(axis);
        }

        /// <summary>
        /// 系列情報を登録
        /// </summary>
        public void AddSeris(ScatterSeries series)
        {
            // The series is added to the end of the list, so its index is the count before this
            // call.
            TargetModel.Series.Add(series);
        }

        /// <summary>
        /// 描画を更新する
        /// </summary>
        public void Disp(bool updateData)
        {
            // Passing true makes OxyPlot read the series data again. Passing false only redraws
            // with the data it already has.
            TargetModel.InvalidatePlot(updateData);
        }

        /// <summary>
        /// 系列の値をクリアする
        /// </summary>
        public void ClearPlots()
        {
            // Every series is cast to ScatterSeries, so any other series type makes this throw.
            // Series, titles and colors stay in place.
            foreach (var seri in TargetModel.Series)
            {
                ((ScatterSeries)seri).Points.Clear();
            }
        }

        /// <summary>
        /// 系列をクリアする
        /// </summary>
        public void ClearSeries()
        {
            // Removes the series objects themselves. RegistPlots with a title creates them again
            // with CreateSeriesScatter.
            TargetModel.Series.Clear();
        }

        /// <summary>
        /// 縦横比が等しい状態で、
        /// プロットの描画エリアを指定された最大値、最小値で描画できていた場合の値に調整する
        /// </summary>
        public void FitAspectRation(DS.Tools.CRangeValue<double> rangeX, DS.Tools.CRangeValue<double> rangeY, bool isUpdate = false,
            PlotModel model = null)
        {
            // Returns silently unless the model has a positive plot area, at least two axes and a
            // scatter series at index 0.
            if (model == null) model = TargetModel;

            ScatterSeries seri;
            if (model == null || model.PlotArea.Height <= 0 || model.PlotArea.Width <= 0 ||
                model.Axes.Count < 2 || model.Series.Count <= 0 || !TryGetSeries(0, out seri))
            {
                return;
            }

            if(rangeX == null || rangeY == null)
            {
                return;
            }

            var area = TargetModel.PlotArea;
            double h = area.Height;
            // Uses the plot area of TargetModel, which has a size only after that model has been
            // laid out.
            double ratio = area.Width / h;  // 幅/高さの値  ratio > 1 の時 横長

            double rangeDiffX = rangeX.Max - rangeX.Min;
            double rangeDiffY = rangeY.Max - rangeY.Min;
            // An empty or inverted range, such as Min equal to Max, leaves the axes as they are.
            if(rangeDiffX <= 0 || rangeDiffY <= 0)
            {
                return;
            }
            // Only one range is widened, never narrowed, so that both span ratios match. For
            // example, an area 400 wide and 200 high gives ratio 2. With X from 0 to 10 and Y from
            // 0 to 2, ratioRange is 5, the Y span grows to 2*5/2 = 5 about its center 1, and Y
            // becomes -1.5 to 3.5, giving 10/5 = 2.
            double ratioRange = rangeDiffX / rangeDiffY;    // 横/縦の値 ratio > 1 の時 横長
            double newDiffDir;
            double diffHWHalf;
            double rangeCent;

            // プロット領域が縦長のとき
            if (ratio < ratioRange)
            {
                // プロット領域に合わせて関心を更新
                newDiffDir = rangeDiffY * ratioRange / ratio;
                diffHWHalf = newDiffDir / 2;
                rangeCent = (rangeY.Min + rangeY.Max)/2;
                rangeY = new DS.Tools.CRangeValue<double>(rangeCent - diffHWHalf, rangeCent + diffHWHalf);
            }
            else
            {
                // For example, with ratio 2, X from 0 to 2 and Y from 0 to 4, ratioRange is 0.5.
                // The X span becomes 2*2/0.5 = 8 about its center 1, giving X from -3 to 5 and 8/4
                // = 2.
                newDiffDir = rangeDiffX * ratio / ratioRange;
                diffHWHalf = newDiffDir / 2;
                rangeCent = (rangeX.Min + rangeX.Max) / 2;
                rangeX = new DS.Tools.CRangeValue<double>(rangeCent - diffHWHalf, rangeCent + diffHWHalf);
            }

            // 表示関心の調整を行う
            FitPlotArea(rangeX, rangeY, isUpdate, model);
        }

        /// <summary>
        /// モデルのPlot領域の値を指定された最大値、最小値に応じて調整する
        /// </summary>
        public void FitPlotArea(DS.Tools.CRangeValue<double> rangeX, DS.Tools.CRangeValue<double> rangeY, bool isUpdate = false,
            PlotModel model = null)
        {
            var tm = new DS.Helper.CMeasTime("CPC");

            // Falls back to TargetModel when no model is passed.
            if (model == null) model = TargetModel;

            ScatterSeries seri;
            // Needs at least two axes and a scatter series at index 0. Otherwise it returns
            // without changing any limits.
            if (model == null || model.Axes.Count < 2 || model.Series.Count <= 0 || !TryGetSeries(0, out seri))
            {
                return;
            }

            // 縦軸
            if (rangeX != null)
            {
                // Setting the limits and zooming to the same values keeps the current view and a
                // later axis reset on the same range.
                model.Axes[1].Minimum = rangeX.Min;
                model.Axes[1].Maximum = rangeX.Max;
                model.Axes[1].Zoom(rangeX.Min, rangeX.Max);
            }
            else
            {
                // NaN limits hand the range back to OxyPlot's automatic scaling.
                model.Axes[1].Minimum = double.NaN;
                model.Axes[1].Maximum = double.NaN;
            }

            // 横軸
            if (rangeY != null)
            {
                // 対数軸の場合、0以前の数は指定しない
                if (model.Axes[0] is LogarithmicAxis)
                {
                    // A log axis cannot show zero or negative values, so they are raised to
                    // CHART_MIN_POSITIVE. For example, a Y range from -5 to 100 becomes 1e-48 to
                    // 100.
                    model.Axes[0].Minimum = rangeY.Min <= 0 ? CHART_MIN_POSITIVE : rangeY.Min;
                    model.Axes[0].Maximum = rangeY.Max <= 0 ? CHART_MIN_POSITIVE : rangeY.Max;
                    model.Axes[0].Zoom(model.Axes[0].Minimum, model.Axes[0].Maximum);

                    // When both ends were raised, as with a range from -5 to 0, the limits are
                    // equal, so they are set back to automatic.
                    if (model.Axes[0].Minimum == model.Axes[0].Maximum)
                    {
                        model.Axes[0].Minimum = double.NaN;
                        model.Axes[0].Maximum = double.NaN;
                    }
                }
                else
                {
                    model.Axes[0].Minimum = rangeY.Min;
                    model.Axes[0].Maximum = rangeY.Max;
                    model.Axes[0].Zoom(rangeY.Min, rangeY.Max);
                }
            }
            else
            {
                model.Axes[0].Minimum = double.NaN;
                model.Axes[0].Maximum = double.NaN;
            }

            // 再描画
            if (isUpdate)
            {
                // Redraws with a data refresh only when asked, so several changes can be batched
                // into one redraw.
                model.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// プロットエリアの必要範囲を軸情報から取得
        /// - [0]Y値Min, 0X値Min, [1]Y値Max, [2]X値Max
        /// </summary>
        /// <returns></returns>
        public bool GetChartAreaSize(List<ScreenPoint> points)
        {
            // Needs series 0 to be scatter, at least two axes, and explicit minimum and maximum
            // values on axes 0 and 1.
            if (TargetModel.Series.Count <= 0) return false;
            var seri = TargetModel.Series[0] as ScatterSeries;
            if (seri == null) return false;

            if (TargetModel.Axes.Count <= 1) return false;
            if(double.IsNaN(TargetModel.Axes[0].Minimum)
                || double.IsNaN(TargetModel.Axes[0].Maximum)
                || double.IsNaN(TargetModel.Axes[1].Minimum)
                || double.IsNaN(TargetModel.Axes[1].Maximum))
            {
                return false;
            }

            // A series gets its XAxis and YAxis when the model is updated for drawing, so before
            // that this returns false.
            if (seri.XAxis == null || seri.YAxis == null) return false;

            // Index 1 gives the X value and index 0 gives the Y value, matching how FitPlotArea
            // assigns the ranges.
            var point0 = new DataPoint(TargetModel.Axes[1].Minimum, TargetModel.Axes[0].Minimum);
            try
            {
                // Converts the data point to screen pixels. Results are appended, and the list is
                // not cleared first.
                var pixel1 = seri.Transform(point0);
                points.Add(pixel1);

                // Axisの順番は登録された順であるため、最大と最小の制限なく登録されているはず
                var pixel2 = seri.Transform(new DataPoint(TargetModel.Axes[1].Maximum, TargetModel.Axes[0].Maximum));
                // On success the list has gained two entries: the pixel for (X minimum, Y
                // minimum), then the pixel for (X maximum, Y maximum). If the second conversion
                // throws, the first entry stays and the method returns false.
                points.Add(pixel2);

            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 軸の値をリセットする
        /// </summary>
        public void ResetAllAxes()
        {
            if (TargetModel != null)
            {
                // Removes zoom and pan, so the axes go back to their Minimum and Maximum, or to
                // automatic scaling where those are NaN.
                TargetModel.ResetAllAxes();
            }
        }

        /// <summary>
        /// 系列取得
        /// </summary>
        private bool TryGetSeries(int seriIdx, out ScatterSeries seri)
        {
            // seri is null whenever the method returns false.
            seri = null;
            if (TargetModel == null) return false;
            if (seriIdx < 0 || TargetModel.Series.Count <= seriIdx) return false;
            // The cast throws when the series at this index is not a ScatterSeries, instead of
            // returning false.
            seri = (ScatterSeries)TargetModel.Series[seriIdx];

            return true;
        }
        #endregion

    }
}
