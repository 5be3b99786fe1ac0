/*
 * Write side of a shared variable: a name plus a set-only object Data.
 */
namespace VariableSpace
{
    /// <summary>
    /// 変数書き込みIF
    /// </summary>
    public interface IVariableWriter : IVariable
    {
        object Data { set; }
    }
}
