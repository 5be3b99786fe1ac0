namespace DS.Tools
{
    /// <summary>
    /// コントロール（View Model 間）制御の基本IF
    /// </summary>
    public interface ICtrlBase
    {
    }
}
