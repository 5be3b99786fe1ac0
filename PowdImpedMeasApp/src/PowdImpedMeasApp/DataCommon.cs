/*
 * Base for settings objects that are reset, copied, cloned and saved to or loaded from XML files
 * through CRwXml. The constructor creates the logger and then calls the subclass Initialize, so
 * every new instance starts from its defaults. ReadXml parses the file into a temporary T and
 * copies it into this instance, so the object keeps its identity for anything bound to it.
 * WriteXml writes this instance as it is. Subclasses supply Initialize and Copy and may override
 * the four Pre/Post hooks, which run around each file operation and stop it by returning false.
 */
using DS.Helper;
using System.IO;
using System.Xml.Serialization;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// T is the deriving class itself. The new() constraint lets Clone create a fresh instance, and
    /// the (T)this casts depend on each subclass passing its own type as T.
    /// </summary>
    public abstract class DataCommon< T> : DS.Helper.CNotificationObject , IDataCommon where T : DataCommon<T>, new()
    {
        #region / Memver 

        /// <summary>
        /// ログ
        /// </summary>
        protected CLocalLogWrapper m_wlog;

        #endregion

        #region / Constructor 

        /// <summary>
        /// コンストラクター
        /// </summary>
        public DataCommon()
        {
            // The logger is created before Initialize is called, so an override of Initialize can
            // already log.
            m_wlog = new CLocalLogWrapper(this.GetType().Name, new E_LOG_ID[] { E_LOG_ID.APP });
            // The abstract Initialize runs from the base constructor. In C#, the subclass field
            // initializers have already run at this point, but the subclass constructor body has
            // not.
            Initialize();
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public DataCommon( T src):this()
        {
            // This runs after this() has applied the defaults, so any field the subclass Copy does
            // not touch keeps its Initialize value.
            Copy(src);
        }

        #endregion

        #region / public Method 

        /// <summary>
        /// データの初期化
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// 複製の作成
        /// </summary>
        public abstract void Copy(T src);

        /// <summary>
        /// 複製の作成
        /// </summary>
        public T Clone()
        {
            // new T() already runs Initialize, so the clone starts from defaults and Copy then
            // overwrites only the fields it covers.
            T objRet = new T();
            objRet.Copy((T)this);
            return objRet;
        }

        /// <summary>
        /// xmlから読み込み
        /// </summary>
        public bool ReadXml(string path)
        {
            m_wlog.LogInf("Read meas setting. (file: " + path + ")");

            if (string.IsNullOrEmpty(path))
            {
                m_wlog.LogErr("Invalid file path.");
                return false;
            }

            if (!PreReadXml(path))
            {
                m_wlog.LogErr("File read failed. (pre process)");
                return false;
            }

            T tmp;
            // The file is parsed into tmp first, so if reading fails this instance is left
            // unchanged.
            if (!CRwXml.ReadObjectData(out tmp, path))
            {
                m_wlog.LogErr("File read failed.");
                return false;
            }

            // Data is replaced only after a successful read. If PostReadXml then fails, false is
            // returned even though the data has already been replaced.
            Copy(tmp);

            if (!PostReadXml(path))
            {
                m_wlog.LogErr("File read failed. (post process)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// xmlへ書き出し
        /// </summary>
        public bool WriteXml(string path)
        {
            m_wlog.LogInf("Write meas setting. (file: " + path + ")");

            if (string.IsNullOrEmpty(path))
            {
                m_wlog.LogErr("Invalid file path.");
                return false;
            }

            if (!PreWriteXml(path))
            {
                m_wlog.LogErr("File write failed. (pre process)");
                return false;
            }

            // Path.GetDirectoryName gives an empty string for a bare file name such as "a.xml". In
            // that case no directory is created. Exceptions from CreateDirectory are not caught
            // here and reach the caller.
            string strDirPath = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(strDirPath) && !Directory.Exists(strDirPath))
            {
                Directory.CreateDirectory(strDirPath);
            }

            if (!CRwXml.WriteObjectData((T)this, path))
            {
                m_wlog.LogErr("File write failed.");
                return false;
            }

            if (!PostWriteXml(path))
            {
                m_wlog.LogErr("File write failed. (post process)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// xml読込準備
        /// </summary>
        public virtual bool PreReadXml(string path)
        {
            // The default hooks return true, so without overrides ReadXml and WriteXml only log,
            // check the path and do the file operation.
            return true;
        }

        /// <summary>
        /// xml読込後処理
        /// </summary>
        public virtual bool PostReadXml(string path)
        {
            return true;
        }

        /// <summary>
        /// xml書込準備
        /// </summary>
        public virtual bool PreWriteXml(string path)
        {
            return true;
        }

        /// <summary>
        /// xml書込後処理
        /// </summary>
        public virtual bool PostWriteXml(string path)
        {
            return true;
        }
        #endregion
    }
}
