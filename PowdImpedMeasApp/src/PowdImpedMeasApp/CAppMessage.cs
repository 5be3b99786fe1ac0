/*
 * Loads the message table once, from an XML resource embedded in the executable, into a dictionary
 * keyed by each Message element's Id attribute, and answers lookups from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリケーションのメッセージ一覧（実行ファイルに埋め込んだ AppMessage.xml）
    /// </summary>
    public class CAppMessage
    {
        /// <summary>埋め込みリソース名</summary>
        private const string RESOURCE_NAME = "PowdImpedMeasApp.AppMessage.xml";

        /// <summary>メッセージID → メッセージ</summary>
        private readonly Dictionary<string, string> m_messages;

        /// <summary>
        /// コンストラクタ（メッセージ一覧を読み込む）
        /// </summary>
        public CAppMessage()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_NAME))
            {
                // ToDictionary throws on a repeated Id or on a Message without an Id (a null key),
                // and a missing resource gives a null stream that Load rejects; either way,
                // construction fails.
                m_messages = XDocument.Load(stream).Root.Elements("Message")
                    .ToDictionary(item => (string)item.Attribute("Id"), item => item.Value);
            }
        }

        /// <summary>
        /// メッセージを取得する
        /// </summary>
        /// <param name="id">メッセージID</param>
        /// <returns>メッセージ（IDがなければID）</returns>
        public string GetMessage(string id)
        {
            // An unknown id is returned unchanged, so callers always get some text.
            return m_messages.TryGetValue(id, out string message) ? message : id;
        }
    }
}
