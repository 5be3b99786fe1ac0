/*
 * Lets the user edit a copy of the shared communication settings in a settings window. On
 * construction, App.CommunicationSettingsData is copied into Data, and the view binds to that
 * copy. SaveAndCloseCommand copies the edits back into the shared object, writes them to the XML
 * file at DataPath, then closes. CloseCommand closes without copying back, which discards the
 * edits. The window to close arrives as the command parameter.
 */
using DS.Helper;
using System.Runtime.CompilerServices;

namespace PowdImpedMeasApp
{
    class CCommunicationSettingsViewModel : CNotificationObject
    {
        public DataCommunicationSettings Data { get; } = new DataCommunicationSettings();
        /// <summary>
        /// Evaluated once per view model instance; this is the file SaveAndCloseWindow overwrites.
        /// </summary>
        public string DataPath { get; } = CGFunc.GetSettingXmlFilePath(E_SCREEN_TYPE.COMM_SETTING);

        CLocalLogWrapper m_wlog;

        #region Commands

        private CDelegateCommand _saveAndCloseCommand;
        public CDelegateCommand SaveAndCloseCommand
        {
            get
            {
                // Created lazily and cached. A parameter that is neither ICloseable nor null makes
                // the cast throw before anything is saved.
                return _saveAndCloseCommand ?? (_saveAndCloseCommand = new CDelegateCommand(obj =>
                {
                    m_wlog.LogOpe($"Click [SaveAndCloseCommand].");
                        SaveAndCloseWindow((ICloseable)obj);
                }));
            }
        }

        private CDelegateCommand _closeCommand;
        public CDelegateCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new CDelegateCommand(obj =>
                {
                    m_wlog.LogOpe($"Click [CloseCommand].");
                        CloseWindow((ICloseable)obj);
                }));
            }
        }

        #endregion

        public CCommunicationSettingsViewModel()
        {
            m_wlog = new CLocalLogWrapper(GetType().Name, E_LOG_ID.APP);
            // Working on a copy means edits reach the shared settings only through
            // SaveAndCloseWindow.
            Data.Copy(App.CommunicationSettingsData);
        }

        /// <summary>
        /// 閉じる 設定値を保存して閉じる
        /// </summary>
        /// <param name="window"></param>
        private void SaveAndCloseWindow(ICloseable window)
        {
            // Copy first, then write, so the file matches what the rest of the program now sees. A
            // throwing WriteXml leaves the shared settings changed and the window open.
            App.CommunicationSettingsData.Copy(Data);
            App.CommunicationSettingsData.WriteXml(DataPath);
            CloseWindow(window);
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <param name="window"></param>
        private void CloseWindow(ICloseable window)
        {
            // Null is allowed and simply closes nothing.
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
