/*
 * Searches a WPF visual tree depth-first for the first descendant of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace WpfCustomControl
{
    /// <summary>
    /// WPF 控件的辅助方法
    /// </summary>
    public static class WpfControlHelper
    {
        /// <summary>
        /// 在可视化后代中查找第一个指定类型的对象（深度优先）
        /// </summary>
        /// <typeparam name="T">要查找的类型</typeparam>
        /// <param name="parent">查找起点的依赖对象（不包括其本身）</param>
        /// <returns>第一个指定类型的可视化后代，如果没有找到则为 null</returns>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (null == parent) return null;
            var hCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < hCount; i++)
            {
                var hChild = VisualTreeHelper.GetChild(parent, i);
                // A matching child wins at once; otherwise its whole subtree is searched before
                // the next sibling, so a nested match under an earlier child beats a direct match
                // in a later child.
                if (hChild is T hFound) return hFound;
                hFound = FindVisualChild<T>(hChild);
                if (null != hFound) return hFound;
            }
            return null;
        }
    }
}
