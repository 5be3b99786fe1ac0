namespace VariableSpace
{
    /// <summary>
    /// 共有変数（名前とデータを持ち、読み出し・書き込みIFを提供する）
    /// </summary>
    public class Variable : IVariableReader, IVariableWriter
    {
        /// <summary>変数名</summary>
        public string Name { get; }

        /// <summary>データ</summary>
        public object Data { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="strName">変数名</param>
        /// <param name="objData">初期データ</param>
        public Variable(string strName, object objData)
        {
            Name = strName;
            Data = objData;
        }

        /// <summary>
        /// 複製
        /// </summary>
        public Variable Clone()
        {
            // The clone gets the same Data object, not a copy of it. If Data is mutable, a change
            // made through the clone shows through the original, and a change made through the
            // original shows through the clone.
            return new Variable(Name, Data);
        }
    }
}
