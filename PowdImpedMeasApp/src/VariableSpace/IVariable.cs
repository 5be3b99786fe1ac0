namespace VariableSpace
{
    /// <summary>
    /// GlobalSpaceの変数要素 IF
    /// </summary>
    public enum EN_VARIABLE
    {
        /// <summary>ハートビート送信</summary>
        HEART_BEAT_BRILAVEL,
        /// <summary>外部ハートビート送信</summary>
        HEART_BEAT_EXT,
        /// <summary>XY台接続</summary>
        XY_CONNECTION,
        /// <summary>機種名</summary>
        MODEL_NAME,
        /// <summary>PCバージョン</summary>
        PC_VERSION,
        /// <summary>XY台バージョン</summary>
        XY_VERSION,
    }

    /// <summary>
    /// 基本IF
    /// </summary>
    public interface IVariable
    {
        /// <summary>
        /// Name identifies the variable and is inherited by both the reader and the writer
        /// interfaces.
        /// </summary>
        string Name { get; }
    }
}
