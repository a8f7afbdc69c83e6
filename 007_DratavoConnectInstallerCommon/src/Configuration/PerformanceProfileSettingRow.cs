/*
 * Holds one line of the profile comparison grid: a fixed category, name and current value, plus a
 * NewValue computed by a stored resolver. NewValue raises PropertyChanged when it changes, so
 * data-bound UI refreshes.
 */
using System;
using System.ComponentModel;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    public class PerformanceProfileSettingRow : INotifyPropertyChanged
    {
        private readonly Func<PerformanceProfileType, string> newValueResolver;
        private string _newValue;

        public string Category { get; }

        public string Name { get; }

        public string CurrentValue { get; }

        public string NewValue
        {
            get => _newValue;
            private set
            {
                // An equal value raises no event, so switching to a profile with the same text
                // leaves the row silent.
                if (_newValue == value) return;
                _newValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NewValue)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PerformanceProfileSettingRow(
            string category,
            string name,
            string currentValue,
            PerformanceProfileType selectedProfile,
            Func<PerformanceProfileType, string> newValueResolver)
        {
            Category = category;
            Name = name;
            CurrentValue = currentValue;
            this.newValueResolver = newValueResolver;
            // Sets the backing field directly, so no PropertyChanged event fires during
            // construction.
            _newValue = newValueResolver(selectedProfile);
        }

        /// <summary>
        /// Call this on every row when the selected profile changes; it reruns the resolver and
        /// notifies only if the text differs.
        /// </summary>
        public void UpdateNewValue(PerformanceProfileType selectedProfile)
        {
            NewValue = newValueResolver(selectedProfile);
        }
    }
}
