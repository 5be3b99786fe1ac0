
/*
 * Command that does nothing and reports success. Execute requires Init to have set m_commandInfo,
 * whose PostProc then receives an output with no option.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// 空実装のデバイスコマンド。
    /// </summary>
    internal class CDevCmdNon : CDevCmdBase
    {
        public CDevCmdNon() : base()
        {
        }
        /// <summary>
        /// 空実装。
        /// </summary>
        /// <returns>正常終了したらTrue。</returns>
        public override bool Execute()
        {
            this.m_outData.IsSuccess = true;
            this.m_outData.Option = null;
            // The null check covers only PostProc, so m_commandInfo itself must be non-null.
            this.m_commandInfo.PostProc?.Invoke(this.m_outData);
            return true;
        }
    }
}
