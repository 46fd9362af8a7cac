/*
 * Gives view-model classes a PropertyChanged event, which derived setters raise through
 * OnPropertyChanged with the name of the property that changed.
 */
using System.ComponentModel;

namespace BaseLibrary.Common
{
    /// <summary>
    /// プロパティ変更通知の基底クラス
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティの変更を通知する
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
