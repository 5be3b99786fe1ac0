/*
 * Corrects a thickness displacement-meter reading for the press load with a linear term, u − (f −
 * F1)·u2/(F2 − F1), and appends the parameters in use to a monthly debug CSV. Both
 * GetCorrectDispValue and Dump read the parameters through GetCollectParams. Each parameter comes
 * from the app ini default unless the matching light or heavy thickness calibration has been run.
 * Because they are re-read on every call, later calibrations take effect without rebuilding the
 * object.
 */
using DS.Helper;
using DS.LogSpace;
using System;
using System.IO;

namespace PowdImpedMeasApp
{
    class CCorrectThickness
    {
        /// <summary>
        /// Chooses the text written to the "Record Timing" column of the dump: STARTUP gives
        /// "Startup", and any other value gives "Correction".
        /// </summary>
        public enum E_DUMP_REC_TIMING
        {
            STARTUP,
            CORRECTION,
        }

        private CLocalLogWrapper m_wlog;
        private CAppIni m_appIni;
        private DataCalib m_calibData;

        /// <summary>
        /// Binds to the shared App ini and calibration objects; if creating the logger fails, the
        /// exception is rethrown and the constructor does not complete.
        /// </summary>
        public CCorrectThickness()
        {
            m_appIni = App.AppIni;
            m_calibData = App.CalibData;
            try
            {
                m_wlog = new CLocalLogWrapper(GetType().Name, E_LOG_ID.APP);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 渡した厚み変位計の値を、写し絵作成時に算出した校正値（傾き）を用いて補正します。
        /// </summary>
        public double GetCorrectDispValue(double dispValue, double pressValue)
        {
            (double f1, double f2, double u2) = GetCollectParams();  // F1、F2、u2取得

            return CalcCorrectDispValue(dispValue, pressValue, u2, f1, f2);  // 補正値算出
        }

        private double CalcCorrectDispValue(double u, double f, double u2, double f1, double f2)
        {
            // Subtracts the share of u2 that matches how far the load f lies along the F1 to F2
            // span; e.g. u=100, f=30, F1=10, F2=50, u2=4 gives 100 − 20·4/40 = 98. At f=F1 nothing
            // is subtracted, and at f=F2 the full u2 is subtracted. If F2 equals F1, the double
            // division gives infinity or NaN instead of throwing.
            return u - (f - f1) * u2 / (f2 - f1);
        }

        private (double, double, double) GetCollectParams()
        {
            // 補正値取得に必要なパラメーター取得(F1とF2は補正値取得時の引数。u2は写し絵作成時の校正値（傾き）)
            double f1 = m_appIni.DevDispMet_CorrectF1Default;  // F1は初回デフォルト値を指定しておく
            double f2 = m_appIni.DevDispMet_CorrectF2Default;  // F2は初回デフォルト値を指定しておく
            double u2 = m_appIni.DevDispMet_CorrectU2Default;  // u2は初回デフォルト値を指定しておく

            // An ExecDateTime still at default(DateTime) marks a calibration that never ran, so
            // the ini default is kept; the light calibration supplies only F1.
            if (m_calibData.ThicknessLight.ExecDateTime != default(DateTime))  // 厚み補正用の軽加重を校正した時
            {
                f1 = m_calibData.ThicknessLight.ExecLoadCellValue;
            }

            // The heavy calibration supplies F2 and u2 together, so those two always share a
            // source, while F1 may still be the ini default.
            if (m_calibData.ThicknessHeavy.ExecDateTime != default(DateTime))  // 厚み補正用の重加重を校正した時
            {
                f2 = m_calibData.ThicknessHeavy.ExecLoadCellValue;
                u2 = m_calibData.ThicknessHeavy.ExecDispMeterValue;
            }

            return (f1, f2, u2);
        }

        /// <summary>
        /// 厚み補正データをdump(記録)します。
        /// </summary>
        public void Dump(E_DUMP_REC_TIMING eTiming)
        {
            try
            {
                DateTime now = DateTime.Now;
                // An empty name means the debug folder could not be prepared; the dump then stops
                // after logging.
                string fileName = GetDumpFileName(now);
                if (string.IsNullOrEmpty(fileName))
                {
                    m_wlog?.LogErr(message: "Failed dump correct thickness data.");
                    return;
                }

                (double f1, double f2, double u2) = GetCollectParams();

                // Fields follow the header order below; f1, f2 and u2 use ToString with the
                // current thread culture, so their decimal separator follows that culture.
                string[] record = new string[] {
                    CGFunc.Quote(now.ToString("yyyy/MM/dd HH:mm:ss")),
                    CGFunc.Quote(eTiming==E_DUMP_REC_TIMING.STARTUP ? "Startup" : "Correction" ),
                    CGFunc.Quote(f1.ToString()),
                    CGFunc.Quote(f2.ToString()),
                    CGFunc.Quote(u2.ToString()),
                };

                using (CAppCsv csv = new CAppCsv(fileName, "a"))
                {
                    // The header row is written only when File.Exists reports no file yet, and the
                    // record line follows it.
                    if (!File.Exists(fileName))
                    {
                        string[] header = new string[] {
                            CGFunc.Quote("DateTime"),
                            CGFunc.Quote("Record Timing"),
                            CGFunc.Quote("F1"),
                            CGFunc.Quote("F2"),
                            CGFunc.Quote("u2"),
                        };

                        if (!csv.WriteLine(header))
                        {
                            m_wlog?.LogErr(message: $"Failed write header of dump correct thickness.({csv.LastException.Message})");
                            return;
                        }
                    }

                    if (!csv.WriteLine(record))
                    {
                        m_wlog?.LogErr(message: $"Failed write record of dump correct thickness.({csv.LastException.Message}, record:{string.Join(",", record)})");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown, so a failed dump does not reach the
                // caller.
                m_wlog?.LogErr(ex);
            }
        }

        private string GetDumpFileName(DateTime now)
        {
            // Leading dots and backslashes are stripped so a relative ini value such as ".\Debug"
            // becomes "Debug". A leading backslash would make Path.Combine treat the value as
            // rooted and drop AppDataPath. This line is outside the try, so its exceptions go to
            // Dump's handler.
            string debugDataFolder = m_appIni.Debug_DebugDataFolder.TrimStart('.', '\\');

            try
            {
                string debugDataPath = Path.Combine(CGDefine.AppDataPath, debugDataFolder);
                if (!Directory.Exists(debugDataPath)) { Directory.CreateDirectory(debugDataPath); }

                // The name carries year and month only, so all records of one calendar month go to
                // one file.
                string fileName = $"CorrectionValue_{now.ToString("yyyyMM")}.csv";
                return Path.Combine(debugDataPath, fileName);  // 年月ファイル
            }
            catch (Exception ex)
            {
                m_wlog?.LogErr(ex);
                return "";
            }

        }
    }
}
