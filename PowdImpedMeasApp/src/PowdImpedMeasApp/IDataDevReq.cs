namespace PowdImpedMeasApp
{
    /// <summary>
    /// デバイスの設定値の問い合わせ結果（DataReqLcrSettings / DataReqRmSettings / DataReqNull）
    /// </summary>
    public interface IDataDevReq : IDataDevOutput
    {
    }
}
