/*
 * Empty command class with only a parameterless constructor and no behaviour.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// アボート用コマンド空実装。
    /// </summary>
    internal class CDevCmdAbort
    {
        public CDevCmdAbort()
        {
        }
    }
}
