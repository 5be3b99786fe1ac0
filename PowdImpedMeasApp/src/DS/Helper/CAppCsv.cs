/*
 * Keeps a CSV reader/writer's field delimiter and decimal separator in step with the application's
 * shared CSV settings. The constructor applies the current settings and subscribes to their change
 * notifications. Each later change of Delimiters or DecimalSeparator re-applies only that value,
 * and Dispose removes the subscription.
 */
using PowdImpedMeasApp;
using System.ComponentModel;

namespace DS.Helper
{
    internal class CAppCsv : CCsvWrapper
    {
        DataAppSettings AppSettingsData { get; } = App.AppSettingsData;
        /// <summary>
        /// Removing the handler before adding it leaves at most one subscription for this instance;
        /// the initial Update calls apply the settings as they are now, because no change event
        /// fires for values already set.
        /// </summary>
        public CAppCsv(string filePath, string mode = "r"): base(filePath, mode)
        {
            AppSettingsData.Csv.PropertyChanged -= ObservePropertyChanged;
            AppSettingsData.Csv.PropertyChanged += ObservePropertyChanged;
            UpdateDelimiters();
            UpdateDecimalSeparator();
        }

        public override void Dispose()
        {
            // The shared settings object holds a delegate to this instance, so without this
            // removal the instance would stay reachable and keep reacting to setting changes after
            // disposal.
            AppSettingsData.Csv.PropertyChanged -= ObservePropertyChanged;
            base.Dispose();
        }
        /// <summary>
        /// Reads the global settings directly, without an instance: SEMICOLON gives ";", PERIOD
        /// gives ".", and COMMA or any other value gives ",".
        /// </summary>
        public static string GetCsvDelimiter()
        {
            string ret;
            switch (App.AppSettingsData.Csv.Delimiters)
            {
                case E_CSV_DELIMITERS.PERIOD: ret = "."; break;
                case E_CSV_DELIMITERS.COMMA:
                default: ret = ","; break;
                case E_CSV_DELIMITERS.SEMICOLON: ret = ";"; break;
            }
            return ret;
        }

        private void ObservePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Delimiters":
                    UpdateDelimiters();
                    break;
                case "DecimalSeparator":
                    UpdateDecimalSeparator();
                    break;
            }
        }

        private void UpdateDelimiters()
        {
            switch (AppSettingsData.Csv.Delimiters)
            {
                // An unrecognized enum value returns here and keeps whatever Delimiters already
                // holds, unlike GetCsvDelimiter, which falls back to a comma.
                default: return;
                case E_CSV_DELIMITERS.PERIOD: Delimiters = "."; break;
                case E_CSV_DELIMITERS.COMMA: Delimiters = ","; break;
                case E_CSV_DELIMITERS.SEMICOLON: Delimiters = ";"; break;
            }
        }
        private void UpdateDecimalSeparator()
        {
            // Only PERIOD and COMMA are handled; any other value leaves DecimalSeparator as it
            // was.
            switch (AppSettingsData.Csv.DecimalSeparator)
            {
                case E_CSV_DECIMAL_SEPARATOR.PERIOD: DecimalSeparator = "."; break;
                case E_CSV_DECIMAL_SEPARATOR.COMMA: DecimalSeparator = ","; break;
            }
        }
    }
}
