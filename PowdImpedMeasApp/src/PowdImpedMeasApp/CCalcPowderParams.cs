/*
 * Turns parsed measurement CSV data into derived powder parameters: pressure, densities, fill and
 * void rates, resistivity, conductivities, capacitance and dielectric values. It can also write
 * those results to a debug CSV. Calculate is the entry point: it rebuilds the shared validity
 * table m_validTbl with SetValids, then reads sample diameter, mass and true density from the
 * header. It then dispatches by mode to CalcSweep, CalcCont or CalcDc, each building one result
 * item per record, and averages the items with CalcAverage. The private Calc helpers read
 * m_validTbl and return NaN for any parameter flagged off, so SetValids must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using DS.LogSpace;
using System.Reflection;

namespace PowdImpedMeasApp
{
    //============================================================
    class CCalcPowderParams
    {
        #region 定数

        /// <summary>摂氏(℃)での ０°K (＝ケルビン１°) を表します</summary>
        private const double TEMP_KELVIN_OFFSET = 273.15;

        #endregion

        #region インスタンス変数

        /// <summary>
        /// Logger passed to the constructor; in the shown code it is used only to report a failure
        /// while the constructor builds m_wlog.
        /// </summary>
        private DS.LogSpace.ILocalLog m_log;
        /// <summary>
        /// Wrapper logger tagged with this class name and the APP log ID; every later error in
        /// Calculate and Dump is logged through it.
        /// </summary>
        private CLocalLogWrapper m_wlog;

        /// <summary>
        /// Application settings captured in the constructor; Dump reads its debug data folder from
        /// here.
        /// </summary>
        private CAppIni m_appIni;

        #endregion

        //------------------------------------------------------------
        // 並列抵抗Rpを返す
        public static double GetRp(double RsOhm, double XOhm)
        {
            // Rp = (Rs² + X²) / Rs. For example Rs = 2 Ω and X = 4 Ω give (4 + 16) / 2 = 10 Ω. A
            // zero RsOhm gives infinity, or NaN when XOhm is also zero, because double division
            // does not throw; NaN inputs give NaN.
            try
            {
                return (Math.Pow(RsOhm, 2) + Math.Pow(XOhm, 2)) / RsOhm;
            }
            catch (Exception)
            {
                // An exception from the arithmetic is reported as NaN, the same marker the rest of
                // the class uses for a value that could not be computed.
                return double.NaN;
            }
        }

        //------------------------------------------------------------
        #region Fields

        private readonly string LOG_MOD_NAME = "";

        /// <summary>
        /// Validity flag per parameter, shared by every call on this instance. Calculate clears and
        /// refills it through SetValids. Each Calc helper reads its key with the indexer, so a
        /// helper run before SetValids has filled that key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<E_POWDER_PARAM, bool> m_validTbl = new Dictionary<E_POWDER_PARAM, bool>();

        #endregion

        //------------------------------------------------------------
        #region メソッド

        #region ctor

        //------------------------------------------------------------
        // コンストラクタ
        public CCalcPowderParams(DS.LogSpace.ILocalLog logger)
        {
            // Set first so that the catch block below can already log under this class name.
            LOG_MOD_NAME = this.GetType().Name;
            m_log = logger;

            try
            {
                // If building the wrapper or reading App.AppIni throws, the error is logged
                // through the injected logger and rethrown, so the caller never receives a
                // half-built instance.
                m_wlog = new CLocalLogWrapper(
                    LOG_MOD_NAME,
                    new E_LOG_ID[] { E_LOG_ID.APP });

                m_appIni = App.AppIni;
            }
            catch (Exception e)
            {
                m_log.Err(LOG_MOD_NAME, e);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Returns true with calcData set when the mode-specific calculation succeeds. Returns
        /// false, with calcData null, on an unparsable diameter or mass, an unknown mode, a record
        /// of the wrong type, or any exception. Order matters: the validity table must be rebuilt
        /// before the per-record helpers run, and averages are taken only after all items exist.
        /// </summary>
        public bool Calculate(E_MEAS_MODE mode, IDataMeasCsv measData, out IDataPowderParams calcData)
        {
            calcData = null;
            // This first object only supplies the default SupportTable. The mode method below
            // replaces calcd through its out parameter, which is why the support table is attached
            // again to the new object afterwards.
            DataPowderParams calcd = new DataPowderParams();

            try
            {
                //--- 初期化
                m_validTbl.Clear();
                var supTbl = calcd.SupportTable;
                // SetValids may switch support flags off in supTbl for the chosen mode, so the
                // table is held here and later attached to the result.
                SetValids(m_validTbl, supTbl, mode, measData);

                //--- 測定CSVヘッダの試料寸法情報を取得
                IDataMeasCsvHeader header = measData.Header;
                // Diameter must be an integer string; a value such as "10.5" fails Int32.TryParse
                // and aborts the whole calculation.
                if (!ParseInt(header.Sample.Diameter, out var diameterMM))
                {
                    m_wlog.LogErr($"Failed parse Diameter of measurement csv.({header.Sample.Diameter})");
                    return false;
                }
                // A mass that fails to parse aborts the calculation, unlike true density below.
                if (!ParseDouble(header.Sample.Mass, out var massG))
                {
                    m_wlog.LogErr($"Failed parse Mass of measurement csv.({header.Sample.Mass})");
                    return false;
                }
                // True density is optional: an unparsable value becomes NaN, which then carries
                // through the fill-rate and void-rate arithmetic.
                if (!ParseDouble(header.Sample.TrueDensity, out var trueDensityGCM3))
                {
                    trueDensityGCM3 = double.NaN;
                }

                bool isSucceeded = false;

                // Each branch casts measData to the container type for its mode. A mismatched type
                // gives null, which throws inside the mode method and ends in the catch below.
                switch (mode)
                {
                    case E_MEAS_MODE.AC_SWEEP:
                        {
                            DataMeasCsvSweep csvSweepData = measData as DataMeasCsvSweep;
                            isSucceeded = CalcSweep(
                                csvSweepData,
                                diameterMM,
                                massG,
                                trueDensityGCM3,
                                out calcd);
                            // calcd is null only when the mode method returned false on a record
                            // of the wrong type; averages and tables are then skipped.
                            if (calcd != null)
                            {
                                // Sweep averages cover every item.
                                CalcAverage(calcd);
                                // The shared m_validTbl is handed to the result; this instance
                                // clears and refills m_validTbl on its next Calculate call.
                                calcd.ValidTable = m_validTbl;
                                calcd.SupportTable = supTbl;
                            }
                        }
                        break;
                    case E_MEAS_MODE.AC_CONT:
                        {
                            var measDataCont = measData as DataMeasCsvCont;
                            isSucceeded = CalcCont(
                                measDataCont,
                                diameterMM,
                                massG,
                                trueDensityGCM3,
                                out calcd);
                            if (calcd != null)
                            {
                                // Continuous averages cover only the items from footer IndexA
                                // through IndexB. Both ends are inclusive and counted as list
                                // positions, and an out-of-range pair throws so the whole call
                                // returns false.
                                CalcAverage(calcd, measDataCont.Footer.Common.IndexA, measDataCont.Footer.Common.IndexB);
                                calcd.ValidTable = m_validTbl;
                                calcd.SupportTable = supTbl;
                            }
                        }
                        break;
                    case E_MEAS_MODE.DC:
                        {
                            var measDataDc = measData as DataMeasCsvDc;
                            isSucceeded = CalcDc(
                                measDataDc,
                                diameterMM,
                                massG,
                                trueDensityGCM3,
                                out calcd);
                            if (calcd != null)
                            {
                                CalcAverage(calcd, measDataDc.Footer.Common.IndexA, measDataDc.Footer.Common.IndexB);
                                calcd.ValidTable = m_validTbl;
                                calcd.SupportTable = supTbl;
                            }
                        }
                        break;
                    // Any other mode returns false with calcData left null.
                    default:
                        return false;
                }

                // When a mode method fails, calcd is already null here, so calcData is non-null
                // exactly when true is returned.
                calcData = calcd;
                return isSucceeded;
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as failure rather than propagated to the
                // caller.
                m_wlog.LogErr(e);
                return false;
            }
        }

        //------------------------------------------------------------
        /// <summary>
        /// 掃引測定データから粉体の諸パラメータを計算する
        /// </summary>
        /// <param name="measData">測定データ解析結果</param>
        /// <param name="diameterMM">試料直径(mm)</param>
        /// <param name="massG">試料質量(g)</param>
        /// <param name="trueDensityGCM3">真密度(g/cm3)</param>
        /// <param name="calcData">【OUT】瞬時値解析結果</param>
        /// <returns>成否</returns>
        private bool CalcSweep(
            DataMeasCsvSweep measData,
            int diameterMM,
            double massG,
            double trueDensityGCM3,
            out DataPowderParams calcData)
        {
            // Builds one DataPowderParamItem per record, in record order, so Items[i] matches
            // Records[i]; Dump relies on that pairing.
            DataPowderParams calcd = new DataPowderParams();
            calcData = null;

            foreach (var measDataRec in measData.Records)
            {
                DataPowderParamItem p = new DataPowderParamItem();

                var rec = measDataRec as DataMeasCsvDataSweep;
                // A single record of another type abandons the whole result: calcData stays null
                // and the items built so far are dropped.
                if (rec == null)
                {
                    return false;
                }

                p.Index = rec.Index;

                //--- 試料寸法
                p.DiameterMM = diameterMM;

                //--- 荷重(kN)
                p.LoadKN = rec.Data.Pressure.D;

                // Radius in mm from the integer diameter; the double cast avoids integer division,
                // so a 7 mm diameter gives 3.5, not 3.
                double RDi = (double)diameterMM / 2;

                // 内径断面積(mm^2)
                double area_mm2 = (RDi * RDi) * Math.PI;// = r^2 * π

                // 内径断面積(cm^2)
                double area_cm2 = (RDi / 10 * (RDi / 10)) * Math.PI;
                // For a 10 mm diameter: radius 5 mm, area 78.54 mm² and 0.7854 cm². Pressure then
                // divides newtons by mm², which is MPa: a 1 kN load gives 1000 / 78.54 ≈ 12.73
                // MPa.
                p.AreaSizeCM2 = area_cm2;

                //--- 載荷圧力(MPa) = 載荷重(N) / 内径断面積(mm^2)
                p.PressureMPa = CalcPressure(p.LoadKN * 1000, area_mm2);// N単位にして計算

                //--- 厚さ
                p.ThicknessMM = rec.Data.Thickness.D;

                //--- 質量
                p.MassG = massG;

                //--- 真密度
                p.TrueDensityGCm3 = trueDensityGCM3;

                //--- 温度(摂氏)
                p.TemperatureDeg = rec.Temp.D;

                //--- 温度(ケルビン) = 温度(摂氏) + 273.15
                p.TemperatureKelvin = CalcTemperatureKelvin(p.TemperatureDeg);

                //--- 嵩密度(g/cm^3) = 質量(g) / 厚さ(cm) / 内径断面積(cm^2)
                p.BulkDensityGCm3 = CalcBulkDensity(p.MassG, p.ThicknessMM, area_cm2);

                //--- 充填率(%) = 嵩密度 / 真密度 × 100
                p.FillRatePct = CalcFillRatePct(p.BulkDensityGCm3, trueDensityGCM3);

                //--- 空隙率(%) = 100 - 充填率
                p.VoidRationPct = CalcVoidRationPct(p.FillRatePct);

                //--- 直列等価抵抗(Rs)
                E_MEAS_VAL_ERR_LCR measStatus = E_MEAS_VAL_ERR_LCR.NORMAL;
                // Rs is kept only when the LCR status maps to success in CDevStatMgr.
                try
                {
                    measStatus = DS.Tools.CTools.EnumCast<E_MEAS_VAL_ERR_LCR>(rec.Data.Status);
                }
                catch (ArgumentException)
                {
                    // A status that EnumCast rejects with ArgumentException is treated as
                    // OTHER_ERR and judged by CDevStatMgr like any other status.
                    measStatus = E_MEAS_VAL_ERR_LCR.OTHER_ERR;
                }
                if (CDevStatMgr.GetStatus(measStatus) == E_STATUS.SUCCESS)
                {
                    p.RsRdcOhm = rec.Data.Rs.D;
                }
                else
                {
                    // A bad status marks Rs as NaN so that CalcAverage leaves it out.
                    p.RsRdcOhm = double.NaN;
                }

                //--- 並列抵抗(Rp)
                p.RpOhm = double.NaN;

                //--- 並列静電容量(Cp)
                p.CpF = double.NaN;

                //--- R
                p.ROhm = measData.Footer.Common.R;
                // フィッティングステータス
                DataMeasCsvFooterSweep footSweep = measData.Footer as DataMeasCsvFooterSweep;
                // Fitting status is copied only from a sweep footer; with another footer type the
                // items keep their defaults. In sweep mode Rp and Cp are NaN. The footer R, the
                // same for every record, feeds resistivity and conductivity with each record's
                // thickness. CalcCapacitance is gated by the relative-dielectric flag, which
                // SetValids clears for sweep, as it does the dielectric-constant flag, so
                // capacitance and both dielectric values come out NaN here.
                if (footSweep != null)
                {
                    p.FittingStatus1 = footSweep.FittingStatus1;
                    p.FittingStatus2 = footSweep.FittingStatus2;
                }

                //--- 体積抵抗率(Ω･cm) = R × 内径断面積(cm^2) / 厚さ(cm)
                p.VolumeResistivity = CalcVolumeResistivity(p.ThicknessMM, p.ROhm, area_cm2);

                //--- 導電率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.Conductivity = CalcConductivity(p.ThicknessMM, p.ROhm, area_cm2);

                //--- イオン伝導率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.IonConductivity = CalcIonConductivity(p.ThicknessMM, p.ROhm, area_cm2);

                // 静電容量(F) = - 1 / (2 × π × 周波数(Hz) × X(Ω))
                p.CapacitanceF = CalcCapacitance(rec.Data.Freq.D, rec.Data.X.D, rec.Data.Status);

                //--- 誘電率(F/m) = 静電容量(F) × 厚さ(m) / (内径面積(cm^2) / 10000) (単位の面積をcm^2に合わせている)
                p.DielectricConstantFM = CalcDielectricConstant(p.CapacitanceF, p.ThicknessMM, area_cm2);

                //--- 比誘電率 = 誘電率(F/m) / 真空の誘電率(F/m)
                p.RelativeDielectricConstant =
                    CalcRelativeDielectricConstant(
                        p.DielectricConstantFM,
                        p.DielectricConstantOfVacuumFM);

                //--- 計算結果を登録する
                calcd.Items.Add(p);
            }

            // Reached only after every record has been converted.
            calcData = calcd;
            return true;
        }

        //------------------------------------------------------------
        /// <summary>
        /// 連続測定ケースの測定データから粉体の諸パラメータを計算する
        /// </summary>
        /// <param name="measData">測定データ解析結果</param>
        /// <param name="diameterMM">試料直径(mm)</param>
        /// <param name="massG">試料質量(g)</param>
        /// <param name="trueDensityGCM3">真密度(g/cm3)</param>
        /// <param name="calcData">【OUT】瞬時値解析結果</param>
        /// <returns>成否</returns>
        private bool CalcCont(
            DataMeasCsvCont measData,
            int diameterMM,
            double massG,
            double trueDensityGCM3,
            out DataPowderParams calcData)
        {
            // Same per-record steps as sweep, except that the resistance-based values use Rp
            // computed from Rs and X, and the dielectric constant uses Cp.
            DataPowderParams calcd = new DataPowderParams();
            calcData = null;

            foreach (var measDataRec in measData.Records)
            {
                DataPowderParamItem p = new DataPowderParamItem();

                var rec = measDataRec as DataMeasCsvDataCont;
                if (rec == null)
                {
                    // As in sweep mode, one record of another type fails the whole calculation.
                    return false;
                }

                p.Index = rec.Index;

                //--- 試料寸法
                p.DiameterMM = diameterMM;

                //--- 荷重(kN)
                p.LoadKN = rec.Data.Pressure.D;
                
                // Area values are computed the same way as in sweep.
                double RDi = (double)diameterMM / 2;

                // 内径断面積(mm^2)
                double area_mm2 = (RDi * RDi) * Math.PI;// = r^2 * π

                // 内径断面積(cm^2)
                double area_cm2 = (RDi / 10 * (RDi / 10)) * Math.PI;
                // The formulas below read p.AreaSizeCM2 instead of the local variable; both hold
                // the same value.
                p.AreaSizeCM2 = area_cm2;

                //--- 載荷圧力(MPa) = 試料荷重(N) / 内径断面積(mm^2)
                p.PressureMPa = CalcPressure(p.LoadKN * 1000, area_mm2);// N単位にして計算

                //--- 厚さ
                p.ThicknessMM = rec.Data.Thickness.D;

                //--- 質量
                p.MassG = massG;

                //--- 真密度
                p.TrueDensityGCm3 = trueDensityGCM3;

                //--- 温度(摂氏)
                p.TemperatureDeg = rec.Temp.D;

                //--- 温度(ケルビン) = 温度(摂氏) + 273.15
                p.TemperatureKelvin = CalcTemperatureKelvin(p.TemperatureDeg);

                //--- 嵩密度(g/cm^3) = 質量(g) / 厚さ(cm) / 内径断面積(cm^2)
                p.BulkDensityGCm3 = CalcBulkDensity(p.MassG, p.ThicknessMM, p.AreaSizeCM2);

                //--- 充填率(%) = 嵩密度 / 真密度 × 100
                p.FillRatePct = CalcFillRatePct(p.BulkDensityGCm3, trueDensityGCM3);

                //--- 空隙率(%) = 100 - 充填率
                p.VoidRationPct = CalcVoidRationPct(p.FillRatePct);

                //--- 直列等価抵抗(Rs)
                E_MEAS_VAL_ERR_LCR measStatus = E_MEAS_VAL_ERR_LCR.NORMAL;
                // Status decoding matches sweep mode: a value that EnumCast rejects becomes
                // OTHER_ERR.
                try
                {
                    measStatus = DS.Tools.CTools.EnumCast<E_MEAS_VAL_ERR_LCR>(rec.Data.Status);
                }
                catch (ArgumentException)
                {
                    measStatus = E_MEAS_VAL_ERR_LCR.OTHER_ERR;
                }
                // Rs feeds Rp and Cp. Rp in turn drives the volume resistivity and both
                // conductivities, and Cp drives the dielectric constant. ROhm still records the
                // footer R, and CapacitanceF stays NaN because Cp takes its place.
                if (CDevStatMgr.GetStatus(measStatus) == E_STATUS.SUCCESS)
                {
                    p.RsRdcOhm = rec.Data.Rs.D;
                }
                else
                {
                    // CalcRp and CalcCp check the same status themselves, so a bad status makes Rp
                    // and Cp NaN as well.
                    p.RsRdcOhm = double.NaN;
                }

                //--- 並列抵抗(Rp)
                p.RpOhm = CalcRp(p.RsRdcOhm, rec.Data.X.D, rec.Data.Status);

                //--- 並列静電容量(Cp)
                p.CpF = CalcCp(p.RsRdcOhm, rec.Data.X.D, rec.Data.Freq.D, rec.Data.Status);

                //--- R
                p.ROhm = measData.Footer.Common.R;

                //--- 体積抵抗率(Ω･cm) = R × 内径断面積(cm^2) / 厚さ(cm)
                p.VolumeResistivity = CalcVolumeResistivity(p.ThicknessMM, p.RpOhm, p.AreaSizeCM2);

                //--- 導電率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.Conductivity = CalcConductivity(p.ThicknessMM, p.RpOhm, p.AreaSizeCM2);

                //--- イオン伝導率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.IonConductivity = CalcIonConductivity(p.ThicknessMM, p.RpOhm, p.AreaSizeCM2);

                //--- 静電容量(F)
                p.CapacitanceF = double.NaN;

                //--- 誘電率(F/m) = 静電容量(F) × 厚さ(m) / (内径面積(cm^2) / 10000) (単位の面積をcm^2に合わせている)
                p.DielectricConstantFM = CalcDielectricConstant(p.CpF, p.ThicknessMM, p.AreaSizeCM2);

                //--- 比誘電率 = 誘電率(F/m) / 真空の誘電率(F/m)
                p.RelativeDielectricConstant =
                    CalcRelativeDielectricConstant(
                        p.DielectricConstantFM,
                        p.DielectricConstantOfVacuumFM);

                //--- 計算結果を登録する
                calcd.Items.Add(p);
            }

            // Reached only after every record has been converted.
            calcData = calcd;
            return true;
        }

        //------------------------------------------------------------
        /// <summary>
        /// 直流測定ケースの測定データから粉体の諸パラメータを計算する
        /// </summary>
        /// <param name="measData">測定データ解析結果</param>
        /// <param name="diameterMM">試料直径(mm)</param>
        /// <param name="massG">試料質量(g)</param>
        /// <param name="trueDensityGCM3">真密度(g/cm3)</param>
        /// <param name="calcData">【OUT】瞬時値解析結果</param>
        /// <returns>成否</returns>
        private bool CalcDc(
            DataMeasCsvDc measData,
            int diameterMM,
            double massG,
            double trueDensityGCM3,
            out DataPowderParams calcData)
        {
            // DC version: resistance comes from Rdc, and the AC-only values (Rp, Cp, capacitance
            // and both dielectric constants) are set to NaN.
            DataPowderParams calcd = new DataPowderParams();
            calcData = null;

            foreach (var measDataRec in measData.Records)
            {
                DataPowderParamItem p = new DataPowderParamItem();

                var rec = measDataRec as DataMeasCsvDataDc;
                if (rec == null)
                {
                    // One record of another type fails the whole calculation, as in the AC modes.
                    return false;
                }

                p.Index = rec.Index;

                //--- 試料寸法
                p.DiameterMM = diameterMM;

                //--- 荷重(kN)
                p.LoadKN = rec.Data.Pressure.D;

                double RDi = (double)diameterMM / 2;

                // 内径断面積(mm^2)
                double area_mm2 = (RDi * RDi) * Math.PI;// = r^2 * π

                // 内径断面積(cm^2)
                double area_cm2 = (RDi / 10 * (RDi / 10)) * Math.PI;
                // Temperature in this mode is read from rec.Data.Temp, while SetValids judges
                // temperature validity from the record-level Temp of the first record.
                p.AreaSizeCM2 = area_cm2;

                //--- 載荷圧力(MPa) = 試料荷重(N) / 内径断面積(mm^2)
                p.PressureMPa = CalcPressure(p.LoadKN * 1000, area_mm2);// N単位にして計算

                //--- 厚さ
                p.ThicknessMM = rec.Data.Thickness.D;
                
                //--- 質量
                p.MassG = massG;

                //--- 真密度
                p.TrueDensityGCm3 = trueDensityGCM3;

                //--- 温度(摂氏)
                p.TemperatureDeg = rec.Data.Temp.D;

                //--- 温度(ケルビン) = 温度(摂氏) + 273.15
                p.TemperatureKelvin = CalcTemperatureKelvin(p.TemperatureDeg);

                //--- 嵩密度(g/cm^3) = 質量(g) / 厚さ(cm) / 内径断面積(cm^2)
                p.BulkDensityGCm3 = CalcBulkDensity(p.MassG, p.ThicknessMM, p.AreaSizeCM2);

                //--- 充填率(%) = 嵩密度 / 真密度 × 100
                p.FillRatePct = CalcFillRatePct(p.BulkDensityGCm3, trueDensityGCM3);

                //--- 空隙率(%) = 100 - 充填率
                p.VoidRationPct = CalcVoidRationPct(p.FillRatePct);

                //--- 直流抵抗(Rdc)
                if (rec.Data.Status == (int)E_MEAS_VAL_ERR_RM.NORMAL)
                {
                    // Rdc is kept only when the raw status equals the resistance-meter NORMAL
                    // code, with no CDevStatMgr mapping. Resistivity and conductivities below are
                    // computed from this value, so a bad status makes them NaN too.
                    p.RsRdcOhm = rec.Data.Rdc.D;
                }
                else
                {
                    // Ion conductivity still returns NaN whatever the status, because SetValids
                    // switches it off for DC.
                    p.RsRdcOhm = double.NaN;
                }

                //--- 並列抵抗(Rp)
                p.RpOhm = double.NaN;

                //--- 並列静電容量(Cp)
                p.CpF = double.NaN;

                //--- R
                p.ROhm = measData.Footer.Common.R;

                //--- 体積抵抗率(Ω･cm) = R × 内径断面積(cm^2) / 厚さ(cm)
                p.VolumeResistivity = CalcVolumeResistivity(p.ThicknessMM, p.RsRdcOhm, p.AreaSizeCM2);

                //--- 導電率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.Conductivity = CalcConductivity(p.ThicknessMM, p.RsRdcOhm, p.AreaSizeCM2);

                //--- イオン伝導率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                p.IonConductivity = CalcIonConductivity(p.ThicknessMM, p.RsRdcOhm, p.AreaSizeCM2);

                //--- 静電容量(F)
                p.CapacitanceF = double.NaN;

                //--- 誘電率(F/m)
                p.DielectricConstantFM = double.NaN;

                //--- 比誘電率
                p.RelativeDielectricConstant = double.NaN;

                //--- 計算結果を登録する
                calcd.Items.Add(p);
            }

            // Reached only after every record has been converted.
            calcData = calcd;
            return true;
        }

        //------------------------------------------------------------
        /// <summary>
        /// 計算結果に対して平均値を算出する。
        /// メソッド呼び出し前に
        /// calcData.Items内の各要素は各パラメータの計算を終えていなければならない。
        /// </summary>
        /// <param name="calcData">平均値算出対象のパラメータ</param>
        private void CalcAverage(DataPowderParams calcData)
        {
            // A fresh Average object is created even for an empty list, so callers can read
            // Average without a null check. Each parameter is averaged over the items whose value
            // is finite: Rs values 10, NaN and 20 average to 15. A parameter with no finite value
            // keeps whatever the new DataPowderParamItem was constructed with.
            calcData.Average = new DataPowderParamItem();

            if (calcData.Items.Count <= 0)
            {
                // 平均値のタイトル表示などを正しくするため、インスタンスだけ生成しておく
                return;
            }

            //--- 全レコード共通のパラメータは直接コピー
            calcData.Average.Index = 0;
            // Values common to all records are copied from the first item rather than averaged;
            // Index 0 marks the row as the average.
            calcData.Average.DiameterMM = calcData.Items[0].DiameterMM;
            calcData.Average.AreaSizeCM2 = calcData.Items[0].AreaSizeCM2;
            calcData.Average.MassG = calcData.Items[0].MassG;
            calcData.Average.TrueDensityGCm3 = calcData.Items[0].TrueDensityGCm3;
            calcData.Average.ROhm = calcData.Items[0].ROhm;
            calcData.Average.FittingStatus1 = calcData.Items[0].FittingStatus1;
            calcData.Average.FittingStatus2 = calcData.Items[0].FittingStatus2;

            //--- 平均値を計算する

            //--- 荷重(KN)
            var averageItems = calcData.Items.Where(item => !double.IsNaN(item.LoadKN) && !double.IsInfinity(item.LoadKN));
            // Any() guards Average, which throws InvalidOperationException on an empty sequence.
            if (averageItems.Any())
            {
                calcData.Average.LoadKN = averageItems.Average(item => item.LoadKN);
            }

            //--- 圧力(MPa)
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.PressureMPa) && !double.IsInfinity(item.PressureMPa));
            if (averageItems.Any())
            {
                calcData.Average.PressureMPa = averageItems.Average(item => item.PressureMPa);
            }

            //--- 厚さ(mm)
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.ThicknessMM) && !double.IsInfinity(item.ThicknessMM));
            if (averageItems.Any())
            {
                calcData.Average.ThicknessMM = averageItems.Average(item => item.ThicknessMM);
            }

            //--- 温度(摂氏)
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.TemperatureDeg) && !double.IsInfinity(item.TemperatureDeg));
            if (averageItems.Any())
            {
                calcData.Average.TemperatureDeg = averageItems.Average(item => item.TemperatureDeg);
            }

            //--- 温度(ケルビン)
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.TemperatureKelvin) && !double.IsInfinity(item.TemperatureKelvin));
            if (averageItems.Any())
            {
                calcData.Average.TemperatureKelvin = averageItems.Average(item => item.TemperatureKelvin);
            }

            //--- 嵩密度
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.BulkDensityGCm3) && !double.IsInfinity(item.BulkDensityGCm3));
            if (averageItems.Any())
            {
                calcData.Average.BulkDensityGCm3 = averageItems.Average(item => item.BulkDensityGCm3);
            }

            //--- 充填率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.FillRatePct) && !double.IsInfinity(item.FillRatePct));
            if (averageItems.Any())
            {
                calcData.Average.FillRatePct = averageItems.Average(item => item.FillRatePct);
            }

            //--- 空隙率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.VoidRationPct) && !double.IsInfinity(item.VoidRationPct));
            if (averageItems.Any())
            {
                calcData.Average.VoidRationPct = averageItems.Average(item => item.VoidRationPct);
            }

            //--- Rs / Rdc
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.RsRdcOhm) && !double.IsInfinity(item.RsRdcOhm));
            if (averageItems.Any())
            {
                calcData.Average.RsRdcOhm = averageItems.Average(item => item.RsRdcOhm);
            }

            //--- 体積抵抗率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.VolumeResistivity) && !double.IsInfinity(item.VolumeResistivity));
            if (averageItems.Any())
            {
                calcData.Average.VolumeResistivity = averageItems.Average(item => item.VolumeResistivity);
            }

            //--- 導電率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.Conductivity) && !double.IsInfinity(item.Conductivity));
            if (averageItems.Any())
            {
                calcData.Average.Conductivity = averageItems.Average(item => item.Conductivity);
            }

            //--- イオン伝導率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.IonConductivity) && !double.IsInfinity(item.IonConductivity));
            if (averageItems.Any())
            {
                calcData.Average.IonConductivity = averageItems.Average(item => item.IonConductivity);
            }

            //--- 比誘電率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.RelativeDielectricConstant) && !double.IsInfinity(item.RelativeDielectricConstant));
            if (averageItems.Any())
            {
                calcData.Average.RelativeDielectricConstant = averageItems.Average(item => item.RelativeDielectricConstant);
            }

            //--- 静電容量
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.CapacitanceF) && !double.IsInfinity(item.CapacitanceF));
            if (averageItems.Any())
            {
                calcData.Average.CapacitanceF = averageItems.Average(item => item.CapacitanceF);
            }

            //--- 誘電率
            averageItems = calcData.Items.Where(item => !double.IsNaN(item.DielectricConstantFM) && !double.IsInfinity(item.DielectricConstantFM));
            if (averageItems.Any())
            {
                calcData.Average.DielectricConstantFM = averageItems.Average(item => item.DielectricConstantFM);
            }
        }

        /// <summary>
        /// Same as the other overload, but it averages only the positions startIndex through
        /// endIndex, both inclusive; the shared fields still come from Items[0] even when that lies
        /// outside the range.
        /// </summary>
        private void CalcAverage(DataPowderParams calcData, int startIndex, int endIndex)
        {
            calcData.Average = new DataPowderParamItem();

            if (calcData.Items.Count <= 0)
            {
                // 平均値のタイトル表示などを正しくするため、インスタンスだけ生成しておく
                return;
            }

            //--- 全レコード共通のパラメータは直接コピー
            calcData.Average.Index = 0;
            // Copied before the range is cut, so these values do not depend on startIndex or
            // endIndex.
            calcData.Average.DiameterMM = calcData.Items[0].DiameterMM;
            calcData.Average.AreaSizeCM2 = calcData.Items[0].AreaSizeCM2;
            calcData.Average.MassG = calcData.Items[0].MassG;
            calcData.Average.TrueDensityGCm3 = calcData.Items[0].TrueDensityGCm3;
            calcData.Average.ROhm = calcData.Items[0].ROhm;
            calcData.Average.FittingStatus1 = calcData.Items[0].FittingStatus1;
            calcData.Average.FittingStatus2 = calcData.Items[0].FittingStatus2;

            //--- 平均値を計算する
            List<DataPowderParamItem> itemsInRange = calcData.Items.GetRange(startIndex, (endIndex - startIndex + 1));

            //--- 荷重(KN)
            var averageItems = itemsInRange.Where(item => !double.IsNaN(item.LoadKN) && !double.IsInfinity(item.LoadKN));
            // GetRange above takes endIndex − startIndex + 1 items: indices 2 and 5 take positions
            // 2, 3, 4 and 5. A range past the list end or a negative count throws there, and
            // Calculate reports failure. endIndex = startIndex − 1 gives an empty range, leaving
            // every averaged field at its default.
            if (averageItems.Any())
            {
                calcData.Average.LoadKN = averageItems.Average(item => item.LoadKN);
            }

            //--- 圧力(MPa)
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.PressureMPa) && !double.IsInfinity(item.PressureMPa));
            if (averageItems.Any())
            {
                calcData.Average.PressureMPa = averageItems.Average(item => item.PressureMPa);
            }

            //--- 厚さ(mm)
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.ThicknessMM) && !double.IsInfinity(item.ThicknessMM));
            if (averageItems.Any())
            {
                calcData.Average.ThicknessMM = averageItems.Average(item => item.ThicknessMM);
            }

            //--- 温度(摂氏)
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.TemperatureDeg) && !double.IsInfinity(item.TemperatureDeg));
            if (averageItems.Any())
            {
                calcData.Average.TemperatureDeg = averageItems.Average(item => item.TemperatureDeg);
            }

            //--- 温度(ケルビン)
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.TemperatureKelvin) && !double.IsInfinity(item.TemperatureKelvin));
            if (averageItems.Any())
            {
                calcData.Average.TemperatureKelvin = averageItems.Average(item => item.TemperatureKelvin);
            }

            //--- 嵩密度
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.BulkDensityGCm3) && !double.IsInfinity(item.BulkDensityGCm3));
            if (averageItems.Any())
            {
                calcData.Average.BulkDensityGCm3 = averageItems.Average(item => item.BulkDensityGCm3);
            }

            //--- 充填率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.FillRatePct) && !double.IsInfinity(item.FillRatePct));
            if (averageItems.Any())
            {
                calcData.Average.FillRatePct = averageItems.Average(item => item.FillRatePct);
            }

            //--- 空隙率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.VoidRationPct) && !double.IsInfinity(item.VoidRationPct));
            if (averageItems.Any())
            {
                calcData.Average.VoidRationPct = averageItems.Average(item => item.VoidRationPct);
            }

            //--- Rs / Rdc
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.RsRdcOhm) && !double.IsInfinity(item.RsRdcOhm));
            if (averageItems.Any())
            {
                calcData.Average.RsRdcOhm = averageItems.Average(item => item.RsRdcOhm);
            }

            //--- 体積抵抗率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.VolumeResistivity) && !double.IsInfinity(item.VolumeResistivity));
            if (averageItems.Any())
            {
                calcData.Average.VolumeResistivity = averageItems.Average(item => item.VolumeResistivity);
            }

            //--- 導電率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.Conductivity) && !double.IsInfinity(item.Conductivity));
            if (averageItems.Any())
            {
                calcData.Average.Conductivity = averageItems.Average(item => item.Conductivity);
            }

            //--- イオン伝導率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.IonConductivity) && !double.IsInfinity(item.IonConductivity));
            if (averageItems.Any())
            {
                calcData.Average.IonConductivity = averageItems.Average(item => item.IonConductivity);
            }

            //--- 比誘電率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.RelativeDielectricConstant) && !double.IsInfinity(item.RelativeDielectricConstant));
            if (averageItems.Any())
            {
                calcData.Average.RelativeDielectricConstant = averageItems.Average(item => item.RelativeDielectricConstant);
            }

            //--- 静電容量
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.CapacitanceF) && !double.IsInfinity(item.CapacitanceF));
            if (averageItems.Any())
            {
                calcData.Average.CapacitanceF = averageItems.Average(item => item.CapacitanceF);
            }

            //--- 誘電率
            averageItems = itemsInRange.Where(item => !double.IsNaN(item.DielectricConstantFM) && !double.IsInfinity(item.DielectricConstantFM));
            if (averageItems.Any())
            {
                calcData.Average.DielectricConstantFM = averageItems.Average(item => item.DielectricConstantFM);
            }
        }
        
        /// <summary>
        /// 算出できる各項目の有効無効を設定する
        /// </summary>
        /// <param name="validTbl">有効テーブル</param>
        /// <param name="supTbl">サポートテーブル</param>
        /// <param name="mode">測定モード</param>
        /// <param name="measData">測定データ</param>
        private void SetValids(
            Dictionary<E_POWDER_PARAM, bool> validTbl,
            Dictionary<E_POWDER_PARAM, bool> supTbl,
            E_MEAS_MODE mode,
            IDataMeasCsv measData)
        {
            // Fills validTbl for the parameters and may clear entries in supTbl. A first pass
            // decides from the record count, header and footer, then the mode switch overrides
            // what that mode cannot produce. validTbl gates the Calc helpers; supTbl belongs to
            // the result and is later attached to it again.
            bool isValid = false;

            //--- 全ケースで算出できないものを除く
            if (measData.Records.Count <= 0)
            {
                // With no records, only mass and, if given, true density count as valid; every
                // record-based value is off.
                SetDicTbl(validTbl, E_POWDER_PARAM.LOAD_KN, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.PRESS_MPA, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.THICKNESS, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.MASS, true);
                // IsNan calls Trim, so a null TrueDensity string throws here and Calculate reports
                // failure.
                isValid = IsNan(measData.Header.Sample.TrueDensity) ? false : true;
                SetDicTbl(validTbl, E_POWDER_PARAM.TRUE_DENSITY, isValid);
                SetDicTbl(validTbl, E_POWDER_PARAM.TEMPERATURE_DEG, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.TEMPERATURE_K, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.BULK_DENSITY, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.FILL_RATE, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.VOID_RATION, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.RS_RDC, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.RP, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.CP, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.R, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.CONDUCTIVITY, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.ION_CONDUCTIVITY, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.VOLUME_RESISTIVITY, false);
                SetDicTbl(validTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, false);
            }
            else
            {
                //--- 荷重(kN)
                SetDicTbl(validTbl, E_POWDER_PARAM.LOAD_KN, true);
                //--- 圧力(MPa)
                SetDicTbl(validTbl, E_POWDER_PARAM.PRESS_MPA, true);
                //--- 厚さ(mm)
                SetDicTbl(validTbl, E_POWDER_PARAM.THICKNESS, true);
                //--- 質量(g)
                SetDicTbl(validTbl, E_POWDER_PARAM.MASS, true);
                //--- 真密度(g/cm3)
                isValid = IsNan(measData.Header.Sample.TrueDensity) ? false : true;
                // True density is invalid when the header text is blank or "nan" in any letter
                // case; other text counts as valid here even if it later fails to parse.
                SetDicTbl(validTbl, E_POWDER_PARAM.TRUE_DENSITY, isValid);
                //--- 温度(摂氏)
                isValid = double.IsNaN(measData.Records[0].Temp.D) ? false : true;
                // Both temperature flags follow only the first record's temperature.
                SetDicTbl(validTbl, E_POWDER_PARAM.TEMPERATURE_DEG, isValid);
                //--- 温度(ケルビン)
                SetDicTbl(validTbl, E_POWDER_PARAM.TEMPERATURE_K, isValid);
                //--- 嵩密度(g/cm^3) = 質量(g) / 厚さ(cm) / 内径断面積(cm^2)
                SetDicTbl(validTbl, E_POWDER_PARAM.BULK_DENSITY, true);
                //--- 充填率(%) = 嵩密度 / 真密度 × 100
                isValid = validTbl[E_POWDER_PARAM.TRUE_DENSITY];
                // Fill and void rates depend on true density, so they copy its flag.
                SetDicTbl(validTbl, E_POWDER_PARAM.FILL_RATE, isValid);
                //--- 空隙率(%) = 100 - 充填率
                SetDicTbl(validTbl, E_POWDER_PARAM.VOID_RATION, isValid);
                //--- 直列等価抵抗(Rs) / 直流抵抗(Rdc)
                SetDicTbl(validTbl, E_POWDER_PARAM.RS_RDC, true);
                //--- 並列抵抗(Rp)
                SetDicTbl(validTbl, E_POWDER_PARAM.RP, true);
                //--- 並列静電容量(Cp)
                SetDicTbl(validTbl, E_POWDER_PARAM.CP, true);
                //--- R
                SetDicTbl(validTbl, E_POWDER_PARAM.R, true);
                //--- 体積抵抗率(Ω･cm) = R × 内径断面積(cm^2) / 厚さ(cm)
                //導電率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                //イオン伝導率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                isValid = (measData.Footer.Common.R == CDCRWrapper.GetDcrDefaultValue()) ? false : true;
                // When the footer R equals the DCR default value, resistivity, both conductivities
                // and both dielectric constants are marked invalid; the dielectric flags reuse
                // this same R-based result.
                SetDicTbl(validTbl, E_POWDER_PARAM.CONDUCTIVITY, isValid);
                SetDicTbl(validTbl, E_POWDER_PARAM.ION_CONDUCTIVITY, isValid);
                SetDicTbl(validTbl, E_POWDER_PARAM.VOLUME_RESISTIVITY, isValid);
                //--- 誘電率(F/m) = 静電容量(F) × 厚さ(m) / (内径面積(cm^2) / 10000) (単位の面積をcm^2に合わせている)
                SetDicTbl(validTbl, E_POWDER_PARAM.DIELECTRIC_CONSTANT, isValid);
                //--- 比誘電率 = 誘電率(F/m) / 真空の誘電率(F/m)
                SetDicTbl(validTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, isValid);
            }

            //--- ケース固有のもの
            switch (mode)
            {
                // Sweep cannot supply Rp, Cp or the dielectric constants. The dielectric pair is
                // also cleared in supTbl, so it is marked unsupported, not merely invalid.
                case E_MEAS_MODE.AC_SWEEP:
                    //--- 並列抵抗(Rp)
                    SetDicTbl(validTbl, E_POWDER_PARAM.RP, false);
                    //--- 並列静電容量(Cp)
                    SetDicTbl(validTbl, E_POWDER_PARAM.CP, false);

                    //--- 誘電率(F/m) = 静電容量(F) × 厚さ(m) / (内径面積(cm^2) / 10000) (単位の面積をcm^2に合わせている)
                    SetDicTbl(validTbl, E_POWDER_PARAM.DIELECTRIC_CONSTANT, false);
                    SetDicTbl(supTbl, E_POWDER_PARAM.DIELECTRIC_CONSTANT, false);

                    //--- 比誘電率 = 誘電率(F/m) / 真空の誘電率(F/m)
                    SetDicTbl(validTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, false);
                    SetDicTbl(supTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, false);
                    break;
                // DC turns off Rp, Cp, ion conductivity and both dielectric constants, the last
                // three also in supTbl. AC_CONT has no case here and keeps the first pass
                // unchanged.
                case E_MEAS_MODE.DC:
                    //--- 並列抵抗(Rp)
                    SetDicTbl(validTbl, E_POWDER_PARAM.RP, false);
                    //--- 並列静電容量(Cp)
                    SetDicTbl(validTbl, E_POWDER_PARAM.CP, false);

                    //--- イオン伝導率(S/cm) = 厚さ(cm) / R / 内径断面積(cm^2)
                    SetDicTbl(validTbl, E_POWDER_PARAM.ION_CONDUCTIVITY, false);
                    SetDicTbl(supTbl, E_POWDER_PARAM.ION_CONDUCTIVITY, false);

                    //--- 誘電率(F/m) = 静電容量(F) × 厚さ(m) / (内径面積(cm^2) / 10000) (単位の面積をcm^2に合わせている)
                    SetDicTbl(validTbl, E_POWDER_PARAM.DIELECTRIC_CONSTANT, false);
                    SetDicTbl(supTbl, E_POWDER_PARAM.DIELECTRIC_CONSTANT, false);

                    //--- 比誘電率 = 誘電率(F/m) / 真空の誘電率(F/m)
                    SetDicTbl(validTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, false);
                    SetDicTbl(supTbl, E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT, false);
                    break;
            }
        }

        #region Val/Sup Table取得設定

        /// <summary>
        /// Add-or-overwrite: unlike Dictionary.Add, a repeated key replaces the old value instead
        /// of throwing. SetValids needs this because the mode pass overwrites entries set in the
        /// first pass.
        /// </summary>
        private void SetDicTbl(Dictionary<E_POWDER_PARAM, bool> tbl, E_POWDER_PARAM key, bool value)
        {
            if (tbl.ContainsKey(key))
            {
                tbl[key] = value;
            }
            else
            {
                tbl.Add(key, value);
            }
        }
        #endregion


        #region Helpers
        // NaNを表す文字列かどうかを判定する
        private bool IsNan(string value)
        {
            // Blank or whitespace-only text counts as NaN; a null value throws at Trim.
            if (string.IsNullOrEmpty(value.Trim()))
            {
                return true;
            }
            // Case-insensitive match on the word nan after trimming, so " NaN " and "NAN" both
            // return true.
            if ("Nan".ToLower() == value.Trim().ToLower())
            {
                return true;
            }
            return false;
        }

        // NANを表す文字列をdouble.Nanと見なしてDouble型に変換する。
        // それ以外はDouble.TryParse
        private bool ParseDouble(string value, out double dValue)
        {
            // Returns the helper's result unchanged; dValue is whatever the helper wrote.
            if (DS.Tools.CTools.TryParseDoubleSupportUniqNaN(value, out dValue, ""))
            {
                return true;
            }
            return false;
        }

        // Int.TryParseのラップ
        private bool ParseInt(string value, out int iValue)
        {
            // Plain Int32.TryParse with the current culture; on failure iValue is 0.
            if (Int32.TryParse(value, out iValue))
            {
                return true;
            }
            return false;
        }

        // 圧力
        private double CalcPressure(double loadKN, double areaMM2)
        {
            // Each helper below first checks its own flag in m_validTbl and returns NaN when it is
            // off.
            if (!m_validTbl[E_POWDER_PARAM.PRESS_MPA])
            { return double.NaN; }
            // Callers pass newtons despite the parameter name, and N / mm² equals MPa.
            return loadKN / areaMM2;
        }

        // 嵩密度
        private double CalcBulkDensity(double massG, double thicknessMM, double areaCM2)
        {
            if (!m_validTbl[E_POWDER_PARAM.BULK_DENSITY])
            { return double.NaN; }

            // Thickness is converted from mm to cm. Example: 1 g, 5 mm (0.5 cm) and 0.7854 cm²
            // give 1 / 0.5 / 0.7854 ≈ 2.546 g/cm³. A zero thickness gives infinity, which
            // CalcAverage leaves out.
            return massG / (thicknessMM / 10) / areaCM2;
        }

        // 充填率
        private double CalcFillRatePct(double bulkDensity, double trueDensityGCm3)
        {
            if (!m_validTbl[E_POWDER_PARAM.FILL_RATE])
            { return double.NaN; }

            // A bulk density of 2.546 over a true density of 5.0 gives ≈ 50.9 %; a NaN true
            // density gives NaN.
            return (bulkDensity / trueDensityGCm3) * 100;
        }
        
        // 空隙率
        private double CalcVoidRationPct(double fillRatePct)
        {
            if (!m_validTbl[E_POWDER_PARAM.VOID_RATION])
            { return double.NaN; }

            // A fill rate of ≈ 50.9 % leaves ≈ 49.1 % void; NaN stays NaN.
            return 100 - fillRatePct;
        }

        // 絶対温度
        private double CalcTemperatureKelvin(double temperatureDeg)
        {
            if (!m_validTbl[E_POWDER_PARAM.TEMPERATURE_K])
            { return double.NaN; }

            // 25 °C becomes 298.15 K.
            return (temperatureDeg + TEMP_KELVIN_OFFSET);
        }

        // 導電率
        private double CalcConductivity(double thicknessMM, double ROhm, double areaCM2)
        {
            if (!m_validTbl[E_POWDER_PARAM.CONDUCTIVITY])
            { return double.NaN; }

            // Thickness in cm / R / area. With 5 mm, 100 Ω and 0.7854 cm²: 0.5 / 100 / 0.7854 ≈
            // 0.006366 S/cm. A zero R gives infinity.
            return (thicknessMM / 10) / ROhm / areaCM2;
        }

        // イオン伝導率
        private double CalcIonConductivity(double thicknessMM, double ROhm, double areaCM2)
        {
            if (!m_validTbl[E_POWDER_PARAM.ION_CONDUCTIVITY])
            { return double.NaN; }

            // Same formula as CalcConductivity; only the validity flag differs, which is how DC
            // mode gets NaN here while conductivity stays available.
            return (thicknessMM / 10) / ROhm / areaCM2;
        }
        
        // 体積抵抗率
        private double CalcVolumeResistivity(double thicknessMM, double ROhm, double areaCM2)
        {
            if (!m_validTbl[E_POWDER_PARAM.VOLUME_RESISTIVITY])
            { return double.NaN; }

            // Reciprocal of conductivity: 100 × 0.7854 / 0.5 ≈ 157.1 Ω·cm for the example above.
            return ROhm * areaCM2 / (thicknessMM / 10);
        }

        // 静電容量
        // 測定ステータスが正常でない場合は計算しない
        private double CalcCapacitance(double FreqHz, double XOhm, int measStatus)
        {
            // Gated by the relative-dielectric-constant flag rather than a capacitance flag of its
            // own.
            if (!m_validTbl[E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT])
            { return double.NaN; }

            // Status codes not defined in E_MEAS_VAL_ERR_LCR give NaN before the value is cast to
            // the enum.
            if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), measStatus))
            { return double.NaN; }

            E_MEAS_VAL_ERR_LCR lcrStatus = (E_MEAS_VAL_ERR_LCR)measStatus;
            if (CDevStatMgr.GetStatus(lcrStatus) != E_STATUS.SUCCESS)
            { return double.NaN; }

            // C = −1 / (2πfX). With f = 1000 Hz and X = −1000 Ω, C = 1 / (6.283 × 10⁶) ≈ 1.59 ×
            // 10⁻⁷ F. A positive X gives a negative capacitance, and a zero frequency or X gives
            // infinity.
            return 1 / ((-2) * Math.PI * FreqHz * XOhm);
        }

        // 誘電率
        private double CalcDielectricConstant(double capacitanceF, double thicknessMM, double areaCM2)
        {
            if (!m_validTbl[E_POWDER_PARAM.DIELECTRIC_CONSTANT])
            { return double.NaN; }

            // NaN or infinite inputs short-circuit to NaN.
            if (double.IsNaN(capacitanceF) || double.IsInfinity(capacitanceF) ||
                double.IsNaN(thicknessMM) || double.IsInfinity(thicknessMM) ||
                double.IsNaN(areaCM2) || double.IsInfinity(areaCM2))
            { return double.NaN; }

            // mm → m by /1000 and cm² → m² by /10000. Example: 1 pF, 5 mm and 0.7854 cm² give
            // 1e-12 × 0.005 / 7.854e-5 ≈ 6.37 × 10⁻¹¹ F/m.
            return capacitanceF * (thicknessMM / 1000) / (areaCM2 / 100 / 100);
        }

        // 比誘電率
        private double CalcRelativeDielectricConstant(double dielectricConstantFM, double dielectricConstantOfVacuumFM)
        {
            if (!m_validTbl[E_POWDER_PARAM.RELATIVE_DIELECTRIC_CONSTANT])
            { return double.NaN; }

            if (double.IsNaN(dielectricConstantFM) || double.IsInfinity(dielectricConstantFM) ||
                double.IsNaN(dielectricConstantOfVacuumFM) || double.IsInfinity(dielectricConstantOfVacuumFM))
            { return double.NaN; }

            // The vacuum permittivity is passed in from each item's DielectricConstantOfVacuumFM
            // property.
            return dielectricConstantFM / dielectricConstantOfVacuumFM;
        }
        
        // Rp
        private double CalcRp(double RsOhm, double XOhm, int measStatus)
        {
            // The flag and status checks follow the same pattern as CalcCapacitance; the formula
            // itself is in GetRp.
            if (!m_validTbl[E_POWDER_PARAM.RP])
            { return double.NaN; }
            
            if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), measStatus))
            { return double.NaN; }

            E_MEAS_VAL_ERR_LCR lcrStatus = (E_MEAS_VAL_ERR_LCR)measStatus;
            if (CDevStatMgr.GetStatus(lcrStatus) != E_STATUS.SUCCESS)
            { return double.NaN; }

            return GetRp(RsOhm, XOhm);
        }

        // Cp
        private double CalcCp(double RsOhm, double XOhm, double FreqHz, int measStatus)
        {
            if (!m_validTbl[E_POWDER_PARAM.CP])
            { return double.NaN; }
            
            if (!Enum.IsDefined(typeof(E_MEAS_VAL_ERR_LCR), measStatus))
            { return double.NaN; }

            E_MEAS_VAL_ERR_LCR lcrStatus = (E_MEAS_VAL_ERR_LCR)measStatus;
            if (CDevStatMgr.GetStatus(lcrStatus) != E_STATUS.SUCCESS)
            { return double.NaN; }

            // Cp = −X / (2πf (Rs² + X²)). Example: f = 1000 Hz, Rs = 0 and X = −100 Ω give 100 /
            // (6283.2 × 10000) ≈ 1.59 × 10⁻⁶ F.
            return (-1) / ((2 * Math.PI) * FreqHz) * XOhm / (Math.Pow(RsOhm, 2) + Math.Pow(XOhm, 2));
        }
        #endregion

        //------------------------------------------------------------
        /// <summary>
        /// 計算結果をcsvファイルにダンプする。
        /// </summary>
        /// <param name="measCsvFilePath">測定結果ファイル</param>
        /// <param name="calcData">計算結果</param>
        /// <param name="csvData">測定データ</param>
        public void Dump(string measCsvFilePath, IDataPowderParams calcData, IDataMeasCsv csvData)
        {
            // Writes one header row and one row per item; an empty result writes nothing and
            // creates no folder. Each row's extra Frequency and X cells come from
            // csvData.Records[i], so the items must line up one to one with the records, as the
            // Calc methods produce them.
            if (calcData.Items.Count <= 0)
            { return; }

            try
            {
                // The delimiter is fetched once here; GetMeasCsvRecordOptionString fetches it
                // again for each row.
                string delimiter = DS.Helper.CAppCsv.GetCsvDelimiter();

                //--- 出力フォルダ
                string sout_path =
                    System.IO.Path.Combine(CGDefine.AppDataPath, m_appIni.Debug_DebugDataFolder.TrimStart('.', '\\'));
                // Leading dots and backslashes were trimmed from the configured folder, because
                // Path.Combine would otherwise discard AppDataPath for a path starting with a
                // backslash; ".\Debug" thus ends up as AppDataPath\Debug. CreateDirectory also
                // creates any missing parent folders.
                if (!System.IO.Directory.Exists(sout_path))
                {
                    System.IO.Directory.CreateDirectory(sout_path);
                }

                // For a measurement file M001.csv the output is named
                // PdrPar_M001_(yyyyMMddHHmmss).csv with the current local time; append is false,
                // so an existing file of that name is replaced.
                string measFileNameWithoutExtension =
                    System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(measCsvFilePath));

                //--- 出力ファイル名(PdrPar～)
                string sout_fname =
                    "PdrPar"
                    + "_" + measFileNameWithoutExtension
                    + "_(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ")"
                    + ".csv";

                //--- 出力ファイルストリーム
                using (System.IO.StreamWriter sw =
                    new System.IO.StreamWriter(System.IO.Path.Combine(sout_path, sout_fname), false, Encoding.UTF8))
                {
                    // Header row: the first item's header-mode CSV string plus the two extra
                    // columns. Encoding.UTF8 makes StreamWriter write a byte order mark first.
                    sw.WriteLine(
                        calcData.Items[0].ToCsvString(delimiter, true) + delimiter +
                        "Frequency" + delimiter + "X");
                    int i = 0;
                    foreach (var itm in calcData.Items)
                    {
                        // The mode used for the extra cells comes from the file header's device,
                        // not from the mode passed to Calculate.
                        string wstr = itm.ToCsvString(delimiter);
                        wstr +=
                            delimiter + GetMeasCsvRecordOptionString(
                                csvData.Header.MeasDevice.GetMeasMode(), csvData.Records[i]);
                        sw.WriteLine(wstr);
                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; Dump returns normally either way.
                m_wlog.LogErr(e);
            }
        }

        /// <summary>
        /// 測定レコードの周波数とXを区切り文字で連結した文字列を返す
        /// </summary>
        /// <param name="mode">測定モード</param>
        /// <param name="record">測定レコード</param>
        /// <returns>出力文字列</returns>
        private string GetMeasCsvRecordOptionString(E_MEAS_MODE mode, IDataMeasRecord record)
        {
            // Returns the two extra cells for a record as frequency, delimiter, X; or a lone
            // delimiter, meaning two empty cells, when the mode has no such values or the record
            // is of another type.
            string delimiter = DS.Helper.CAppCsv.GetCsvDelimiter();

            switch (mode)
            {
                case E_MEAS_MODE.AC_CONT:
                    {
                        var rec = record as DataMeasCsvDataCont;
                        if (rec == null)
                        { return delimiter; }
                        return $"{rec.Data.Freq.D}{delimiter}{rec.Data.X.D}";
                    }
                case E_MEAS_MODE.DC:
                    {
                        // DC records supply no frequency or X here, so both cells stay empty.
                        return delimiter;
                    }
                case E_MEAS_MODE.AC_SWEEP:
                // Unknown modes are handled like sweep.
                default:
                    {
                        var rec = record as DataMeasCsvDataSweep;
                        if (rec == null)
                        { return delimiter; }
                        return $"{rec.Data.Freq.D}{delimiter}{rec.Data.X.D}";
                    }
            }
        }

        #endregion
    }
}
