// Written from its callers: the admin utility's page base (its shell is absent from the corpus).
namespace Dratavo.HelpDesk.Utility.Admin.Framework.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Microsoft.Practices.Prism.PubSubEvents;
    using Dratavo.HelpDesk.Utility.Admin.Framework.Config;

    /// <summary>
    /// Marks a page view-model for the utility's shell to discover.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExportViewModelAttribute : Attribute
    {
    }

    /// <summary>
    /// Published when the configuration was read again (true when it changed).
    /// </summary>
    public class ModelReloadedEvent : PubSubEvent<bool>
    {
    }

    /// <summary>
    /// Base of the admin pages: change notification, validation of the annotated properties, saving and health checks.
    /// </summary>
    public abstract class HelpDeskPageViewModel : INotifyPropertyChanged
    {
        protected HelpDeskPageViewModel(IEventAggregator eventAggregator, IMutableHelpDeskConfig mutableConfig)
        {
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            MutableConfig = mutableConfig;
            eventAggregator.GetEvent<ModelReloadedEvent>().Subscribe(OnModelReloaded);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pages are saved in ascending order of this number.
        /// </summary>
        public virtual int SavePriority
        {
            get { return 0; }
        }

        protected IMutableHelpDeskConfig MutableConfig { get; private set; }

        protected bool SupressPropertyNotifications { get; set; }

        /// <summary>
        /// Saves the page; refused while an annotated property is invalid.
        /// </summary>
        public virtual bool ApplyChanges()
        {
            return GetType().GetProperties().All(p => IsPropertyValid(p.Name));
        }

        public void PageLoad()
        {
            OnPageLoad();
        }

        public Task RunHealthChecks()
        {
            return OnRunHealthChecks();
        }

        protected virtual void OnPageLoad()
        {
        }

        protected abstract Task OnRunHealthChecks();

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (SupressPropertyNotifications)
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyChangedCompleted(propertyName);
        }

        protected virtual void OnPropertyChangedCompleted(string propertyName)
        {
        }

        /// <summary>
        /// Refreshes every binding of the page.
        /// </summary>
        protected virtual void OnModelReloaded(bool eventParameter)
        {
            NotifyPropertyChanged(string.Empty);
        }

        protected bool IsPropertyValid(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            if (property == null || property.GetIndexParameters().Length > 0)
            {
                return true;
            }

            return Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, null);
        }

        protected static object GetResource(string key)
        {
            return Application.Current == null ? null : Application.Current.TryFindResource(key);
        }
    }
}
