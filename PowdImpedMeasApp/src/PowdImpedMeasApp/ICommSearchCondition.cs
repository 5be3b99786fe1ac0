namespace PowdImpedMeasApp
{
    /// <summary>
    /// 通信ポート探索の条件（CCommSerialPortSearchCondition）
    /// </summary>
    interface ICommSearchCondition
    {
    }
}
