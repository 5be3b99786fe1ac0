/*
 * The viewer's file list is a three-level tree: a root, folder nodes under the root, and
 * measurement-file nodes under each folder. Each node's Property.Path holds a directory or a file
 * path. IsFile depends only on depth, and GetOrAddFolder adds to the node it is called on, so
 * AddFiles and AddFolder build a correct tree only when called on the root. Add and remove events
 * are raised on the node the method was called on. Check changes always go to the root through
 * OnNotifyChekedFilesChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 閲覧ファイルの階層（最上位 → フォルダ → 測定ファイル）
    /// 追加・削除・チェック変更は最上位の節のイベントで知らせる
    /// </summary>
    public class DataPageViewerFile : DataHierarchy<DataPageViewerFileProperty>
    {
        /// <summary> ファイル操作イベントの引数 </summary>
        public class DataPageViewerFileEventAegs : EventArgs
        {
            /// <summary> 対象の測定ファイル </summary>
            public DataPageViewerFile[] Files { get; }

            /// <summary> コンストラクタ </summary>
            public DataPageViewerFileEventAegs(DataPageViewerFile[] files)
            {
                // The array is handed on as is, so handlers see the same array the sender built.
                Files = files;
            }
        }

        #region イベント
        /// <summary> 測定ファイルを追加した </summary>
        public event EventHandler<DataPageViewerFileEventAegs> AddFilesEvent;
        /// <summary> 測定ファイルを削除する </summary>
        public event EventHandler<DataPageViewerFileEventAegs> RemoveFilesEvent;
        /// <summary> 測定ファイルのチェックが変わった </summary>
        public event EventHandler<DataPageViewerFileEventAegs> ChekedFilesChanged;
        #endregion

        #region プロパティ
        /// <summary> 測定ファイルの節か（フォルダの子） </summary>
        private bool IsFile => Parent != null && Parent.Parent != null;

        /// <summary> 最上位の節 </summary>
        private DataPageViewerFile Root
        {
            // Walks Parent links up to the node that has no parent.
            get
            {
                DataHierarchy<DataPageViewerFileProperty> node = this;
                while (node.Parent != null)
                {
                    node = node.Parent;
                }
                // The as-cast gives null when the top node is some other DataHierarchy type.
                // OnNotifyChekedFilesChanged allows for that with ?.
                return node as DataPageViewerFile;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 測定ファイルを追加する（フォルダごとにまとめる。追加済みのファイルは除く）
        /// </summary>
        /// <param name="filePaths">測定ファイルのパス</param>
        /// <returns>追加した測定ファイルの節</returns>
        public DataPageViewerFile[] AddFiles(IEnumerable<string> filePaths)
        {
            // Collects only the nodes actually created in this call.
            var added = new List<DataPageViewerFile>();
            foreach (string path in filePaths)
            {
                // Files are grouped by their directory. The folder node is created on first use.
                DataPageViewerFile folder = GetOrAddFolder(Path.GetDirectoryName(path));
                // Matching uses exact ordinal string equality, so a different letter case or
                // separator counts as a different file. A path repeated in the same input is
                // skipped the second time, because the first copy is already in folder.Child.
                if (folder.Child.Any(item => item.Property.Path == path))
                {
                    continue;
                }
                // The parent link is set at creation, so the new node's depth makes IsFile true
                // for it.
                var file = new DataPageViewerFile { Parent = folder };
                file.Property.Path = path;
                folder.Child.Add(file);
                // Runs only after the node has been attached to the folder.
                file.Property.UpdateParentIsChecked(file);
                added.Add(file);
            }
            // Empty input, or input made only of duplicates, raises no event and returns an empty
            // array.
            if (0 < added.Count)
            {
                AddFilesEvent?.Invoke(this, new DataPageViewerFileEventAegs(added.ToArray()));
            }
            return added.ToArray();
        }

        /// <summary>
        /// フォルダとその中の測定ファイル(*.csv)を追加する
        /// </summary>
        /// <returns>追加した測定ファイルの節</returns>
        public DataPageViewerFile[] AddFolder(string folderPath)
        {
            // The folder node is added even if it holds no .csv file, so an empty folder still
            // shows in the tree.
            GetOrAddFolder(folderPath);
            return AddFiles(Directory.GetFiles(folderPath, "*.csv"));
        }

        /// <summary>
        /// 節（フォルダまたは測定ファイル）を削除する
        /// </summary>
        /// <returns>削除した測定ファイルの節</returns>
        public DataPageViewerFile[] Remove(DataPageViewerFile node)
        {
            // A null node or the root returns an empty array with no event, so the root itself can
            // never be removed.
            if (node == null || node.Parent == null)
            {
                return new DataPageViewerFile[0];
            }
            // The files are gathered and the event raised before detaching, so handlers still see
            // the nodes inside the tree.
            DataPageViewerFile[] files = node.GetFiles();
            RemoveFilesEvent?.Invoke(this, new DataPageViewerFileEventAegs(files));

            DataHierarchy<DataPageViewerFileProperty> parent = node.Parent;
            parent.Child.Remove(node);
            // If siblings remain, the first one refreshes the parent's check state. A folder whose
            // last file is removed stays in the tree, with no refresh.
            if (0 < parent.Child.Count)
            {
                parent.Child[0].Property.UpdateParentIsChecked(parent.Child[0]);
            }
            return files;
        }

        /// <summary>
        /// この節に含まれる測定ファイル（測定ファイルの節ならそれ自身）
        /// </summary>
        public DataPageViewerFile[] GetFiles()
        {
            // A file node is a leaf and returns itself.
            if (IsFile)
            {
                return new[] { this };
            }
            // Folders and the root recurse into their children, so calling this on the root
            // gathers every file. A folder with no files gives an empty array.
            return Child.OfType<DataPageViewerFile>().SelectMany(item => item.GetFiles()).ToArray();
        }

        /// <summary>
        /// チェックの変更を最上位の節のイベントで知らせる
        /// </summary>
        public void OnNotifyChekedFilesChanged()
        {
            DataPageViewerFile root = Root;
            // The sender is the root, but the files listed are those under the node whose check
            // changed.
            root?.ChekedFilesChanged?.Invoke(root, new DataPageViewerFileEventAegs(GetFiles()));
        }

        /// <summary>
        /// フォルダ内の測定ファイルの新規チェックの可否を設定する（チェック済みのファイルは外せるよう常に可）
        /// </summary>
        public void SetIsEnableCheckedFile(bool isEnable)
        {
            foreach (var file in Child)
            {
                // A file whose IsCheckedWithoutUpdate is anything but false stays enabled so it
                // can still be unchecked. Example: with isEnable false, an unchecked file is
                // disabled and a checked file stays enabled.
                file.Property.IsEnableChecked = isEnable || file.Property.IsCheckedWithoutUpdate != false;
            }
        }

        /// <summary>
        /// チェックのないフォルダの新規チェックの可否を設定する（チェックのあるフォルダは常に可）
        /// </summary>
        public void SetIsEnableCheckedFolder(bool isEnable)
        {
            // Meant for the root, whose children are folders.
            foreach (var folder in Child)
            {
                // A folder counts as checked if any of its files is anything but false.
                bool hasChecked = folder.Child.Any(file => file.Property.IsCheckedWithoutUpdate != false);
                if (isEnable || hasChecked)
                {
                    // Only the folder is enabled here. Its files keep their current state.
                    folder.Property.IsEnableChecked = true;
                    continue;
                }
                // A folder with no checked file is disabled together with all of its files.
                folder.Property.IsEnableChecked = false;
                foreach (var file in folder.Child)
                {
                    file.Property.IsEnableChecked = false;
                }
            }
        }

        /// <summary>
        /// 子階層の節は測定ファイルの節として作る
        /// </summary>
        protected override DataHierarchy<DataPageViewerFileProperty> CreateChild()
        {
            // Children made by the base class are of this type, which the OfType filters in
            // GetFiles and GetOrAddFolder rely on.
            return new DataPageViewerFile();
        }

        /// <summary>
        /// フォルダの節（なければ追加する）
        /// </summary>
        private DataPageViewerFile GetOrAddFolder(string folderPath)
        {
            // Exact path match. The first match wins.
            var folder = Child.OfType<DataPageViewerFile>().FirstOrDefault(item => item.Property.Path == folderPath);
            if (folder == null)
            {
                folder = new DataPageViewerFile { Parent = this };
                folder.Property.Path = folderPath;
                // Adding a folder raises no event, because AddFilesEvent reports files only.
                Child.Add(folder);
            }
            return folder;
        }
        #endregion
    }
}
