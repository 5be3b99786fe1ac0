/*
 * Holds sample information: mass, true density and a temperature reading, each in a
 * DataExpansionDouble. The three objects come from field initializers, which in C# run before the
 * base constructor calls Initialize, so Initialize can configure them in place. Copy also works in
 * place, so bindings to the three objects stay attached to the same instances.
 */
using DS.Helper;
using System;


namespace PowdImpedMeasApp
{
    /// <summary>
    /// 試料情報
    /// </summary>
    public class DataMaterialInfo : DataCommon< DataMaterialInfo>
    {
        /// <summary>
        /// 試料情報(重さ)
        /// </summary>
        private DataExpansionDouble m_measInfoMassG = new DataExpansionDouble();

        /// <summary>
        /// 試料情報(真密度)
        /// </summary>
        private DataExpansionDouble m_measTrueDensity = new DataExpansionDouble();
        /// <summary>
        /// 温度測定値
        /// </summary>
        private DataExpansionDouble m_temperature = new DataExpansionDouble();

        /// <summary>
        /// 試料情報(重さ)
        /// </summary>
        public DataExpansionDouble MeasInfoMassG
        {
            get { return m_measInfoMassG; }
            set { SetProperty(ref m_measInfoMassG, value); }
        }

        /// <summary>
        /// 試料情報(真密度)
        /// </summary>
        public DataExpansionDouble MeasTrueDensity
        {
            get { return m_measTrueDensity; }
            set { SetProperty(ref m_measTrueDensity, value); }
        }

        /// <summary>
        /// 温度測定値
        /// </summary>
        public DataExpansionDouble Temperature
        {
            get { return m_temperature; }
            set { SetProperty(ref m_temperature, value); }
        }


        #region / Method 
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The last argument is a standard .NET fixed-point format. F4, F3 and F2 give four,
            // three and two decimals, matching the decimals of the fourth argument (0.0001, 0.001,
            // 0.01). Mass starts at 0.3, density and temperature start at NaN, and only
            // temperature has a negative lower number (-20).
            MeasInfoMassG.Initialize(0.3, 0, 99.9999, 0.0001, "F4");
            MeasTrueDensity.Initialize(double.NaN, 0, 99.999, 0.001, "F3");
            Temperature.Initialize(double.NaN, -20, 60, 0.01, "F2");
        }


        /// <summary>
        /// 複製の作成
        /// </summary>
        public override void Copy(DataMaterialInfo src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("Argument src is null.");
            }

            // Values are copied into the existing objects instead of swapping references, so the
            // property setters and their notifications are not used here.
            MeasInfoMassG.Copy(src.MeasInfoMassG);
            MeasTrueDensity.Copy(src.MeasTrueDensity);
            Temperature.Copy(src.Temperature);
        }
        #endregion

    }
}
