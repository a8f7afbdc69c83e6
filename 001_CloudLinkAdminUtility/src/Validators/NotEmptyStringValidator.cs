using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace CloudLinkAdminUtility.Validators
{
	/// <summary>
	/// Represents a validator that checks if a string value is not empty.
	/// </summary>
	public class NotEmptyStringValidator : ValidatorBase
	{
		#region Methods

		/// <summary>
		/// Validates the value of the binding on update.
		/// </summary>
		/// <param name="binding">The binding expression to validate.</param>
		/// <returns>True if the value is not empty, otherwise false.</returns>
		protected override bool ValidateOnUpdateValue(BindingExpression binding)
		{
			if (binding == null)
			{
				throw new ArgumentNullException(nameof(binding));
			}

			// Uses the same reflection lookup. A non-string value becomes null through the cast
			// and fails, while whitespace passes.
			if (!string.IsNullOrEmpty(binding.DataItem.GetType().GetProperty(binding.ParentBinding.Path.Path).GetValue(binding.DataItem, null) as string))
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
