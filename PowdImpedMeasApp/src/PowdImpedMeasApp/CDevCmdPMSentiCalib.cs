/*
 * Reads or writes a pressure meter's sensitivity calibration value. The caller passes a
 * CDevCmdPMSentiCalibOption through SetOption, and its ECmdType picks the direction. A READ fills
 * Value, Format and IsSuccess into that same object, which Output then returns. A WRITE sends
 * Value with Format, and Output returns null. Exceptions in Execute are logged and turned into a
 * false return.
 */
using System;

using DS.LogSpace;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Acts both as the request and, for READ, as the result object.
    /// </summary>
    public class CDevCmdPMSentiCalibOption : IDataDevOutput
    {
        public enum E_CMD_TYPE
        {
            WRITE,
            READ,
        }

        public const string DEFAULT_FORMAT = "+99.99";

        public bool IsSuccess { get; set; }

        public E_CMD_TYPE ECmdType { get; set; }

        public double Value { get; set; }

        public string Format { get; set; } = DEFAULT_FORMAT;
    }

    /// <summary>
    /// 感度校正（電流トランス感度）値を読み／書きコマンド
    /// </summary>
    internal class CDevCmdPMSentiCalib : CDevCmdBase
    {
        /// <summary>
        /// Until SetOption is called, ECmdType is WRITE, the first enum value, and Value is 0.
        /// </summary>
        private CDevCmdPMSentiCalibOption m_optInfo = new CDevCmdPMSentiCalibOption();

        public CDevCmdPMSentiCalib(ILocalLog logger, IDevBase dev, string name) : base(logger, dev)
        {
            this.m_commandName = name;

            // Rejects any device that is not a CPressureMeter when the command is built.
            if (!(dev is CPressureMeter))
            {
                throw new ArgumentException("This command(Sensitivity calibration) not support device. (" + dev.Name + ")");
            }
        }

        /// <summary>
        /// Ignores inData; the work to do comes only from SetOption.
        /// </summary>
        public override bool Init(object inData = null, CDevCommandInfo info = null)
        {
            this.m_commandInfo = info;
            return true;
        }

        public override bool Execute()
        {
            try
            {
                if (!(this.m_dev is CPressureMeter dev))
                {
                    this.m_wlog.LogErr("Not set Pressure Meter device in command.(" + this.GetName() + ")");
                    this.SetErr(E_DEV_CMD_ERR.ERR_INTERNAL);
                    return false;
                }

                if (this.m_optInfo.ECmdType == CDevCmdPMSentiCalibOption.E_CMD_TYPE.READ)
                {
                    lock (dev)
                    {
                        // On a failed read the option object is left unchanged, and IsSuccess
                        // keeps its earlier value.
                        if (!dev.ReadSensitiveCalibrationValue(out var value, out var fmt))
                        {
                            this.m_wlog.LogErr($"Failed to read sensitive calibration value.(dtl:{dev.LastErrCode})");
                            return false;
                        }
                        this.m_optInfo.Value = value;
                        this.m_optInfo.Format = fmt;
                        this.m_optInfo.IsSuccess = true;
                    }
                }
                else
                {
                    // Copies the values before taking the lock, so the values logged on failure
                    // are the ones that were sent.
                    var value = this.m_optInfo.Value;
                    var fmt = this.m_optInfo.Format;
                    lock (dev)
                    {
                        if (!dev.WriteSensitiveCalibrationValue(value, fmt))
                        {
                            this.m_wlog.LogErr($"Failed to write sensitive calibration value.({value}/{fmt}, dtl:{dev.LastErrCode})");
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                this.m_wlog.LogErr(ex);
                // Unlike the other commands, an exception does not propagate here; the caller only
                // sees false.
                return false;
            }
        }

        /// <summary>
        /// 実行用情報を設定する。
        /// </summary>
        /// <param name="option"></param>
        public override void SetOption(object option)
        {
            try
            {
                if (!(option is CDevCmdPMSentiCalibOption info))
                {
                    throw new ArgumentException($"Argument type is NG. ({option.GetType()})");
                }
                // Keeps the caller's object, so a READ writes its result directly into the
                // instance the caller holds.
                this.m_optInfo = info;
            }
            catch (Exception ex)
            {
                this.m_wlog.LogErr(ex);
                throw;
            }
        }

        /// <summary>
        /// 実行結果を取得する。
        /// </summary>
        /// <returns></returns>
        public override IDataDevOutput Output()
        {
            // A write produces no readable result.
            if (this.m_optInfo.ECmdType == CDevCmdPMSentiCalibOption.E_CMD_TYPE.WRITE) return null;
            return this.m_optInfo;
        }
    }
}
