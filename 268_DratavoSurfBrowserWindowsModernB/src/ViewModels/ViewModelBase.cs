using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings and lets each view model
    /// release what it holds.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IViewModelBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; without a name it takes the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The text of the key in the string resources of the app (Resources/StringResources.xaml);
        /// the key itself when there is none.
        /// </summary>
        protected static string GetLocalizedString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public virtual void Dispose()
        {
        }
    }
}
