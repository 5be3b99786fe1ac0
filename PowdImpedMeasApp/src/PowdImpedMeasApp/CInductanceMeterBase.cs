using DS.LogSpace;
using DS.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowdImpedMeasApp
{
    class CInductanceMeterBase : CDevBase, IDevMeasBase
    {
        #region デバッグ用スイッチ
#if DEBUG
        // 接続確認不具合対応後の問題特定に利用
        protected const string DebugSwCheckConnErr = @".\XLCR";
#endif
        #endregion

        // メッセージ表示可能エラー（優先順：正常値・エラー・警告）
        // 優先順は m_measValErrTblのItem2で管理
        private readonly List<E_MEAS_VAL_ERR_LCR> m_valErrPrty;

        private readonly int COMM_TIMEOUT_MS = 0;
        private readonly int MEAS_COMM_TIMEOUT_MS = 0;

        /// <summary>
        /// IDN確認用文字列
        /// </summary>
        private const string SEARCH_RES_KEY = "IM";

        /// <summary>
        /// 測定条件情報
        /// </summary>
        DataMeasCondition m_measCondition = null;

        /// <summary>
        /// 最後に取得した測定値のError
        /// NORMAL以外で同じ値は、ログ出力しない
        /// </summary>
        E_MEAS_VAL_ERR_LCR m_eValErrBk = E_MEAS_VAL_ERR_LCR.NORMAL;

        private readonly Dictionary<E_ERR_COMM, E_ERR_CODE> m_convErrCdTbl = new Dictionary<E_ERR_COMM, E_ERR_CODE>()
        {
            { E_ERR_COMM.NONE,                  E_ERR_CODE.NONE                     },
            { E_ERR_COMM.PROG_ERR,              E_ERR_CODE.PROG_ERR                 },
            { E_ERR_COMM.NOT_FOUND_PORT,        E_ERR_CODE.NOT_FOUND_PORT           },
            { E_ERR_COMM.CHKEC_DEVICE_FAILED,   E_ERR_CODE.CHKEC_DEVICE_FAILED      },
            { E_ERR_COMM.CONNECT_FAILED,        E_ERR_CODE.CONNECT_FAILED           },
            { E_ERR_COMM.SEND_FAILED,           E_ERR_CODE.SEND_FAILED              },
            { E_ERR_COMM.SEND_TIMEOUT,          E_ERR_CODE.SEND_TIMEOUT             },
            { E_ERR_COMM.RECV_FAILED,           E_ERR_CODE.RECV_FAILED              },
            { E_ERR_COMM.RECV_TIMEOUT,          E_ERR_CODE.RECV_TIMEOUT             },
            { E_ERR_COMM.NOT_OPEN_PORT,         E_ERR_CODE.NOT_OPEN_PORT            },
            { E_ERR_COMM.RECV_STOP,             E_ERR_CODE.RECV_STOP                },
        };

        // 結果判定, Item2はm_valErrPrty内におけるindex
        private readonly Dictionary<int, (E_MEAS_VAL_ERR_LCR, int)> m_measValErrTbl = new Dictionary<int, (E_MEAS_VAL_ERR_LCR, int)>()
        {
            { +9, ( E_MEAS_VAL_ERR_LCR.SAMPLE_ERR,  0) },
            { 19, ( E_MEAS_VAL_ERR_LCR.OVER_CURR,   1) },
            { 17, ( E_MEAS_VAL_ERR_LCR.NC_A_HL,     2) },
            { 16, ( E_MEAS_VAL_ERR_LCR.NC_A_L,      3) },
            { 15, ( E_MEAS_VAL_ERR_LCR.NC_A_H,      4) },
            { 14, ( E_MEAS_VAL_ERR_LCR.NC_B_HL,     5) },
            { 13, ( E_MEAS_VAL_ERR_LCR.NC_B_L,      6) },
            { 12, ( E_MEAS_VAL_ERR_LCR.NC_B_H,      7) },
            { -7, ( E_MEAS_VAL_ERR_LCR.MINUS_OVER,  8) },
            { +7, ( E_MEAS_VAL_ERR_LCR.PLUS_OVER,   9) },
            { +5, ( E_MEAS_VAL_ERR_LCR.HI_Z_OUT,   10) },
            { +4, ( E_MEAS_VAL_ERR_LCR.LEVEL_ERR,  11) },
            { +3, ( E_MEAS_VAL_ERR_LCR.DISP_OUT,   12) },
            { 18, ( E_MEAS_VAL_ERR_LCR.TC_ERR,     13) },
            { +2, ( E_MEAS_VAL_ERR_LCR.REF_VAL_OUT,14) },
            { +0, ( E_MEAS_VAL_ERR_LCR.NORMAL,     15) },
            { +1, ( E_MEAS_VAL_ERR_LCR.NO_MEAS,    16) },
        };

        /// <summary>
        /// SERIAL通信設定(初期値)
        /// </summary>
        private CSerialSettings m_defSerialSettings = new CSerialSettings()
        {
            PortName = string.Empty,
            BaudRate = 9600,
            RtsEnable = true,
            Timeout = 1000,             // 暫定
            ReadBufferSize = 0x00010000,    // 65536バイト, マニュアルに記載はないが、標準値としてDSLからコピー
        };

        private DataLcrIn m_measInput = new DataLcrIn();


        /// <summary>
        /// オフライン校正の中断通知
        /// デバイスオブジェクト内でStopを発令したときにUIに通知する
        /// </summary>
        public bool IsCancelCalibration
        {
            get { return this.m_calibCancel; }
            protected set { this.m_calibCancel = value; }
        }
        private bool m_calibCancel = false;


        #region コンストラクタ, ディストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger">ログ管理オブジェクト</param>
        /// <param name="name">デバイス名称</param>
        /// <param name="commLogger">通信ログ保存用</param>
        public CInductanceMeterBase
        (
            ILocalLog logger,
            string name,
            CCommLog commLogger = null
        ) : base(logger, name, commLogger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger is NULL.");
            }
            LOG_MOD_NAME = GetType().Name;

            try
            {
                // 通信タイムアウト値の退避
                this.COMM_TIMEOUT_MS      = this.m_appIni.DevLcrMet_CommTimeoutMs;
                this.MEAS_COMM_TIMEOUT_MS = this.m_appIni.DevLcrMet_MeasTimeoutMs;

                m_wlog = new CLocalLogWrapper(LOG_MOD_NAME, new E_LOG_ID[] { E_LOG_ID.APP });
                m_commCtrl = new CCommCtrlUSB(logger);
                ConnectType = E_CONNECT_TYPE.SERIAL_USB;
                m_serialSettings = new CSerialSettings(m_defSerialSettings);
                m_serialSettings.Timeout = COMM_TIMEOUT_MS;
                Name = name;
                DevNo = E_DEVTYP_NO.DNO_LCR_MET;

                ClearLastErrCode();

                m_valErrPrty = m_measValErrTbl.Values.Select(x => x.Item1).ToList();
            }
            catch (Exception e)
            {
                logger.Err(LOG_MOD_NAME, e);
                throw;
            }
        }
        #endregion


        #region IDevMeasBase IF群

        /// <summary>
        /// 指定ポートからデバイス情報を取得する
        /// </summary>
        /// <param name="port">ポート名</param>
        /// <returns>デバイス情報（取得できなかった場合はnull）</returns>
        public override DataDevInfo IdentifyPort(string port)
        {
            m_serialSettings.PortName = port;
            if (!JudgePort(m_serialSettings, out string errNo))
            {
                string errNoDisp = string.IsNullOrEmpty(errNo) ? "---" : errNo;
                m_wlog.LogWrn($"Retry find device. (${Name}, err:{errNoDisp})");
                return null;
            }

            var info = new DataDevInfo() { Port = port };
            SetIdnRes(m_serialSettings.QueryReuslt, info);

            return info;
        }

        private bool JudgePort(CSerialSettings port, out string errNo)
        {
            try
            {
                errNo = string.Empty;
                port.QueryReuslt = "";

                if (!m_commCtrl.PortOpen(port))
                {
                    return false;
                }
                // *IDN?
                if (!m_commCtrl.SendAndReceive("*IDN?", out string recv) || string.IsNullOrEmpty(recv))
                {
                    return false;
                }
                // コマンドダンプ保存
                if (m_appIni.EnableCommLog_Connect)
                {
                    this.WriteSendDump("*IDN?");
                    this.WriteRecvDump(recv);
                }

                port.QueryReuslt = recv;
                if (!recv.Contains(SEARCH_RES_KEY))
                {
                    LogErrOnlyNew($"Found device response failed. ({Name}, res:{port.QueryReuslt})");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (m_commCtrl.IsPortOpen())
                {
                    if (!m_commCtrl.PortClose())
                    {
                        m_wlog.LogErr($"Failed close port. ({m_commCtrl.ConnPortInfo.PortName})");
                    }
                }
            }
        }

        /// <summary>
        /// 機器に接続<br/>
        /// ・通信ポートを開く<br/>
        /// ・LCRタイプ情報を取得する<br/>
        /// </summary>
        /// <returns>true：成功</returns>
        public override bool Connect()
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct($"Connect {Name}. ({DevInfo.Port})");

                // ポートオープン
                if (!m_commCtrl.PortOpen(m_serialSettings))
                {
                    m_wlog.LogErr("Failed connect device " + Name + ". " + m_serialSettings.PortName);
                    this.IsConnect = false;
                    var regCode = ConvertCommError(m_commCtrl.LastErrCode);
                    SetLastErrCode(regCode, E_ERR_CODE.CONNECT_FAILED);
                    return false;
                }
                this.IsConnect = true;
                ClearBkupOldLogErrMessage(); // エラーメッセージの衝突を回避するため

                // LCRタイプ取得
                var regType = this.GetLcrTypeInfo(DevInfo);
                ConvertSetupByLcrType(DevInfo.OptionObject as DataLcrType, regType);
                DevInfo.OptionObject = regType;

                m_wlog.LogInf($"Connected to {Name}. ([{DevInfo.Port}]{DevInfo.DtlName},{DevInfo.SerialNo},{DevInfo.Version})(typ:{regType.Name})");
                return true;
            }
            catch (Exception c)
            {
                m_wlog.LogErr(c);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                this.IsConnect = false;
                this.ConvertSetupByLcrType(DevInfo.OptionObject as DataLcrType, null);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 機器切断<br/>
        /// ・通信ポートを閉じる<br/>
        /// ・デバイス情報の初期化<br/>
        /// </summary>
        /// <returns>true：成功</returns>
        public override bool Disconnect()
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct($"Disconnect {Name}.");
                if (!m_commCtrl.PortClose())
                {
                    m_wlog.LogErr($"Failed disconnect device {Name}. ({m_serialSettings.PortName})");
                    var regCode = ConvertCommError(m_commCtrl.LastErrCode);
                    SetLastErrCode(regCode, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
            finally
            {
                this.IsConnect = false;
                this.ConvertSetupByLcrType(DevInfo.OptionObject as DataLcrType, null);
                DevInfo.Initialize();
            }
        }

        /// <summary>
        /// 接続チェック
        /// </summary>
        /// <returns></returns>
        public override bool CheckConnect()
        {
            try
            {
                if (!m_commCtrl.IsPortOpen())
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                return false;
            }
        }

        /// <summary>
        /// 機器を初期化する
        /// </summary>
        /// <returns>true：成功</returns>
        public override bool Init()
        {
            try
            {
                m_wlog.LogAct($"Init {Name}.");
                ClearLastErrCode();
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                var initCmds = new List<(string, string, string)>()
                {
                    ("",            ":PRES",        ""),        // プリセット実行
                    ("",            ":PAR1",        "RS"),      // DC抵抗に設定
                    ("",            ":PAR2",        "X"),       // 上記2つのデフォルトを明示 リアクタンスに設定
                    ("",            ":PAR3",        "Z"),       // インピーダンスに設定
                    ("",            ":PAR4",        "PHASE"),   // 位相角に設定
                    (":TRIG?",      ":TRIG",        "EXTERNAL"),// 測定トリガ「exTRN」を指定 無測定時のHiZ保護
                    (":AVER?",      ":AVER",        "1"),       // filter 1sample(単発測定)
                    (":SSO?",       ":SSO",         "ON"),      // 高速測定オンON
                    (":SSO:WAIT?",  ":SSO:WAIT",    "0.001"),   // 高速測定時の待ち時間設定 開始では1msを指定
                    (":CORR:LOAD?", ":CORR:LOAD",   "OFF"),     // コレクタ制御オフ
                    (":CORR:SCAL?", ":CORR:SCAL",   "OFF"),     // スケーリングオフ
                    (":MEAS:VAL?",  ":MEAS:VAL",    "18"),      // 測定値波形の選択「Rs/X/Z/Phase」にした
                };

                foreach (var cmd in initCmds)
                {
                    if (!string.IsNullOrEmpty(cmd.Item1))
                    {
                        // 確認クエリ
                        if (SendAndReceive(cmd.Item1, out string recv))
                        {
                            if (recv == cmd.Item3)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            m_wlog.LogErr("Failed get initialize command value \"" + cmd.Item1 + "\" to " + Name + ".");
                        }
                    }

                    // 設定コマンド
                    var send = string.IsNullOrEmpty(cmd.Item3) ? $"{cmd.Item2}" : $"{cmd.Item2} {cmd.Item3}";
                    if (!Send(send))
                    {
                        m_wlog.LogErr("Failed send initialize command \"" + send + "\" to " + Name + ".");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 機器動作パラメータを設定する
        /// </summary>
        /// <param name="measSettings">測定モード情報</param>
        /// <param name="option">オプション情報（未使用）</param>
        /// <returns>true：成功</returns>
        public override bool SetParam(DataMeasCondition measSettings, object option = null)
        {
            try
            {
                m_wlog.LogAct($"SetParam {Name}.");
                ClearLastErrCode();
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                // 条件退避
                this.m_measCondition = measSettings;

                var sendCmds = BuildSetParamCommand(measSettings);
                foreach (var cmd in sendCmds)
                {
                    if (!Send(cmd))
                    {
                        m_wlog.LogErr("Failed send set param command \"" + cmd + "\" to " + Name + ".");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 設定パラメータを装置側へ送信するのコマンド作成
        /// </summary>
        /// <param name="measSettings">測定モード情報</param>
        /// <returns>コマンド</returns>
        private List<string> BuildSetParamCommand(DataMeasCondition measSettings)
        {
            var cmds = new List<string>();

            string[] cmd = null;

            var mode = measSettings.MeasModeInfo;
            var commonValues = measSettings.MeasRefSettings;

            // 測定周波数：モード別
            var freqCmd = GetCommandSetFreq(mode.MeasMode, commonValues);
            if (!string.IsNullOrEmpty(freqCmd))
            {
                cmds.Add(freqCmd);
            }

            // 測定レベル：AutoMode
            cmd = GetCommandSetLev(commonValues.MeasLevel);
            cmds.AddRange(cmd);

            // LCR専用設定
            var lcrOpt = commonValues.LcrSettings;

            // 測定レンジ
            cmd = GetCommandSetRange(lcrOpt);
            cmds.AddRange(cmd);

            // 測定スピード
            cmds.Add($":SPEE {CGDefine.LcrSpeedEnum[lcrOpt.Speed]}");

            // ケーブル補正値
            cmds.Add($":CORR:CABL {lcrOpt.CableLength}");

            return cmds;
        }

        private string GetCommandSetFreq(E_MEAS_MODE mode, DataMeasRefSetup settings)
        {
            string res = string.Empty;

            switch (mode)
            {
                case E_MEAS_MODE.AC_SWEEP:
                    /// 掃引
                    var sweep = settings.SweepSettings;
                    res = $":FREQ {sweep.StartFrequency.DoubleToStringPeriod()}";
                    m_measInput.Frequency = sweep.StartFrequency;
                    break;

                case E_MEAS_MODE.AC_CONT:
                    /// 周波数
                    var cont = settings.ContinuousSettings;
                    res = $":FREQ {cont.Frequency.DoubleToStringPeriod()}";
                    m_measInput.Frequency = cont.Frequency;
                    break;

                default:
                    res = "";
                    break;
            }
            return res;
        }

        private string[] GetCommandSetLev(DataMeasRefSetupMeasLevel measLevel)
        {
            string[] res = null;

            if (measLevel.MeasLevel == E_MEAS_LEVEL.AUTO)
            {
                /// AutoMode
                res = GetCommandSetLev(measLevel.AutoSignalMode, measLevel.AutoVoltage);
            }
            else
            {
                /// 手動
                switch (measLevel.ManualSignalMode)
                {
                    case E_LCR_SIGNAL_MODE.V:
                    case E_LCR_SIGNAL_MODE.CV:
                    default:
                        res = GetCommandSetLev(measLevel.ManualSignalMode, measLevel.ManualVoltage);
                        break;
                    case E_LCR_SIGNAL_MODE.CC:
                        res = GetCommandSetLev(measLevel.ManualSignalMode, measLevel.ManualCurrentA);
                        break;
                }
            }
            return res;
        }

        private string[] GetCommandSetLev(E_LCR_SIGNAL_MODE signalMode, double value)
        {
            var res = new string[2];

            switch (signalMode)
            {
                case E_LCR_SIGNAL_MODE.V:
                    res[0] = ":LEV V";
                    res[1] = $":LEV:VOLT {value.DoubleToStringPeriod()}";
                    break;
                case E_LCR_SIGNAL_MODE.CV:
                    res[0] = ":LEV CV";
                    res[1] = $":LEV:CVOLT {value.DoubleToStringPeriod()}";
                    break;
                case E_LCR_SIGNAL_MODE.CC:
                    res[0] = ":LEV CC";
                    res[1] = $":LEV:CCURR {value.DoubleToStringPeriod()}";
                    break;
            }
            return res;
        }

        private string[] GetCommandSetRange(DataMeasRefSetupLcrSettings lcr)
        {
            string[] res = null;
            if (lcr.RangeAuto == E_ON_OFF.ON)
            {
                res = new string[] { ":RANG:AUTO ON" };
            }
            else
            {
                res = new string[] { ":RANG:AUTO OFF", $":RANG {lcr.RangeValue}" };
            }
            return res;
        }

        /// <summary>
        /// 測定前の機器動作設定
        /// </summary>
        /// <returns>true：成功</returns>
        /// <remarks>
        /// LCR処理からコピー CLcrmeter
        /// </remarks>
        public override bool PreMeasure()
        {
            try
            {
                m_wlog.LogAct($"PreMeasure {Name}.");
                ClearLastErrCode();
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                var preTrgCmds = new List<string>()
                {
                    ":TRIG EXTERNAL"    // 測定トリガ
                };
                foreach (var cmd in preTrgCmds)
                {
                    if (!Send(cmd))
                    {
                        m_wlog.LogErr("Failed send pre-measure command \"" + cmd + "\" to " + Name + ".");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 測定<br/>
        /// それぞれの測定器で測定方式「単発or連続」を内包した測定で、
        /// データ格納するインスタンス(DataMeasLCR)に値をセットした後、
        /// 測定完了したら、Statusに格納される
        /// </summary>
        /// <param name="data">測定結果データ</param>
        /// <returns>測定結果：[true]測定成功 [false]測定失敗</returns>
        /// <remarks>
        /// LCR処理からコピー CLcrmeter
        /// </remarks>
        public override bool Measure(object data)
        {
            try
            {
                ClearLastErrCode();
                if (!(data is DataMeasLCR lcrData))
                {
                    m_wlog.LogErr("Not set measure result argument. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                if (!this.IsConnect)
                {
                    m_wlog.LogErr("Not open port. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                if (this.m_measCondition == null)
                {
                    m_wlog.LogErr("Not set measure condition parameters. (" + Name + ")");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                lcrData.ClearOut();

                var inData  = lcrData.InValue;
                var outVal  = lcrData.Values;

                if (inData.IsSet)
                {
                    // 前回設定値と異なる場合
                    if (!SetFreq(inData.Frequency))
                    {
                        m_wlog.LogErr($"Failed set frequency.");
                        return false;
                    }
                    this.m_measInput.Frequency = inData.Frequency;
                }

                try
                {
                    // 実周波数を取得
                    if (!GetFreq(out double freq, out string freqStr))
                    {
                        m_wlog.LogErr($"Failed get frequency.");
                        return false;
                    }
                    outVal.Frequency = freq;
                    outVal.FrequencyStr = freqStr;

                    // 測定
                    if (!SendAndReceive("*TRG;:MEAS?", out string recv, true, this.MEAS_COMM_TIMEOUT_MS))
                    {
                        return false;
                    }
                    if (!ParseMeasureResult(recv, outVal, out var eValErr))
                    {
                        m_wlog.LogErr($"Failed parse measure result.({recv})");
                        SetLastErrCode(E_ERR_CODE.MEAS_VALUE_ERR, E_ERR_CODE.PROG_ERR);
                        return false;
                    }
                    lcrData.Status = eValErr;

                    if ((m_eValErrBk != eValErr) && !(eValErr == E_MEAS_VAL_ERR_LCR.NORMAL))
                    {
                        var status = CDevStatMgr.GetStatus(eValErr);
                        if (status == E_STATUS.ERROR)
                        {
                            m_wlog.LogErr($"Get error value.({eValErr}, {outVal.OrgAsciiResponse})");
                        }
                        else if (status == E_STATUS.WARNING)
                        {
                            m_wlog.LogWrn($"Get warning value.({eValErr}, {outVal.OrgAsciiResponse})");
                        }
                    }
                    m_eValErrBk = eValErr;

                    var moni = lcrData.Moni;
                    m_wlog.LogDbg("meas:" + recv);

                    // 測定時間を減らすため測定細目は取得しない

                    if (SendAndReceive(":MONI?", out string res))
                    {
                        if (!ParseMoniResult(res, moni))
                        {
                            m_wlog.LogErr($"Failed parse moni result.({res})");
                            SetLastErrCode(E_ERR_CODE.MON_VALUE_ERR, E_ERR_CODE.PROG_ERR);
                            return false;
                        }
                        m_wlog.LogDbg("moni:" + res);
                    }
                    else
                    {
                        return false;
                    }

                    lcrData.TimeStamp = DateTime.Now;
                    return true;
                }
                finally
                {
                    if (LastErrCode == (int)E_ERR_CODE.RECV_STOP)
                    {
                        m_wlog.LogInf("Stop receive measure.");
                    }
                    else if (LastErrCode != (int)E_ERR_CODE.NONE)
                    {
                        m_wlog.LogErr("Failed receive measure result.");
                        m_commCtrl.PortClose();
                        IsConnect = false;
                    }
                }
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                m_commCtrl.PortClose();
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                this.IsConnect = false;
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 周波数の設定
        /// </summary>
        /// <param name="freq">周波数[Hz]</param>
        /// <returns>true：成功</returns>
        private bool SetFreq(double freq)
        {
            try
            {
                var cmd = $":FREQ {freq.DoubleToStringPeriod()}";
                // 送受
                if (!Send(cmd))
                {
                    m_wlog.LogErr($"Failed send frequency update command \"{cmd}\" to {Name}.");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 周波数の取得
        /// </summary>
        /// <param name="freq">周波数[Hz]</param>
        /// <returns>true：成功</returns>
        private bool GetFreq(out double freq, out string freqStr)
        {
            try
            {
                freq = 0d;
                freqStr = "";

                var cmd = $":FREQ?";

                // 送受
                if (!SendAndReceive(cmd, out string recv))
                {
                    m_wlog.LogErr($"Failed get requency command \"{cmd}\" to {Name}.");
                    return false;
                }

                string res = recv.ConvertDecimalSeparator(".");

                if (!double.TryParse(res, out freq))
                {
                    m_wlog.LogErr($"Error response of get requency command \"{cmd}\" to {Name}. ({recv})");
                    return false;
                }

                freqStr = res;
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ESR0の値を取得して、接続を確認する
        /// </summary>
        /// <returns></returns>
        private bool CheckEsr(out int value)
        {
            try
            {
                value = 0;

                if (!SendAndReceive("*ESR?", out string res))
                {
                    return false;
                }

                if (res == "0")
                {
                    value = 0;
                    return true;
                }

                // 値は0以外
                int.TryParse(res, out value);
                return false;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region オフライン校正（キャリブレーション機能）呼び出し
        /// <summary>
        /// オフライン校正
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <remarks>
        /// パラメータについては CCalibrationDefine.cs を参照
        /// </remarks>
        public override bool Calibration(object data)
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct($"Calibration {Name}.");

                IsCancelCalibration = false;        // 校正中断を無効化

                if (!(data is DataCalibraton calb))
                {
                    m_wlog.LogErr($"Not set calibration data of {Name}.");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                var cmds = new List<string>();
                if (calb.CalibType == E_CALIB_TYPE.LCR_OPEN)
                {
                    cmds.Add(":CORR:OPEN OFF");
                    cmds.Add(":CORR:OPEN ALL");
                    m_wlog.LogInf("Execute calibration LCR open.");
                }
                else
                {
                    cmds.Add(":CORR:SHORT OFF");
                    cmds.Add(":CORR:SHORT ALL");
                    m_wlog.LogInf("Execute calibration LCR short.");
                }

                foreach (var cmd in cmds)
                {
                    if (!Send(cmd))
                    {
                        m_wlog.LogErr("Failed send calibration command \"" + cmd + "\" to " + Name + ".");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 開放校正または短絡校正が終了したかどうかを判断する
        /// </summary>
        /// <param name="isErr">取得エラー時はtrue</param>
        /// <returns>true:校正終了</returns>
        /// <remarks>
        /// 開放校正と短絡校正は完了判定の条件が互いのステータスを含むため
        /// オーバーライド不要とした。コマンドは同じが使用できる。
        /// </remarks>
        public virtual bool IsCalibrationFinished(out bool isErr)
        {
            try
            {
                ClearLastErrCode();
                isErr = false;

                // 接続チェック、以降の処理にも使用するため処理方法は維持する
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    isErr = true;
                    return false;
                }

                var cmd = $":ESR0?";
                // 送受
                if (!SendAndReceive(cmd, out string recv))
                {
                    m_wlog.LogErr($"Failed check calibration status command \"{cmd}\" to {Name}.");
                    isErr = true;
                    return false;
                }
                return this.CheckFinishCalibration(recv);   // 結果は判断する
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }

        /// <summary>
        /// 校正処理終了判定
        /// </summary>
        /// <param name="esr0Value">端末側 ESR0:? で取得した値</param>
        /// <returns>true:校正終了</returns>
        private bool CheckFinishCalibration(string esr0Value)
        {
            if (!int.TryParse(esr0Value, out int esr0Num))
            {
                return false;
            }
            if (0 < (esr0Num & (int)E_ESR0.CEM))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// オフライン校正 処理中断要求
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <remarks>
        /// パラメータについては CCalibrationDefine.cs を参照
        /// </remarks>
        public virtual bool CancelCalibration(object data)
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct($"CancelCalibration {Name}.");
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                if (!(data is DataCalibraton calb))
                {
                    m_wlog.LogErr($"Not set calibration data of {Name}.");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                var cmd = string.Empty;
                if (calb.CalibType == E_CALIB_TYPE.LCR_OPEN)
                {
                    cmd = ":CORR:OPEN CANC";
                }
                else
                {
                    cmd = ":CORR:SHORT CANC";
                }

                // 送受
                if (!Send(cmd))
                {
                    m_wlog.LogErr($"Failed send cancel calibration command \"{cmd}\" to {Name}.");
                    return false;
                }

                this.IsCancelCalibration = true;    // 校正中断を有効化
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw;
            }
        }


        /// <summary>
        /// 校正結果確認
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <remarks>
        /// パラメータについては docs\a-requirement-definition\2-software-architecture\2-module\2-4-02-func\2-4-02-80-offline-calibration.md を参照
        /// </remarks>
        public virtual bool CheckCalibration(object data, out int errCode)
        {
            try
            {
                errCode = -1;
                ClearLastErrCode();
                m_wlog.LogAct($"CheckCalibration {Name}.");
                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                if (!(data is DataCalibraton calb))
                {
                    m_wlog.LogErr($"Not set calibration data of {Name}.");
                    SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                    return false;
                }

                var cmd = string.Empty;
                if (calb.CalibType == E_CALIB_TYPE.LCR_OPEN)
                {
                    cmd = ":CORR:OPEN:ERR?";
                }
                else
                {
                    cmd = ":CORR:SHORT:ERR?";
                }

                // 送受
                if (!SendAndReceive(cmd, out string recv))
                {
                    m_wlog.LogErr($"Failed get requency command \"{cmd}\" to {Name}.");
                    return false;
                }

                // int値判定 値：0,1,2,3
                // 具体的には下記の通り
                //  0 指定した欄は正常（開放補正失敗／短絡補正） 
                //  1 指定した欄は失敗（開放補正失敗：中断／短絡補正） 
                //  2 指定した欄は失敗（開放補正：測定例外発生） 
                //  3 指定した欄は失敗（開放補正：拒否値発生） 
                if (!int.TryParse(recv, out int calRes))
                {
                    return false;
                }

                errCode = calRes;
                if ((calRes == 1) ||
                    (calRes == 2) ||
                    (calRes == 3))
                {
                    if (this.IsCancelCalibration)
                    {
                        m_wlog.LogInf($"Get correction failure flag of cancel calibration. ({calb.CalibType}, cd:{calRes})");
                    }
                    else
                    {
                        m_wlog.LogErr($"Error correction failure flag of calibration. ({calb.CalibType}, cd:{calRes})");
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }
        #endregion


        #region 機器情報取得

        /// <summary>
        /// 機器現在設定を要求する<br/>
        /// </summary>
        /// <returns>機器現在設定（機器共通要求）</returns>
        public virtual IDataDevReq RequestSettings()
        {
            try
            {
                ClearLastErrCode();
                m_wlog.LogAct($"RequestSettings {Name}.");

                var res = new DataReqLcrSettings();

                if (!this.IsConnect)
                {
                    m_wlog.LogErr($"Not open port. ({Name})");
                    SetLastErrCode(E_ERR_CODE.NOT_OPEN_PORT, E_ERR_CODE.PROG_ERR);
                    res.IsSuccess = false;
                    return res;
                }

                if (!RequestSettingCore(res))
                {
                    res.IsSuccess = false;
                    return res;
                }
                res.IsSuccess = true;
                return res;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                SetLastErrCode(E_ERR_CODE.PROG_ERR, E_ERR_CODE.PROG_ERR);
                throw; // 上位でハンドリングさせる
            }
        }


        /// <summary>
        /// 設定取得(コア)
        /// </summary>
        /// <param name="reqSets"></param>
        /// <returns></returns>
        private bool RequestSettingCore(DataReqLcrSettings reqSets)
        {
            // 測定レベル情報
            string res = "";
            if (!SendAndReceive(":LEV?", out res))
            {
                m_wlog.LogErr("Failed query :LEV? by " + Name + ".");
                return false;
            }

            reqSets.Lev = res;
            switch (reqSets.Lev)
            {
                case "V":
                    if (!SendAndReceive(":LEV:VOLT?", out res))
                    {
                        m_wlog.LogErr("Failed query :LEV:VOLT? by " + Name + ".");
                        return false;
                    }
                    reqSets.LevVolt = res.ConvertDecimalSeparator(".");
                    break;
                case "CV":
                    if (!SendAndReceive(":LEV:CVOLT?", out res))
                    {
                        m_wlog.LogErr("Failed query :LEV:CVOLT? by " + Name + ".");
                        return false;
                    }
                    reqSets.LevCVolt = res.ConvertDecimalSeparator(".");
                    break;
                case "CC":
                    if (!SendAndReceive(":LEV:CCURR?", out res))
                    {
                        m_wlog.LogErr("Failed query :LEV:CCURR? by " + Name + ".");
                        return false;
                    }
                    reqSets.LevCCurr = res.ConvertDecimalSeparator(".");
                    break;
            }

            if (!SendAndReceive(":RANG:AUTO?", out res))
            {
                m_wlog.LogErr("Failed query :RANG:AUTO? by " + Name + ".");
                return false;
            }
            reqSets.RangAuto = res;

            if (!SendAndReceive(":RANG?", out res))
            {
                m_wlog.LogErr("Failed query :RANG? by " + Name + ".");
                return false;
            }
            reqSets.Range = res;

            if (!SendAndReceive(":SPEE?", out res))
            {
                m_wlog.LogErr("Failed query :SPEE? by " + Name + ".");
                return false;
            }
            reqSets.Speed = res;

            //  補正値
            if (!SendAndReceive(":CORR:CABL?", out res))
            {
                m_wlog.LogErr("Failed query :CORR:CABL? by " + Name + ".");
                return false;
            }
            reqSets.CorrCabl = res;

            if (!SendAndReceive(":CORR:OPEN?", out res))
            {
                m_wlog.LogErr("Failed query :CORR:OPEN? by " + Name + ".");
                return false;
            }
            reqSets.CorrOpen = res;

            if (!SendAndReceive(":CORR:SHOR?", out res))
            {
                m_wlog.LogErr("Failed query :CORR:SHOR? by " + Name + ".");
                return false;
            }
            reqSets.CorrShort = res;


            return true;
        }
        #endregion

        #region Set処理
        /// <summary>
        /// Voltエリア(CVにする前提)
        /// </summary>
        /// <param name="volt">設定電圧[V]</param>
        /// <returns></returns>
        public virtual bool SetVoltCV(double volt)
        {
            try
            {
                var cmd = $":LEV:CVOLT {volt.DoubleToStringPeriod()}";
                if (!Send(cmd))
                {
                    m_wlog.LogErr($"Failed send set volt (CV) command \"{cmd}\" to {Name}.");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }
        #endregion

        #region プロテクション関連メソッド
        protected DataLcrType GetLcrTypeInfo(DataDevInfo devInfo)
        {
            var regType = App.LcrTypeDefault;

            var match = App.LcrTypeInfos.
                Where(item => item.SearchKey == devInfo.DtlName);

            if (!match.Any())
            {
                return regType;
            }
            
            if (match.Count() == 1)
            {
                regType = match.First();    
            }
            else
            {
                // 同じSearchKeyの設定が複数あるとき
                var lcrTypes = match.OrderByDescending(item => item.FreqMax.Value).ToArray();

                for (int i = 0; i < lcrTypes.Length; i++)
                {
                    var cur = lcrTypes[i];
                    if (lcrTypes.Length - 1 <= i)
                    {
                        regType = cur;
                        break;
                    }

                    if (SetFreq(cur.FreqMax.Value) && CheckEsr(out var value))
                    {
                        regType = cur;
                        break;
                    }
                }
            }
            return regType;
        }
        #endregion

        #region Send/SendAndReceive

        private bool Send(string cmd, bool isUpdateLastErr = true)
        {
            try
            {
                this.WriteSendDump(cmd);
                if (!m_commCtrl.Send(cmd))
                {
                    if (isUpdateLastErr)
                    {
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        private bool SendAndReceive(string cmd, out string response, bool isUpdateLastErr = true, int timeoutMs = -1)
        {
            try
            {
                this.WriteSendDump(cmd);
                if (!m_commCtrl.SendAndReceive(cmd, out response, timeoutMs))
                {
                    if (isUpdateLastErr)
                    {
                        SetLastErrCode(ConvertCommError(m_commCtrl.LastErrCode), E_ERR_CODE.PROG_ERR);
                    }
                    return false;
                }
                this.WriteRecvDump(response);
                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                throw;
            }
        }

        #endregion

        #region エラーコード変換処理
        private E_ERR_CODE ConvertCommError(E_ERR_COMM eCommErr)
        {
            if (m_convErrCdTbl.ContainsKey(eCommErr))
            {
                return m_convErrCdTbl[eCommErr];
            }
            return E_ERR_CODE.UNKNOWN_ERR;
        }
        #endregion

        #region パース処理

        /// <summary>
        /// 測定値パースする<br/>
        /// 測定値の値は終始日本語表記を前提として実装する
        /// </summary>
        /// <param name="result">測定値文字列</param>
        /// <param name="data">測定値</param>
        /// <param name="eValErr">測定値のError</param>
        private bool ParseMeasureResult(string result, DataLcrOutVal18 data, out E_MEAS_VAL_ERR_LCR eValErr)
        {
            eValErr = E_MEAS_VAL_ERR_LCR.OTHER_ERR;

            // 値の順序は、端末に問い合わせた順番固定
            string[] measValues = result.Split(',');
            try
            {
                string res = "";
                data.OrgAsciiResponse = result;
                data.Status = int.Parse(measValues[0]);
                data.StatusStr = measValues[0];

                // 各数値の退避
                // ・Z
                data.Z = DS.Tools.CTools.StringPeriodToDouble(measValues[3], out res);
                data.ZStr = res;
                // ・θ （端末の内部パラメータ名：THETA）
                data.Theta = DS.Tools.CTools.StringPeriodToDouble(measValues[4], out res);
                data.ThetaStr = res;
                // ・Rs（端末の内部パラメータ名：P1）
                data.Rs = DS.Tools.CTools.StringPeriodToDouble(measValues[1], out res);
                data.RsStr = res;
                // ・X （端末の内部パラメータ名：P2）
                data.X = DS.Tools.CTools.StringPeriodToDouble(measValues[2], out res);
                data.XStr = res;

                if (m_measValErrTbl.ContainsKey(data.Status))
                {
                    eValErr = m_measValErrTbl[data.Status].Item1;
                }
                else
                {
                    eValErr = E_MEAS_VAL_ERR_LCR.OTHER_ERR;
                }

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }

        private bool ParseMoniResult(string result, DataLcrMoni data)
        {
            try
            {
                string[] arry = result.Split(',');

                // 開始=IM3536不具合対応
                // ・IM3591-10の場合、モニタリング値の返却数が８つで返却される。分析結果を以下に示す。
                //   0個目：APCモード
                //   1個目：電圧モニタリング値
                //   2個目：電流モニタリング値
                // ・従来のIM3570はモニタリング値の返却数は ７つであり、以下のモードで赴う。
                //   0個目：電圧モニタリング値
                //   1個目：電流モニタリング値
                // ・IM3570とIM3591を便宜的にIM3536で扱う都合上、IM3536はIM3570扱いと考える。
                // ・２値のモニタリングデータを確実に取得したい。
                // ・この為、文字列の抽出方法を見直す。

                if (arry.Length < 2)
                {
                    m_wlog.LogErr($"Failed parse monitor. ({result})");
                    return false;
                }
                // 2つ以上の場合はAPC対応機器判定
                //ver1.2.5.2 不具合対応
                int index_v = 0;
                int index_i = 1;
                if (7 < arry.Length)//値を8つ以上含んでいる場合
                {
                    //パース位置を１個ずらす
                    index_v++;
                    index_i++;
                }


                data.OrgAsciiResponse = result;

                // 終了=IM3536不具合対応

                // カンマ句切りで分割
                string recVmoni = "";
                string recImoni = "";
                data.Vmoni = DS.Tools.CTools.StringPeriodToDouble(arry[index_v], out recVmoni);
                data.VmoniStr = recVmoni;
                data.Imoni = DS.Tools.CTools.StringPeriodToDouble(arry[index_i], out recImoni);
                data.ImoniStr = recImoni;

                return true;
            }
            catch (Exception e)
            {
                m_wlog.LogErr(e);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// LCR型式情報適用
        /// </summary>
        /// <param name="srcLcrType">退避用型式情報（変化前）</param>
        /// <param name="dstLcrType">適用用型式情報（変化後）</param>
        /// <remarks>
        /// 新設定するLCR型式情報 dstLcrType = null の場合、既定値
        /// </remarks>
        protected void ConvertSetupByLcrType(DataLcrType srcLcrType, DataLcrType dstLcrType)
        {
            srcLcrType = srcLcrType == null ? App.LcrTypeDefault : srcLcrType;
            dstLcrType = dstLcrType == null ? App.LcrTypeDefault : dstLcrType;
            CLcrTypeConverter.ConvertSetup(srcLcrType, dstLcrType, m_wlog);
        }

        #region エラーコード設定メソッド
        private void ClearLastErrCode()
        {
            LastErrCode = (int)E_ERR_CODE.NONE;
        }

        private void SetLastErrCode(E_ERR_CODE eErrCode, E_ERR_CODE eDefault = E_ERR_CODE.PROG_ERR)
        {
            if ((eErrCode == E_ERR_CODE.UNKNOWN_ERR) && (eDefault != E_ERR_CODE.UNKNOWN_ERR))
            {
                LastErrCode = (int)eDefault;
            }
            else
            {
                LastErrCode = (int)eErrCode;
            }
        }

        #endregion

        #region デバイス固有の列挙定義

        /// <summary>
        /// 校正指示データ
        /// </summary>
        public class DataCalibraton
        {
            /// <summary>
            /// 校正種別
            /// </summary>
            public E_CALIB_TYPE CalibType { get; set; } = E_CALIB_TYPE.LCR_OPEN;
        }

        /// <summary>
        /// デバイス内部エラーコード（基底クラス用）<br/>
        /// 派生クラスでデバイス固有のエラーコードを拡張する場合は、
        /// この値を重複しないように定義します。
        /// </summary>
        public enum E_ERR_CODE
        {
            UNKNOWN_ERR = -1,   // 不明なエラー(タイミングの問題でエラーコードを拾いそびれた場合にセットさせるため)
            NONE = 0,           // エラーなし
            PROG_ERR = 1,           // プログラムエラー
            RECV_STOP = 2,           // 中断要求による受信
            NOT_FOUND_PORT = 3,           // USB端子名なし(指定された端末に見つからない)
            CHKEC_DEVICE_FAILED = 4,           // 指定の機器ではない(端末は見つかった(USB接続が切れてない)が指定した端末の返事でない)
            NOT_SET_PORT = 5,           // 使用するUSB端子名の未設定
            CONNECT_FAILED = 6,           // 指定のポートが使われている(互換：使用中)
            CHECK_CONNECT_NG = 7,           // 正常に確認が取れない(再度確認かける必要あり)
            SEND_FAILED = 8,           // 送信失敗(接続時なので端末が死んでいるとは考えにくい)
            SEND_TIMEOUT = 9,           // 送信タイムアウト
            RECV_FAILED = 10,          // 受信失敗 
            RECV_TIMEOUT = 11,          // 受信タイムアウト
            NOT_OPEN_PORT = 12,          // USB端子接続されていない
            MEAS_VALUE_ERR = 13,          // 機器返信値に問題有り（*TRG;:MEAS?）
            MON_VALUE_ERR = 14,          // 機器返信値に問題有り（:MONI?）
        }

        /// <summary>
        /// * STDEVEN[0x00]レジスタ（ESR0）
        /// </summary>
        /// <see cref="CInductanceMeterBase.CheckFinishCalibration(string)"/>
        private enum E_ESR0
        {
            REF = 128,  // 参照信号異常フラグ
            COF = 64,  // 開放補正機能失敗フラグ
            LOF = 32,  // 負荷補正機能失敗フラグ
            MOF = 16,  // モニタ補正機能失敗フラグ
            MUF = 8,   // MUX補正失敗フラグ
            IDX = 4,   // 周波数補正失敗フラグ
            EOM = 2,   // 外部入力補正失敗フラグ
            CEM = 1,   // Open校正 終了フラグ
        }
        #endregion
    }
}
