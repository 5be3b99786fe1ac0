using System;
using System.Management;
using System.Security.Cryptography;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// COMポート探索　条件指定クラス
    /// </summary>
    class CCommSerialPortSearchCondition : ICommSearchCondition
    {
        /// <summary>
        /// COMポート探索_COM指定
        /// </summary>
        public bool IncludeSerialPort { get; set; }

        /// <summary>
        /// 求めるデバイスの説明フィルタ。
        /// </summary>
        public Func<ManagementBaseObject, bool> Filter { get; set; }
    }

}
