/*
 * Holds connection settings as plain public fields: a full serial port setup, a reduced set with
 * only port name and timeout, and TCP endpoint settings. Each class offers ToString for logging
 * and a Compare that checks its fields one by one for equality. The serial classes also have copy
 * constructors that copy field values into a new instance. Defaults come from field initialisers,
 * so a parameterless CSerialSettings has 9600 baud, 8 data bits, one stop bit, a 1000 ms timeout
 * and a 65536-byte read buffer.
 */
namespace PowdImpedMeasApp
{
    using System.IO.Ports;

    /// <summary>
    /// シリアルポートを開くときに使う設定情報
    /// </summary>
    class CSerialSettings
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CSerialSettings() { }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="src">コピー元</param>
        public CSerialSettings(CSerialSettings src)
        {
            // Copies every field into this new instance, so later assignments to the copy leave
            // src unchanged. A null src throws NullReferenceException.
            PortName = src.PortName;
            BaudRate = src.BaudRate;
            DataBits = src.DataBits;
            ParitySet = src.ParitySet;
            StopBitsSet = src.StopBitsSet;
            RtsEnable = src.RtsEnable;
            Timeout = src.Timeout;
            ReadBufferSize = src.ReadBufferSize;
            QueryReuslt = src.QueryReuslt;
        }

        /// <summary>
        /// ポート名
        /// </summary>
        public string PortName;

        /// <summary>
        /// ボーレート
        /// </summary>
        public int BaudRate = 9600;

        /// <summary>
        /// データ長
        /// </summary>
        public int DataBits = 8;

        /// <summary>
        /// パリティ
        /// </summary>
        public Parity ParitySet;

        /// <summary>
        /// ストップビット長
        /// </summary>
        public StopBits StopBitsSet = StopBits.One;

        /// <summary>
        /// RTS制御
        /// </summary>
        public bool RtsEnable;

        /// <summary>
        /// サンプリング・ブレーク検出(値は、ms)
        /// </summary>
        public int Timeout = 1000;

        /// <summary>
        /// 受信バッファサイズ
        /// </summary>
        public int ReadBufferSize = 0x10000;

        /// <summary>
        /// クエリ結果
        /// </summary>
        public string QueryReuslt = "";

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>内部値情報</returns>
        public override string ToString()
        {
            // A null PortName adds nothing after its label, because string concatenation treats
            // null as empty.
            return "PortName=" + PortName
                + ",BaudRate=" + BaudRate.ToString()
                + ",DataBits=" + DataBits.ToString()
                + ",ParitySet=" + ParitySet.ToString()
                + ",StopBitsSet=" + StopBitsSet.ToString()
                + ",RtsEnable=" + RtsEnable.ToString()
                + ",Timeout=" + Timeout.ToString()
                + ",ReadBufferSize=" + ReadBufferSize.ToString()
                + ",QueryReuslt=" + QueryReuslt;
        }

        /// <summary>
        /// 指定の要素と等しいかの確認
        /// </summary>
        /// <param name="target">t比較対象</param>
        /// <returns>成否</returns>
        public bool Compare(CSerialSettings target)
        {
            // Strings compare by value with ==. A null target throws NullReferenceException rather
            // than returning false.
            if ((this.PortName == target.PortName)
                && (this.BaudRate == target.BaudRate)
                && (this.DataBits == target.DataBits)
                && (this.ParitySet == target.ParitySet)
                && (this.StopBitsSet == target.StopBitsSet)
                && (this.RtsEnable == target.RtsEnable)
                && (this.Timeout == target.Timeout)
                && (this.ReadBufferSize == target.ReadBufferSize)
                && (this.QueryReuslt == target.QueryReuslt)
               )
            { return true; }
            else
            { return false; }
        }
    }

    /// <summary>
    /// シリアルポートを開くときに使う動的データ用設定情報
    /// </summary>
    class CDynamicSerialSettings
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CDynamicSerialSettings() { }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="src">コピー元</param>
        public CDynamicSerialSettings(CDynamicSerialSettings src)
        {
            // Only the two fields this class has are copied.
            PortName = src.PortName;
            Timeout = src.Timeout;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="src">コピー元</param>
        public CDynamicSerialSettings(CSerialSettings src)
        {
            // Takes only the port name and timeout from a full settings object, and the other
            // serial fields are dropped.
            PortName = src.PortName;
            Timeout = src.Timeout;
        }

        /// <summary>
        /// ポート名
        /// </summary>
        public string PortName;

        /// <summary>
        /// サンプリング・ブレーク検出(値は、ms)
        /// </summary>
        public int Timeout = 1000;

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>内部値情報</returns>
        public override string ToString()
        {
            return "PortName=" + PortName
                + ",Timeout=" + Timeout.ToString();
        }

        /// <summary>
        /// 指定の要素と等しいかの確認
        /// </summary>
        /// <param name="target">t比較対象</param>
        /// <returns>成否</returns>
        public bool Compare(CSerialSettings target)
        {
            // Compares against a full CSerialSettings but checks only PortName and Timeout, so
            // settings that differ only in baud rate or parity still count as equal.
            if ((this.PortName == target.PortName)
                && (this.Timeout == target.Timeout)
               )
            { return true; }
            else
            { return false; }
        }
    }

    /// <summary>
    /// Tcpを開くときに使う情報
    /// </summary>
    class CTcpSettings
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CTcpSettings() { }

        /// <summary>
        /// 接続先IPアドレス
        /// </summary>
        public string IpAddress = "";

        /// <summary>
        /// 接続先ポート。
        /// </summary>
        public ushort Port;

        /// <summary>
        /// [ms], -1:no check
        /// </summary>
        public int ConnectTimeoutMs = -1;

        /// <summary>
        /// [ms], -1:no check
        /// </summary>
        public int SendTimeoutMs = -1;

        /// <summary>
        /// [ms], -1:no check
        /// </summary>
        public int ReceiveTimeoutMs = -1;

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>内部値情報</returns>
        public override string ToString()
        {
            // Port is printed as a number, since it is a ushort.
            return "IpAddress=" + IpAddress
                + ",Port=" + Port.ToString()
                + ",ConnectTimeoutMs=" + ConnectTimeoutMs.ToString()
                + ",SendTimeoutMs=" + SendTimeoutMs.ToString()
                + ",ReceiveTimeoutMs=" + ReceiveTimeoutMs.ToString();
        }

        /// <summary>
        /// 指定の要素と等しいかの確認
        /// </summary>
        /// <param name="target">比較対象</param>
        /// <returns>成否</returns>
        public bool Compare(CTcpSettings target)
        {
            // All five fields must match, including the timeout values.
            if ((this.IpAddress == target.IpAddress)
                && (this.Port == target.Port)
                && (this.ConnectTimeoutMs == target.ConnectTimeoutMs)
                && (this.SendTimeoutMs == target.SendTimeoutMs)
                && (this.ReceiveTimeoutMs == target.ReceiveTimeoutMs)
               )
            { return true; }
            else
            { return false; }
        }
    }
}
