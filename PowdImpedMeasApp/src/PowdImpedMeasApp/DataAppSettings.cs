/*
 * Holds the application settings, whose only content here is the CSV format: the field delimiter
 * and the decimal separator. The outer class forwards Initialize and Copy to the nested CSV
 * object, which sets its two enum values through SetProperty.
 */
namespace PowdImpedMeasApp
{
    /// <summary>
    /// アプリ設定（AppSetupSettings.xml）
    /// </summary>
    public class DataAppSettings : DataCommon<DataAppSettings>
    {
        #region プロパティ
        /// <summary>
        /// CSV設定
        /// </summary>
        public DataAppSettingsCsv Csv { get; set; } = new DataAppSettingsCsv();
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            Csv.Initialize();
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataAppSettings src)
        {
            // Copies values into the existing Csv object rather than taking src.Csv's reference,
            // so this Csv remains the same object for anything holding it.
            Csv.Copy(src.Csv);
        }
        #endregion 公開メソッド
    }

    /// <summary>
    /// アプリ設定：CSV
    /// </summary>
    public class DataAppSettingsCsv : DataCommon<DataAppSettingsCsv>
    {
        #region メンバ変数
        private E_CSV_DELIMITERS m_delimiters;
        private E_CSV_DECIMAL_SEPARATOR m_decimalSeparator;
        #endregion メンバ変数

        #region プロパティ
        /// <summary>
        /// 区切り文字
        /// </summary>
        public E_CSV_DELIMITERS Delimiters
        {
            get { return m_delimiters; }
            set { SetProperty(ref m_delimiters, value); }
        }

        /// <summary>
        /// 小数点区切り文字
        /// </summary>
        public E_CSV_DECIMAL_SEPARATOR DecimalSeparator
        {
            get { return m_decimalSeparator; }
            set { SetProperty(ref m_decimalSeparator, value); }
        }
        #endregion プロパティ

        #region 公開メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The defaults are a comma between fields and a period as the decimal point.
            Delimiters = E_CSV_DELIMITERS.COMMA;
            DecimalSeparator = E_CSV_DECIMAL_SEPARATOR.PERIOD;
        }

        /// <summary>
        /// インスタンスをコピー
        /// </summary>
        public override void Copy(DataAppSettingsCsv src)
        {
            // Both values are enums, so after the copy nothing is shared with src.
            Delimiters = src.Delimiters;
            DecimalSeparator = src.DecimalSeparator;
        }
        #endregion 公開メソッド
    }
}
