/*
 * Tracks which viewer files are checked, grouped by parent folder, and enforces two limits read
 * from App.AppIni: how many folders may have checked files and how many files each folder may have
 * checked. Events raised by the file tree lead to ChangeCheckedFile or RemoveCheckedFile, which
 * update the folder-to-files dictionary. UpdateCheckedFileList then drops empty folders and
 * enables or disables further checking in the tree. When a limit is exceeded, the selected
 * processing type decides which check is undone: the new one or the oldest in the same folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PowdImpedMeasApp
{
    /// <summary> 閲覧データ情報クラス </summary>
    public class DataPageViewer : DataCommon<DataPageViewer>
    {
        /// <summary> CheckedFile 最大超過時の処理タイプ </summary>
        public enum E_CHECKED_FILE_MAX_PROC_TYPE
        {
            /// <summary> 新規データをチェックしない </summary> 
            TYPE_01,
            /// <summary> 古いデータからチェクを外してチェックをいれる </summary> 
            TYPE_02,
        }


        DataPageViewerFile m_files = new DataPageViewerFile();
        /// <summary> ディレクトリ情報 </summary>
        public DataPageViewerFile Files
        {
            get
            {
                return m_files;
            }
            set
            {
                m_files = value;
                NotifyPropertyChanged(nameof(Files));
            }
        }

        /// <summary>
        /// Both limits are copied once, when the object is created.
        /// </summary>
        int m_checkedFolderMaxCount = App.AppIni.Viewer_FileList_CheckedFolderMaxCount;
        int m_checkedFileMaxCount = App.AppIni.Viewer_FileList_CheckedFileMaxCount;
        /// <summary>
        /// Each key is a parent folder node and each value lists its checked files in the order
        /// they were added. The TYPE_02 mode relies on that order, because index 0 is the oldest
        /// check.
        /// </summary>
        Dictionary<DataPageViewerFile, List<DataPageViewerFile>> m_checkedFolderFileDict = new Dictionary<DataPageViewerFile, List<DataPageViewerFile>>();
        /// <summary> CheckedFile 最大超過時の処理タイプ </summary>
        public E_CHECKED_FILE_MAX_PROC_TYPE CheckedFileMaxProcType { get; set; }

        DataPageViewerChart m_compareChart0Data = new DataPageViewerChart();
        /// <summary> 比較用のチャートデータ </summary>
        public DataPageViewerChart CompareChart0Data
        {
            get
            {
                return m_compareChart0Data;
            }
            set
            {
                m_compareChart0Data = value;
                NotifyPropertyChanged(nameof(CompareChart0Data));
            }
        }

        DataPageViewerChart m_compareChart1Data = new DataPageViewerChart();
        /// <summary> 比較用のチャートデータ </summary>
        public DataPageViewerChart CompareChart1Data
        {
            get
            {
                return m_compareChart1Data;
            }
            set
            {
                m_compareChart1Data = value;
                NotifyPropertyChanged(nameof(CompareChart1Data));
            }
        }

        public DataPageViewer()
        {
            CheckedFileMaxProcType = E_CHECKED_FILE_MAX_PROC_TYPE.TYPE_01;

            // The handlers are attached to the DataPageViewerFile held in m_files when the object
            // is built.
            m_files.AddFilesEvent += Files_AddFilesEvent;
            m_files.RemoveFilesEvent += Files_RemoveFilesEvent;
            m_files.ChekedFilesChanged += Files_ChekedFilesChanged;
        }

        private void Files_AddFilesEvent(object sender, DataPageViewerFile.DataPageViewerFileEventAegs e)
        {
            var o = sender as DataPageViewerFile;
            if (o == null) return;
            if (e == null) return;
            ChangeCheckedFile(e.Files);
        }

        private void Files_RemoveFilesEvent(object sender, DataPageViewerFile.DataPageViewerFileEventAegs e)
        {
            var o = sender as DataPageViewerFile;
            if (o == null) return;
            if (e == null) return;
            RemoveCheckedFile(e.Files);
        }

        private void Files_ChekedFilesChanged(object sender, DataPageViewerFile.DataPageViewerFileEventAegs e)
        {
            var o = sender as DataPageViewerFile;
            if (o == null) return;
            if (e == null) return;
            ChangeCheckedFile(e.Files);
        }

        /// <summary> 初期化 </summary>
        public override void Initialize()
        {
            Files.Initialize();
            Files.Property.ValueStr = string.Empty;
            CompareChart0Data.Initialize();
            CompareChart1Data.Initialize();
        }

        /// <summary> コピー </summary>
        public override void Copy(DataPageViewer src)
        {
            // Copy writes into the existing Files object rather than replacing it, so the event
            // subscriptions made in the constructor stay attached.
            Files.Copy(src.Files);
            CompareChart0Data.Copy(src.CompareChart0Data);
            CompareChart1Data.Copy(src.CompareChart1Data);
        }

        /// <summary> PostReadXml </summary>
        public override bool PostReadXml(string path)
        {
            // The non-short-circuit |= means all three objects always run PostReadXml. The result
            // is true if any of them returned true.
            bool ret = Files.PostReadXml(path);
            ret |= CompareChart0Data.PostReadXml(path);
            ret |= CompareChart1Data.PostReadXml(path);
            return ret;
        }


        /// <summary> チェック中のファイル情報を操作します </summary>
        void ChangeCheckedFile(DataPageViewerFile[] files)
        {
            if (files == null) return;

            // 値は保持しておき、閲覧用のチェックファイルを更新する都度に
            // フォルダ内で一つのファイルのみチェック付け挙動をさせない。

            var bakMaxProcType = CheckedFileMaxProcType;
            // In a batch of several files, the mode is forced to TYPE_01 for the loop, so files
            // over the limit are rejected instead of displacing older checks. For example, with a
            // limit of 3 per folder, a batch of 5 checked files in one folder keeps the first 3
            // and unchecks the last 2. The previous mode is restored after the loop.
            if (1 < files.Length)
            {
                CheckedFileMaxProcType = E_CHECKED_FILE_MAX_PROC_TYPE.TYPE_01;
            }

            for (var i = 0; i < files.Length; i++)
            {
                // A null IsChecked, the indeterminate state, neither adds nor removes the file.
                if (files[i].Property.IsChecked.HasValue == true)
                {
                    if (files[i].Property.IsChecked.Value == true)
                    {
                        AddCheckedFileList(files[i]);
                    }
                }
                if (files[i].Property.IsChecked.HasValue == true)
                {
                    if (files[i].Property.IsChecked.Value == false)
                    {
                        RemoveCheckedFileList(files[i]);
                    }
                }
            }

            if (1 < files.Length)
            {
                CheckedFileMaxProcType = bakMaxProcType;
            }

            UpdateCheckedFileList();
        }

        /// <summary> チェック中のファイル情報を操作します </summary>
        void RemoveCheckedFile(DataPageViewerFile[] files)
        {
            if (files == null) return;

            for (var i = 0; i < files.Length; i++)
            {
                RemoveCheckedFileList(files[i]);
            }

            UpdateCheckedFileList();
        }

        /// <summary> チェック中のファイルの情報でDictionaryを更新します </summary>
        void AddCheckedFileList(DataPageViewerFile file)
        {
            // Only files with a DataPageViewerFile parent are tracked; top-level entries are
            // ignored.
            var parent = file.Parent as DataPageViewerFile;
            if (parent == null) return;

            if(!m_checkedFolderFileDict.ContainsKey(parent))
            {
                m_checkedFolderFileDict[parent] = new List<DataPageViewerFile>();
            }
            else
            {
                // A file that is already listed is not added again, so a repeated check event
                // cannot push the count over the limit.
                if (m_checkedFolderFileDict[parent].Contains(file)) return;
            }

            m_checkedFolderFileDict[parent].Add(file);

            // The file is added first and tested afterwards, so going over by one triggers the
            // rollback below. For example, with a folder limit of 2, a first check in a third
            // folder makes Count 3.
            bool isFolderCountInLimit = m_checkedFolderFileDict.Count <= m_checkedFolderMaxCount;
            bool isFileCountInLimit = m_checkedFolderFileDict[parent].Count <= m_checkedFileMaxCount;
            if (isFolderCountInLimit == false || isFileCountInLimit == false)
            {
                switch(CheckedFileMaxProcType)
                {
                    case E_CHECKED_FILE_MAX_PROC_TYPE.TYPE_01:
                        {   
                            // IsCheckedWithoutUpdate followed by UpdateIsChecked unchecks the new
                            // file and then refreshes its state.
                            file.Property.IsCheckedWithoutUpdate = false;
                            file.Property.UpdateIsChecked();

                            RemoveCheckedFileList(file);
                        }
                        break;
                    case E_CHECKED_FILE_MAX_PROC_TYPE.TYPE_02:
                        {
                            // The oldest entry of this folder is unchecked. If the overflow comes
                            // from the folder count, the new folder's list holds only the file
                            // just added, so index 0 is that same file.
                            m_checkedFolderFileDict[parent][0].Property.IsCheckedWithoutUpdate = false;
                            m_checkedFolderFileDict[parent][0].Property.UpdateIsChecked();
                            RemoveCheckedFileList(m_checkedFolderFileDict[parent][0]);
                        }
                        break;
                }
            }
        }

        /// <summary> チェック中のファイルの情報でDictionaryを更新します </summary>
        void RemoveCheckedFileList(DataPageViewerFile file)
        {
            var parent = file.Parent as DataPageViewerFile;
            if (parent == null) return;
            if(!m_checkedFolderFileDict.ContainsKey(parent))
            {
                return;
            }
            if(!m_checkedFolderFileDict[parent].Contains(file))
            {
                return;
            }
            // The folder key remains even when its list becomes empty; UpdateCheckedFileList
            // purges it. Until then, the empty key still counts toward the folder limit.
            m_checkedFolderFileDict[parent].Remove(file);
        }


        /// <summary> チェック中のファイル情報を更新します </summary>
        void UpdateCheckedFileList()
        {
            // The keys are snapshotted with ToArray because removing entries while enumerating the
            // live key collection would throw.
            foreach (var key in m_checkedFolderFileDict.Keys.ToArray())
            {
                if (m_checkedFolderFileDict[key].Count <= 0)
                {
                    // 空のフォルダはDictionaryから削除しておく。
                    m_checkedFolderFileDict.Remove(key);
                }
            }

            bool bUpdateIsEnableCheckedFile = true;
            bool bUpdateIsEnableCheckedFoder = true;
            switch (CheckedFileMaxProcType)
            {
                // In TYPE_02 the per-folder toggle is skipped, because a new check displaces the
                // oldest one and checking must stay possible.
                case E_CHECKED_FILE_MAX_PROC_TYPE.TYPE_02:
                    bUpdateIsEnableCheckedFile = false;
                    break;
            }

            // フォルダ内の閲覧ファイル数を超えていないかのチェック
            if (bUpdateIsEnableCheckedFile == true)
            {
                foreach (DataPageViewerFile file in m_files.Child)
                {
                    var fileCount = m_checkedFolderFileDict.ContainsKey(file) ? m_checkedFolderFileDict[file].Count : 0;
                    // A folder is locked once its count reaches the maximum, not only after
                    // exceeding it. For example, with a maximum of 3, three checked files disable
                    // new checks, and unchecking one re-enables them.
                    if (m_checkedFileMaxCount <= fileCount)
                    {
                        // チェックした閲覧ファイル数を超えた場合、閲覧ファイルの新規チェックはできないようにする。
                        // （チェック済みのチェックを外すことはできる。）
                        file.SetIsEnableCheckedFile(false);
                    }
                    else
                    {
                        file.SetIsEnableCheckedFile(true);
                    }
                }
            }

            // フォルダ数を超えていないかのチェック
            if (bUpdateIsEnableCheckedFoder == true)
            {
                var folderCount = m_checkedFolderFileDict.Count;
                // The folder limit is applied with the same reach-the-maximum rule, on the
                // top-level Files node.
                if (m_checkedFolderMaxCount <= folderCount)
                {
                    // チェックした閲覧フォルダ数を超えた場合、閲覧フォルダの新規チェックはできないようにする。
                    // （チェック済みのチェックを外すことはできる。）
                    m_files.SetIsEnableCheckedFolder(false);
                }
                else
                {
                    m_files.SetIsEnableCheckedFolder(true);
                }
            }

            // 設定した値(hogeEnable)を、UIの設定値（hogeIsEnable）に反映させる
            Application.Current.MainWindow.UpdateLayout();
        }

    }
}
