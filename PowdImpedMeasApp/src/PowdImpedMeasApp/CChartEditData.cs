/*
 * Derives chart labels from measurement CSV paths: a legend title from the file name with any
 * trailing timestamp removed, a sample name from the containing folder, and a measurement mode
 * from one underscore-separated field of the name. It also maps powder parameters to localized
 * axis titles through a table of resource keys. Every member is static, and the only shared state
 * is that read-only table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PowdImpedMeasApp
{
    class CChartEditData
    {
        /// <summary>
        /// Fifteen characters are cut, one more than the 14-character timestamp format, so the
        /// character just before the timestamp is dropped along with it.
        /// </summary>
        private const int MEAS_FILE_NAME_OFFSET = 15;
        ///<summary>CSVファイル名から凡例名を得る。測定日時は末尾15文字固定とする。</summary>
        public static string GetLegendTitleFromFileName(string measCsvFileName)
        {
            // なるべく情報を残せるように、拡張子を除くファイル名文字列をそのまま使う
            var title =  Path.GetFileNameWithoutExtension(measCsvFileName);
            // Titles of 15 characters or fewer are returned whole; this also keeps the later
            // Substring calls in range.
            if (title.Length <= MEAS_FILE_NAME_OFFSET) return title;

            // ファイル名に含まれる末尾の測定開始日時15文字分はテキトーに後ろから切り出してみる。パース失敗時は期待したデータではないのでスルー
            const string fileNameFmt = "yyyyMMddHHmmss";
            // Only the last 14 characters are parsed. For a 22-character title, characters 8 to 22
            // must parse, and the first 7 characters are returned.
            if (!DateTime.TryParseExact(title.Substring(title.Length - fileNameFmt.Length, fileNameFmt.Length),
                fileNameFmt, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out _))
                return title;

            // 測定開始日時を含めるとクセが強いので、測定開始日時は除いてみる
            return title.Substring(0, title.Length - MEAS_FILE_NAME_OFFSET);
        }
        ///<summary>CSVから試料名を得る。</summary>
        public static string GetSampleNameFromFilePath(string filePath)
        {
            try
            {
                // The sample name is the name of the folder that holds the file, not part of the
                // file name.
                return Path.GetFileName(Path.GetDirectoryName(filePath));
            }
            catch (Exception)
            {
                // Any exception from path parsing gives an empty sample name.
                return "";
            }
        }
        ///<summary>CSVファイル名から測定モードを得る。</summary>
        public static bool GetMeasModeFromFilePath(string filePath, out E_MEAS_MODE mode)
        {
            // Mode is set even when the method returns false, so callers must check the return
            // value.
            mode = E_MEAS_MODE.AC_SWEEP;
            var s = Path.GetFileName(filePath).Split('_');
            if (s.Length < 4) return false;

            // The mode token is third from the end. For "A_MODE_x_y.csv", the parts are A, MODE, x
            // and y.csv, so the token is MODE.
            var modeStr = s[s.Length - 3];
            // This looks up the mode table in reverse, by its CSV string. If several modes share a
            // string, the first match is used.
            var keys = from kvp in CGDefine.MeasModeToCsvStrTbl where kvp.Value == modeStr select kvp.Key;

            if (!keys.Any()) return false;
            mode = keys.Select(d => d).FirstOrDefault();
            return true;
        }
        ///<summary>Chartの軸名称の本体。</summary>
        public static string GetChartAxesName(E_POWDER_PARAM paramType)
        {
            // Parameters missing from the table get the literal "Unknown" instead of a resource
            // lookup.
            var axesName = "Unknown";
            if (PowderParamAxesNameTbl.ContainsKey(paramType))
                axesName = CGFunc.GetResourceDictionaryString(PowderParamAxesNameTbl[paramType]);
            return axesName;
        }

        /// <summary>
        /// Values are resource dictionary keys, resolved to localized text in GetChartAxesName.
        /// </summary>
        private static readonly Dictionary<E_POWDER_PARAM, string> PowderParamAxesNameTbl = new Dictionary<E_POWDER_PARAM, string>()
        {
            {E_POWDER_PARAM.LOAD_KN,                    "MeasViewer.chartAxesPressPressureKN"},
            {E_POWDER_PARAM.PRESS_MPA,                  "MeasViewer.chartAxesPressPressureMPa"},
            {E_POWDER_PARAM.THICKNESS,                  "MeasViewer.chartThickness"},
            {E_POWDER_PARAM.TEMPERATURE_DEG,            "MeasViewer.chartTemperatureDeg"},
            {E_POWDER_PARAM.TEMPERATURE_K,              "MeasViewer.chartTemperatureKelvin"},
            {E_POWDER_PARAM.BULK_DENSITY,               "MeasViewer.chartBulkDensity"},
            {E_POWDER_PARAM.FILL_RATE,                  "MeasViewer.chartFillingRate"},
            {E_POWDER_PARAM.VOID_RATION,                "MeasViewer.chartAirGapRate"},
            {E_POWDER_PARAM.RS_RDC,                     "MeasViewer.chartRpRdc"},
            {E_POWDER_PARAM.RP,                         "MeasViewer.chartRp"},
            {E_POWDER_PARAM.R,                          "MeasViewer.chartR"},
            {E_POWDER_PARAM.VOLUME_RESISTIVITY,         "MeasViewer.chartVolumeResistivity"},
            {E_POWDER_PARAM.CONDUCTIVITY,               "MeasViewer.chartConductivity"},
            {E_POWDER_PARAM.ION_CONDUCTIVITY,           "MeasViewer.chartIonicConductivity"},
            {E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT,"MeasViewer.chartPermittivity"}
        };
    }
}
