/*
 * Describes one navigation entry: its label, an optional page view model type and an optional
 * icon, all settable after construction.
 */
using FluentAvalonia.UI.Controls;

namespace Dratavo.Connect.AdminUtility.Navigation {
    public class NavItemModel(string displayName, Type? pageViewModel, FASymbol? icon = null) {
        public string DisplayName { get; set; } = displayName;
        public Type? PageViewModel { get; set; } = pageViewModel;
        public FASymbol? Icon { get; set; } = icon;
    }
}
