using System;

namespace Data
{
    /// <summary>
    /// アプリケーション履歴のバージョン要素（History/Version）
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DataHistorysVersion
    {
    }
}
