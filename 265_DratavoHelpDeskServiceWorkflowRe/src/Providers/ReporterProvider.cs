/*
 * Looks up or creates reporter records in a reporter service by email address and returns the
 * reporter id. The constructor applies a token to the service connection before FindReporter or
 * CreateReporter runs. CreateReporter derives first and last names from the display name or from
 * the part of the address before '@'. It tries a chain of fallbacks, then pads, truncates and
 * capitalizes the names. Disposal passes through to the held service, at most once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Dratavo.HelpDesk.Framework.Core;

using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Contracts.Reporter;

using REST = Dratavo.HelpDesk.Service.Workflow.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Providers
{
    public class ReporterProvider: IReporterProvider
    {
        /// <summary>
        /// Destructor: Release unmanaged resources.
        /// </summary>
        ~ReporterProvider()
        {
            //pass false as param, unmanaged resource clean-up
            Dispose(false);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="reporterService"></param>
        /// <param name="hdToken"></param>
        public ReporterProvider(IReporterService reporterService, string hdToken)
        {
            // Both public lookup methods dereference ReporterService, so it must be non-null
            // before they are called, whether passed here or set later through the property; a
            // null service here only skips applying the token.
            ReporterService = reporterService;
            if (ReporterService != null)
            {
                ReporterService.Connection.ApplyToken(hdToken);
            }
        }

        /// <summary>
        /// Reporter service.
        /// </summary>
        public IReporterService ReporterService { get; set; }

        /// <summary>
        /// Find reporter for email address.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times.", Justification = "Method only disposes of disposable objects once.")]
        public async Task<int?> FindReporter(EmailAddressModel email)
        {
            int? reporterId = null;

            var reporters = await ReporterService.GetReporters(null, null, email.Address, null, 1, true, true);
            var reporter = reporters.FirstOrDefault(r => email.Address.Equals(r.Email, StringComparison.InvariantCultureIgnoreCase));
            if (reporter != null)
            {
                reporterId = reporter.ReporterId;
            }

            return reporterId;
        }

        /// <summary>
        /// Create a reporter for email address.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public async Task<int?> CreateReporter(EmailAddressModel email)
        {
            var newReporter = BuildReporterFromEmailAddress(email);
            // No search for an existing reporter happens here; the id comes straight from the
            // model the service returns.
            var reporter = await ReporterService.CreateReporter(newReporter);
            return reporter.ReporterId;
        }

        /// <summary>
        /// Dispose reporter service.
        /// </summary>
        public void Dispose()
        {
            //call actual cleanup method with disposing true (dispose is called explicitly)
            Dispose(true);
            //take instance form finalization queue
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The bulk of the clean-up code is implemented in Dispose(bool).
        /// </summary>
        /// <param name="disposing"></param>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This class does not override objects finalizer.")]
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the service is disposed at most once.
            if (_disposed)
            {
                return;
            }
            
            // The finalizer passes false, so the managed service is disposed only from an explicit
            // Dispose call.
            if (disposing)
            {
                // Dispose managed resources.

                if (ReporterService != null)
                {
                    ReporterService.Dispose();
                }
            }

            // Note disposing has been done.
            _disposed = true;
        }

        private static NewReporterModel BuildReporterFromEmailAddress(EmailAddressModel email)
        {
            var reporter = new NewReporterModel
            {
                Email = email.Address
            };
            
            if (!string.IsNullOrWhiteSpace(email.Name))
            {
                // The display name splits at its last space, so "Mary Ann Lee" gives first
                // "MaryAnn" (space stripped) and last "Lee".
                reporter = ParseReporterName(reporter, email.Name, " ");
            }
            // Alias is the text before the first '@'. The dot, underscore and positional fallbacks
            // reuse it, and each runs only while a name is still blank or under two characters.
            var alias = email.Address.Split('@')[0];
            if (IsReporterNameInvalid(reporter.FirstName, reporter.LastName))
            {
                // For example, alias "john.smith" gives "john" and "smith".
                reporter = ParseReporterName(reporter, alias, ".");
            }
            if (IsReporterNameInvalid(reporter.FirstName, reporter.LastName))
            {
                reporter = ParseReporterName(reporter, alias, "_");
            }
            if (IsReporterNameInvalid(reporter.FirstName, reporter.LastName))
            {
                reporter.FirstName = RemoveNonAlphaCharacters(alias.Truncate(2));
                // As a last resort, the alias is split by position: for "jdoe", Skip(2) leaves
                // "oe" as the last name. Digits and other non-letters are stripped from both
                // parts.
                reporter.LastName = RemoveNonAlphaCharacters(new string(alias.Skip(2).ToArray()));
            }
            // Names still blank or under two characters, such as a first name "j", get the
            // placeholder resource.
            if (string.IsNullOrWhiteSpace(reporter.FirstName) || reporter.FirstName.Length < 2)
            {
                reporter.FirstName = REST.Resources.ReporterNamePlaceholder;
            }
            if (string.IsNullOrWhiteSpace(reporter.LastName) || reporter.LastName.Length < 2)
            {
                reporter.LastName = REST.Resources.ReporterNamePlaceholder;
            }
            // Both names are limited with Truncate(30) before capitalizing.
            reporter.FirstName = reporter.FirstName.Truncate(30);
            reporter.LastName = reporter.LastName.Truncate(30);
            // Only the first character is upper-cased with the current culture and the rest keeps
            // its case, so "smith" becomes "Smith".
            reporter.FirstName = reporter.FirstName[0].ToString(CultureInfo.CurrentCulture).ToUpper(CultureInfo.CurrentCulture) +
                reporter.FirstName.Substring(1);
            reporter.LastName = reporter.LastName[0].ToString(CultureInfo.CurrentCulture).ToUpper(CultureInfo.CurrentCulture) +
                reporter.LastName.Substring(1);
            return reporter;
        }

        /// <summary>
        /// A name pair is invalid when either part is blank or shorter than two characters, so "Al"
        /// passes but "A" does not.
        /// </summary>
        private static bool IsReporterNameInvalid(string firstName, string lastName)
        {
            return string.IsNullOrWhiteSpace(firstName)
                || string.IsNullOrWhiteSpace(lastName)
                || firstName.Length < 2
                || lastName.Length < 2;
        }

        private static NewReporterModel ParseReporterName(NewReporterModel reporter, string name, string delimiter)
        {
            // Splits at the last occurrence of the delimiter. Because the test is index > 0, an
            // absent delimiter or one at position 0 leaves the model unchanged, and the caller's
            // next fallback then runs. The model is changed in place and returned.
            var index = name.LastIndexOf(delimiter, StringComparison.OrdinalIgnoreCase);
            if (index > 0)
            {
                reporter.FirstName = RemoveNonAlphaCharacters(name.Substring(0, index));
                reporter.LastName = RemoveNonAlphaCharacters(name.Substring(index + 1));
            }
            return reporter;
        }

        private static string RemoveNonAlphaCharacters(string input)
        {
            // Remove any character that is not a Unicode letter or is not a hyphen.
            var pattern = @"[^\p{L}-]";
            // For example, "O'Brien-Smith2" becomes "OBrien-Smith", with the hyphen kept.
            return Regex.Replace(input, pattern, string.Empty);
        }

        /// <summary>
        /// Set by Dispose(bool) so that later calls do nothing.
        /// </summary>
        private bool _disposed = false;
    }
}
