/*
 * Holds where and under what name measurement data is saved: root path, sample name, CSV file name
 * and a comment. Changing RootPath or SampleName raises Event_UpdateSaveDirView so listeners can
 * refresh the shown save location. CsvFileName is marked XmlIgnore and is left out of Copy, so
 * neither ReadXml nor Clone carries it over. A clone holds the empty string set by Initialize.
 */
using DS.Helper;
using System;
using System.Xml.Serialization;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// Dataset データ保存先
    /// </summary>
    public class DataSaveIn : DataCommon< DataSaveIn>
    {
        #region / Member
        /// <summary>
        /// 保存するルートパス
        /// </summary>
        private string m_rootPath;

        /// <summary>
        /// 保存するサンプル名
        /// </summary>
        private string m_sampleName;

        /// <summary>
        /// 保存するCSVファイル名
        /// </summary>
        private string m_csvFileName;

        /// <summary>
        /// 測定コメント
        /// </summary>
        private string m_comment;
        #endregion

        #region / Event / Proeprty

        /// <summary>
        /// 保存するルートパス
        /// </summary>
        public string RootPath
        {
            get { return m_rootPath; }
            set
            {
                SetProperty(ref m_rootPath, value);
                // Raised after every assignment, whether or not the value changed, including
                // assignments from Initialize and Copy.
                Event_UpdateSaveDirView?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 保存するサンプル名
        /// </summary>
        public string SampleName
        {
            get { return m_sampleName; }
            set
            {
                SetProperty(ref m_sampleName, value);
                Event_UpdateSaveDirView?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 保存するCSVファイル名
        /// </summary>
        [XmlIgnore]
        public string CsvFileName
        {
            get { return m_csvFileName; }
            set { SetProperty(ref m_csvFileName, value); }
        }

        /// <summary>
        /// 測定コメント
        /// </summary>
        public string Comment
        {
            get { return m_comment; }
            set { SetProperty(ref m_comment, value); }
        }

        /// <summary>
        /// SaveDir更新通知をおこなうイベント
        /// </summary>
        public event EventHandler<EventArgs> Event_UpdateSaveDirView;
        #endregion

        #region / Method 
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // During construction no handler is attached yet, so these assignments raise no event.
            RootPath = "";
            SampleName = "";
            CsvFileName = "";
            Comment = "";
        }


        /// <summary>
        /// 複製の作成
        /// </summary>
        public override void Copy(DataSaveIn src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("Argument src is null.");
            }

            // Copy raises Event_UpdateSaveDirView twice, once for RootPath and once for
            // SampleName, and leaves CsvFileName as it is.
            RootPath = src.RootPath;
            SampleName = src.SampleName;
            Comment = src.Comment;
        }
        #endregion
    }
}
