using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Unity;

namespace MD_CD_PST_Rename.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The container the view model resolves its services and windows from.
        /// </summary>
        public IUnityContainer Unity { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value changes.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
