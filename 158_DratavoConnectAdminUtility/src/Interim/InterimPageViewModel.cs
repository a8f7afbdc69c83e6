/*
 * Declares a page view model that adds nothing beyond PageViewModelBase.
 */
using Dratavo.Connect.AdminUtility.ViewModels;

namespace Dratavo.Connect.AdminUtility.Interim;

public class InterimPageViewModel : PageViewModelBase {
}
