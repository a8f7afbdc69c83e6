using System;

using Microsoft.Extensions.DependencyInjection;

using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Administration
{
	/// <summary>
	/// Provides methods to add validations for the cmdlets.
	/// </summary>
	/// <remarks>
	/// Use this interface to add custom validations before the execution of a command.
	/// </remarks>
	public interface IValidationBuilder
	{
		/// <summary>
		/// Provides a method to add a validation to the validation composite.
		/// </summary>
		/// <param name="validator">Validation to add.</param>
		IValidationBuilder Add(Func<Tuple<Result, string>> validator);
	}
}
