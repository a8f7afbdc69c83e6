using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Extension methods for the <see cref="IValidationBuilder" />.
/// </summary>
internal static class ValidationExtensions
{
    /// <summary>
    ///     Adds a new condition verifying if the application settings file has been found.
    /// </summary>
    /// <returns>
    ///     The <see cref="IValidationBuilder" /> instance.
    /// </returns>
    public static IValidationBuilder AppSettingsExists(this IValidationBuilder builder, IAppSettingsHolder target) =>
        builder.Add(
            () => File.Exists(target.AppSettingsFilePath),
            () => $"The application settings file '{target.AppSettingsFilePath}' has not been found."
        );

    /// <summary>
    ///     The method to append a new check to the current one.
    /// </summary>
    /// <param name="builder">
    ///     The validation builder.
    /// </param>
    /// <param name="successCondition">
    ///     The success condition check.
    /// </param>
    /// <param name="message">
    ///     The failure message.
    /// </param>
    /// <returns>
    ///     The <see cref="IValidationBuilder" /> instance.
    /// </returns>
    public static IValidationBuilder Add(this IValidationBuilder builder, Func<bool> successCondition, Func<string> message) =>
        builder.Add(() => successCondition() ? Result.Succeeded : Result.Failed, message);
    
    /// <summary>
    ///     The method to append a new check to the current one.
    /// </summary>
    /// <param name="builder">
    ///     The validation builder.
    /// </param>
    /// <param name="validator">
    ///     The success condition check.
    /// </param>
    /// <param name="message">
    ///     The failure message.
    /// </param>
    /// <returns>
    ///     The <see cref="IValidationBuilder" /> instance.
    /// </returns>
    public static IValidationBuilder Add(this IValidationBuilder builder, Func<Result> validator, Func<string> message) =>
        builder.Add(() =>
        {
            Result result = validator();

            // The message is built only on failure, so it can read state that is valid only then.
            return result != Result.Succeeded
                ? Tuple.Create(result, message())
                : Tuple.Create<Result, string?>(result, null);
        });
}
