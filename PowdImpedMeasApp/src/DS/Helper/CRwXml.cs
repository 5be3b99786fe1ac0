/*
 * Loads and saves objects as XML files with XmlSerializer, catching every exception and reporting
 * only success or failure as a bool.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DS.Helper
{
    /// <summary>
    /// オブジェクトのXML読み書きクラス
    /// </summary>
    public static class CRwXml
    {
        /// <summary>
        /// XMLファイルからオブジェクトを読み込む
        /// </summary>
        /// <returns>true:成功</returns>
        public static bool ReadObjectData<T>(out T data, string path)
        {
            // data holds the default value of T whenever false is returned.
            data = default(T);
            try
            {
                // FileMode.Open throws for a missing file, and the catch turns that into false.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    data = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                // A document that deserializes to null also counts as failure.
                return data != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// オブジェクトをXMLファイルに書き込む
        /// </summary>
        /// <returns>true:成功</returns>
        public static bool WriteObjectData<T>(T data, string path)
        {
            try
            {
                // FileMode.Create truncates an existing file first, so a failed serialization can
                // leave it empty or partial.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, data);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
