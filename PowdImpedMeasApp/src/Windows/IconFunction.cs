/*
 * Produces System.Drawing.Icon objects in two ways: extracting an icon by index from a file
 * through ExtractIconEx, or asking the shell through SHGetFileInfo for the icon associated with a
 * path, a CSIDL folder or a known-folder GUID. The .mun helpers search the Windows SystemResources
 * folder and act only when the pattern matches exactly one file, then pass it to the count and
 * extraction methods. The icon methods build a managed copy of the native icon before a finally
 * block releases the native handles, PIDL or path buffer, and yield null when no icon is obtained.
 */
using System;
using IO = System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Windows
{
    /// <summary>
    /// アイコン関係の取得クラス
    /// </summary>
    public class IconFunction
    {
        #region "IMalloc取得"
        /// <summary>
        /// Supplies the shell allocator that GetSpecialFolderAssociatedImage needs to free the PIDL
        /// returned by SHGetSpecialFolderLocation.
        /// </summary>
        private static Win32API.IMalloc GetSHMalloc()
        {
            Win32API.IMalloc iMalloc;
            Win32API.Shell32.SHGetMalloc(out iMalloc);
            return iMalloc;
        }

        #endregion

        #region "アイコン表示"
        /// <summary>
        /// Large picks the large handle from ExtractIconEx; Small picks the small one, or adds
        /// SHGFI_SMALLICON to the SHGetFileInfo flags.
        /// </summary>
        public enum IconSize
        {
            Small,
            Large,
        }
        #region "Mun"
        /// <summary>
        /// システム内蔵の検索対象MUNファイルパスを取得します
        /// </summary>
        public static string[] GetSystemResourcesMunFiles(string searchPattern = "*.mun")
        {
            // Searches only the top level of the Windows folder's SystemResources subfolder;
            // Directory.GetFiles throws if that folder does not exist.
            return IO.Directory.GetFiles(IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SystemResources"), searchPattern);
        }

        /// <summary>
        /// システム内蔵の検索対象MUNファイルのアイコンの数を取得します。
        /// </summary>
        public static int GetSystemResourcesMunFileIconTotalNum(string searchPattern)
        {
            var muns = GetSystemResourcesMunFiles(searchPattern);
            // A pattern matching several files, such as the default "*.mun" when more than one
            // exists, yields 0, as does a pattern matching none.
            if (1 == muns.Length)
            {
                return GetIconTotalNum(muns[0]);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// システム内蔵の検索対象MUNファイルからアイコンを取得します。
        /// </summary>
        public static Icon GetSystemResourcesMunFileIcon(string searchPattern, int index, IconSize size)
        {
            var muns = GetSystemResourcesMunFiles(searchPattern);
            if (1 == muns.Length)
            {
                var mun = muns[0];

                int iconCount = GetIconTotalNum(mun);
                // An index at or beyond the file's icon count returns null without extracting.
                if (index < iconCount)
                {
                    return GetIcon(mun, index, size);
                }
            }
            return null;
        }


        #endregion
        #region"Icon"
        /// <summary>
        /// アイコンの数を取得します。
        /// </summary>
        public static int GetIconTotalNum(string path)
        {
            IntPtr hIconLarge = IntPtr.Zero;
            IntPtr hIconSmall = IntPtr.Zero;
            try
            {
                // Calls ExtractIconEx with index -1 and returns its result as the count; any
                // handles it sets are released in the finally block.
                return (int)Win32API.Shell32.ExtractIconEx(path, -1, out hIconLarge, out hIconSmall, 1);
            }
            finally
            {
                if (hIconSmall != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(hIconLarge);
                }
                if (hIconLarge != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(hIconSmall);
                }
            }
        }
        /// <summary>
        /// ファイルから指定インデックスのアイコンを取得します。
        /// </summary>
        public static Icon GetIcon(string path, int index, IconSize size)
        {
            IntPtr hIconLarge = IntPtr.Zero;
            IntPtr hIconSmall = IntPtr.Zero;
            try
            {
                // Requests one large and one small icon at the index; success is judged afterwards
                // by which handles are non-zero.
                Win32API.Shell32.ExtractIconEx(path, index, out hIconLarge, out hIconSmall, 1);
                if (IconSize.Large == size)
                {
                    if (hIconLarge != IntPtr.Zero)
                    {
                        Icon icon = Icon.FromHandle(hIconLarge);
                        // Icon.FromHandle does not take ownership of the native handle, so a new
                        // Icon is built from it before the finally block destroys the extracted
                        // handles.
                        return new Icon(icon, icon.Size);
                    }
                }
                else
                {
                    if (hIconSmall != IntPtr.Zero)
                    {
                        Icon icon = Icon.FromHandle(hIconSmall);
                        return new Icon(icon, icon.Size);
                    }
                }
            }
            finally
            {
                if (hIconSmall != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(hIconLarge);
                }
                if (hIconLarge != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(hIconSmall);
                }
            }
            return null;
        }
        /// <summary>
        /// ファイルの関連付けアイコンを取得します。
        /// </summary>
        public static Icon GetFileAssociatedIcon(string path, IconSize size)
        {
            Win32API.SHFILEINFO shinfo = new Win32API.SHFILEINFO();
            // Display name, type name and attributes are requested along with the icon, but only
            // hIcon is read here.
            SHGFI flag = SHGFI.SHGFI_ICON | SHGFI.SHGFI_DISPLAYNAME | SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_ATTRIBUTES;
            if (IconSize.Small == size)
            {
                flag |= SHGFI.SHGFI_SMALLICON;
            }
            try
            {
                // A zero return or a zero hIcon means no icon, and control falls through to return
                // null.
                if (Win32API.Shell32.SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(typeof(Win32API.SHFILEINFO)), flag) != IntPtr.Zero && shinfo.hIcon != IntPtr.Zero)
                {
                    Icon icon = Icon.FromHandle(shinfo.hIcon);
                    return new Icon(icon, icon.Size);
                }
            }
            finally
            {
                // The icon handle filled in by SHGetFileInfo belongs to the caller, so it is
                // destroyed here; the copy returned above is unaffected.
                if (shinfo.hIcon != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(shinfo.hIcon);
                }
            }
            return null;
        }
        /// <summary>
        /// スペシャルフォルダ
        /// </summary>
        public static Icon GetSpecialFolderAssociatedImage(CSIDL csidl, IconSize size)
        {
            Win32API.SHFILEINFO shinfo = new Win32API.SHFILEINFO();
            // SHGFI_PIDL makes SHGetFileInfo treat its first argument as an item ID list instead
            // of a path string.
            SHGFI flag = SHGFI.SHGFI_ICON | SHGFI.SHGFI_DISPLAYNAME | SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_ATTRIBUTES | SHGFI.SHGFI_PIDL;
            if (IconSize.Small == size)
            {
                flag |= SHGFI.SHGFI_SMALLICON;
            }
            IntPtr pidlLocation = IntPtr.Zero;
            try
            {
                // Resolves the CSIDL to a PIDL allocated by the shell, which the finally block
                // frees through IMalloc.
                Win32API.Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out pidlLocation);
                if (Win32API.Shell32.SHGetFileInfo(pidlLocation, 0, ref shinfo, (uint)Marshal.SizeOf(typeof(Win32API.SHFILEINFO)), flag) != IntPtr.Zero && shinfo.hIcon != IntPtr.Zero)
                {
                    Icon icon = Icon.FromHandle(shinfo.hIcon);
                    return new Icon(icon, icon.Size);
                }
            }
            finally
            {
                if (shinfo.hIcon != IntPtr.Zero)
                {
                    Win32API.User32.DestroyIcon(shinfo.hIcon);
                }
                if (pidlLocation != IntPtr.Zero)
                {
                    GetSHMalloc().Free(pidlLocation);
                }
            }
            return null;
        }
        /// <summary>
        /// スペシャルフォルダ
        /// </summary>
        public static Icon GetSpecialFolderAssociatedImage(Guid guid, IconSize size)
        {
            KnownFolderFlag flag = KnownFolderFlag.KF_FLAG_DONT_VERIFY | KnownFolderFlag.KF_FLAG_DONT_UNEXPAND | KnownFolderFlag.KF_FLAG_NO_ALIAS;
            IntPtr ppszPath = IntPtr.Zero;
            try
            {
                Win32API.Shell32.SHGetKnownFolderPath(guid, flag, IntPtr.Zero, out ppszPath);
                // The path is copied into a managed string before the finally block frees the
                // COM-allocated buffer with FreeCoTaskMem.
                return GetFileAssociatedIcon(Marshal.PtrToStringUni(ppszPath), size);
            }
            finally
            {
                if(ppszPath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(ppszPath);
                }
            }
        }

        /// <summary>
        /// スペシャルフォルダ(IDが定義されているもの)
        /// </summary>
        public static Icon GetSpecialFolderAssociatedImage(KnownFolderId enKnownFolderId, IconSize size)
        {
            // Only IDs that have an entry in Win32API.KnownFolderIdDictionary are mapped to a
            // GUID; any other ID returns null.
            if (Win32API.KnownFolderIdDictionary.ContainsKey(enKnownFolderId))
            {
                return GetSpecialFolderAssociatedImage(Win32API.KnownFolderIdDictionary[enKnownFolderId], size);

            }
            return null;
        }
        #endregion

        #endregion
    }
}
