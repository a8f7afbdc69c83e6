/*
 * Holds protocol adapter settings as observable properties validated by their attributes: two
 * required host/port pairs, an optional name and optional webhook receiver inputs. Flipping
 * OverwriteName or ShowWhrInput changes which conditional rules apply, so both handlers clear all
 * recorded errors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.AdminUtility.ViewModels;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Dratavo.Connect.Installer.Common;

namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs
{
    public partial class PaConfigInputViewModel : ViewModelBase
    {
        /// <summary>
        /// Required only while OverwriteName is true.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [RequiredIf(nameof(OverwriteName), true)]
        private string? _paName;

        [ObservableProperty]
        private bool _paNameVisible = true;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomRequired]
        [ForbidLoopback]
        private string _msHost;

        /// <summary>
        /// Only 1 to 65535 passes, so 0 or 70000 yields an error.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomRequired]
        [Range(1, 65535)]
        private int _msPort;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomRequired]
        [ForbidLoopback]
        private string _lsHost;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomRequired]
        [Range(1, 65535)]
        private int _lsPort;
        
        [ObservableProperty]
        private bool _overwriteName;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [CustomValidation(typeof(PaConfigInputViewModel), nameof(ValidateWhrHost))]
        private string _whrHost;

        /// <summary>
        /// Starts at 5551; unlike WhrHost, its rules don't depend on ShowWhrInput.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Range(1, 65535)]
        [CustomRequired]
        private int _whrPort = 5551;
        
        [ObservableProperty]
        private bool _showWhrInput;

        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Ignores the passed value and reads WhrHost from the instance; it fails only when the
        /// webhook inputs are shown and the host can't form a receiver URI, so hidden inputs always
        /// pass.
        /// </summary>
        public static ValidationResult? ValidateWhrHost(object? e, ValidationContext validationContext)
        {
            // The cast assumes the validation target is this view model.
            var instance = (PaConfigInputViewModel)validationContext.ObjectInstance;
            if (instance.ShowWhrInput &&
                !InstallerHelper.TryCreateWebhookReceiverUri(instance.WhrHost, out var whr))
            {
                return new ValidationResult($"{instance.WhrHost} is not a valid URL");
            }
            
            return ValidationResult.Success;
        }

        partial void OnOverwriteNameChanged(bool value)
        {
            // A null property name clears errors for every property.
            ClearErrors(null);
        }

        partial void OnShowWhrInputChanged(bool value)
        {
            ClearErrors(null);
        }
    }
}
