/*
 * Reads the application's version history from an XML resource embedded in the running assembly
 * and deserializes it with XmlSerializer into DataHistoryApplication, whose "History" root element
 * holds an array of "Version" elements.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using Windows;
using OxyPlot.Wpf;

namespace Data
{
    #region アプリケーション履歴

    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("History")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DataHistoryApplication
    {

        /// <summary>
        /// Stays null when nothing was deserialized, so callers must check it before use.
        /// </summary>
        private DataHistorysVersion[] versionField;

        [System.Xml.Serialization.XmlElementAttribute("Version")]
        public DataHistorysVersion[] Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    public static class HistoryApplicationHelper
    {
        /// <summary>
        /// アプリケーション履歴XML情報の読込
        /// </summary>
        public static DataHistoryApplication ReadHitoryVersionXml()
        {
            // Created before the try so the caller gets an empty object rather than null when the
            // resource is missing or any step throws; the bare catch below discards the exception.
            DataHistoryApplication dataHistory = new DataHistoryApplication();

            try
            {
                // アセンブリの参照を取得する
                Assembly asm = Assembly.GetExecutingAssembly();

                // 実行アセンブリに埋め込まれたリソースストリームを取得
                var resourceStream = asm.GetManifestResourceStream(asm.GetName().Name + ".HistoryApplication.xml");

                // resourceName はリソースの名前空間付きの名前
                // 存在しないリソースを指定すると resourceStream は null となる
                if (resourceStream != null)
                {
                    // シリアライザを作成
                    XmlSerializer serializer =
                        new XmlSerializer(typeof(DataHistoryApplication));
                    // 逆シリアル化して表示
                    dataHistory = (DataHistoryApplication)serializer.Deserialize(resourceStream);

                }
            }
            catch { }

            return dataHistory;
        }

    }
    #endregion
}
