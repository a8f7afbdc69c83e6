using System.Collections.Generic;
using JetBrains.Annotations;
using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Defines the command-line arguments validation class.
/// </summary>
public sealed class ValidationBuilder : IValidationBuilder
{
    /// <summary>
    ///     The validators.
    /// </summary>
    private readonly List<Func<Tuple<Result, string?>>> _validators = new();
    
    /// <inheritdoc />
    public IValidationBuilder Add([NotNull] Func<Tuple<Result, string?>> validator)
    {
        if (validator is null)
        {
            throw new ArgumentNullException(nameof(validator));
        }

        _validators.Add(validator);
        return this;
    }

    /// <summary>
    ///     The method to validate.
    /// </summary>
    /// <returns>
    ///     The validation result.
    /// </returns>
    public Tuple<Result, string?> Validate()
    {
        // Evaluated lazily on each call, so validators with side effects, such as prompts, run
        // again on every Validate.
        foreach (Func<Tuple<Result, string?>> validator in _validators)
        {
            Tuple<Result, string?> result = validator();
            if (result.Item1 != Result.Succeeded)
            {
                return result;
            }
        }

        // An empty builder succeeds.
        return Tuple.Create(Result.Succeeded, (string?)null);
    }
}
