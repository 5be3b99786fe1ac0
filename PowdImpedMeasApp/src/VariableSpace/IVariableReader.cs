/*
 * Read side of a shared variable: a name plus a get-only object Data.
 */
namespace VariableSpace
{
    /// <summary>
    /// 変数読み出しIF
    /// </summary>
    public interface IVariableReader : IVariable
    {
        object Data { get; }
    }
}
