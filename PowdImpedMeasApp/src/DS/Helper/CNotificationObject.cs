/*
 * Base for bindable objects: derived setters call SetProperty, which stores a changed value and
 * raises PropertyChanged with the property name the compiler supplies from the caller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DS.Helper
{
    /// <summary>
    /// プロパティ変更通知の基底クラス
    /// </summary>
    public abstract class CNotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更を通知する
        /// </summary>
        /// <param name="propertyName">プロパティ名（省略時は呼出し元）</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null and nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 値が変わった場合に設定して変更を通知する
        /// </summary>
        /// <returns>true:変更あり</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Equal values return false without raising the event, so unchanged values cause no
            // notification.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            // The field is assigned before notifying, so handlers read the new value.
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
