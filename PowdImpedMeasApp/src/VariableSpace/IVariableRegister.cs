/*
 * Map-structure contract whose Register property returns the same interface type.
 */
namespace VariableSpace
{
    /// <summary>
    /// 変数共有マップ構造IF
    /// </summary>
    public interface IVariableRegister
    {
        IVariableRegister Register { get; }
    }
}
