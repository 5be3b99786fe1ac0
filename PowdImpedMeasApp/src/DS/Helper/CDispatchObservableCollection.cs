/*
 * An observable collection whose inserts, replacements, removals, moves and clears run on the
 * dispatcher captured at creation, so bound controls get change notifications on their own thread
 * while other threads add items. Each override hands its base call to Dispatch.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace DS.Helper
{
    /// <summary>
    /// 変更を画面スレッド（Dispatcher）で行う ObservableCollection（測定タスクのスレッドから追加できる）
    /// </summary>
    public class CDispatchObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>画面スレッドの Dispatcher</summary>
        private readonly Dispatcher m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        protected override void InsertItem(int index, T item)
        {
            Dispatch(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Dispatch(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Dispatch(() => base.RemoveItem(index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Dispatch(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Dispatch(() => base.ClearItems());
        }

        private void Dispatch(Action action)
        {
            // On the dispatcher thread the change runs at once.
            if (m_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Invoke is synchronous: the calling thread waits until the UI thread has applied
                // the change, so the item is in the collection when Add returns.
                m_dispatcher.Invoke(action);
            }
        }
    }
}
