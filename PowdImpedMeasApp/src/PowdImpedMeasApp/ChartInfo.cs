/*
 * Holds what a scatter chart needs: the candidate axes for X and Y, the current choice of each,
 * and the series to draw. Each point stores one value per candidate axis in X.ElementData and
 * Y.ElementData, and an axis candidate's Id is the index into those lists. Choosing an axis
 * therefore selects one of the values already stored in every point. Within ChartInfo, only the
 * two selections go through SetProperty.
 */
using System.Collections.Generic;
using DS.Helper;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 散布図の描画情報（軸の候補と選択、描画系列）
    /// </summary>
    public class ChartInfo : CNotificationObject
    {
        #region フィールド
        /// <summary>
        /// Backing fields for SelectX and SelectY, written here only through SetProperty.
        /// </summary>
        private AxesItem m_selectX;
        private AxesItem m_selectY;
        #endregion

        #region プロパティ
        /// <summary>X軸の候補</summary>
        public List<AxesItem> ListX { get; }

        /// <summary>Y軸の候補</summary>
        public List<AxesItem> ListY { get; }

        /// <summary>描画系列</summary>
        public List<ChartViewSeries> Series { get; }

        /// <summary>縦横の目盛りを等しく拡大縮小するか（Rs-X平面）</summary>
        public bool IsSameRatio { get; }

        /// <summary>0の補助線を表示するか</summary>
        public bool IsDispExtraGridLine { get; }

        /// <summary>選択中のX軸</summary>
        public AxesItem SelectX
        {
            get { return m_selectX; }
            // SetProperty comes from CNotificationObject; the other ChartInfo properties,
            // including the settable Opt, are plain auto-properties.
            set { SetProperty(ref m_selectX, value); }
        }

        /// <summary>選択中のY軸</summary>
        public AxesItem SelectY
        {
            get { return m_selectY; }
            set { SetProperty(ref m_selectY, value); }
        }

        /// <summary>個別オプション（点ごとの付加値の名称）</summary>
        public AxesItem Opt { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="listX">X軸の候補</param>
        /// <param name="listY">Y軸の候補</param>
        /// <param name="series">描画系列</param>
        /// <param name="isSameRatio">縦横の目盛りを等しく拡大縮小するか</param>
        /// <param name="isDispExtraGridLine">0の補助線を表示するか</param>
        public ChartInfo(List<AxesItem> listX, List<AxesItem> listY, List<ChartViewSeries> series,
            bool isSameRatio = false, bool isDispExtraGridLine = false)
        {
            // The lists are kept by reference, not copied, so later changes the caller makes to
            // listX, listY or series show up here. isSameRatio and isDispExtraGridLine default to
            // false and cannot change after construction.
            ListX = listX;
            ListY = listY;
            Series = series;
            IsSameRatio = isSameRatio;
            IsDispExtraGridLine = isDispExtraGridLine;
        }
    }

    /// <summary>
    /// 軸の候補（IDは <see cref="XYPointElement.ElementData"/> の添字）
    /// </summary>
    public class AxesItem
    {
        /// <summary>ID</summary>
        public int Id { get; }

        /// <summary>軸名</summary>
        public string Name { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AxesItem(int id, string name)
        {
            // Id is used as an index into each point's ElementData, and nothing here checks that
            // it is in range.
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// 描画系列（同じ描画グラフIDの系列が1ファイル分）
    /// </summary>
    public class ChartViewSeries
    {
        /// <summary>系列名</summary>
        public string Title { get; set; }

        /// <summary>測定点</summary>
        public List<XYPoint> MeasItems { get; }

        /// <summary>シリアル番号（系列ごとに一意）</summary>
        public int SerialNo { get; set; }

        /// <summary>描画グラフID</summary>
        public int SeriesId { get; }

        /// <summary>測定モード</summary>
        public E_MEAS_MODE MeasMode { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChartViewSeries(string title, List<XYPoint> measItems, int serialNo, int seriesId, E_MEAS_MODE measMode)
        {
            // measItems is stored as passed, so the series shares that list with the caller. Title
            // and SerialNo stay settable afterwards, while SeriesId and MeasMode do not.
            Title = title;
            MeasItems = measItems;
            SerialNo = serialNo;
            SeriesId = seriesId;
            MeasMode = measMode;
        }
    }

    /// <summary>
    /// 測定点（軸の候補ごとの値）
    /// </summary>
    public class XYPoint
    {
        /// <summary>X軸の候補ごとの値</summary>
        public XYPointElement X { get; } = new XYPointElement();

        /// <summary>Y軸の候補ごとの値</summary>
        public XYPointElement Y { get; } = new XYPointElement();

        /// <summary>付加値（周波数。なければNaN）</summary>
        public double OptValue { get; set; } = double.NaN;
    }

    /// <summary>
    /// 測定点の一方向の値
    /// </summary>
    public class XYPointElement
    {
        /// <summary>軸の候補ごとの値（添字は <see cref="AxesItem.Id"/>）</summary>
        public List<double> ElementData { get; } = new List<double>();
    }
}
