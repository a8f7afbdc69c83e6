using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace CloudLinkAdminUtility.Validators
{
	/// <summary>
	/// Represents a validator that checks if a value is not null.
	/// </summary>
	public class NotNullValidator : ValidatorBase
	{
		#region Methods

		/// <summary>
		/// Validates the value of the binding on update.
		/// </summary>
		/// <param name="binding">The binding expression.</param>
		/// <returns>True if the value is not null, otherwise false.</returns>
		protected override bool ValidateOnUpdateValue(BindingExpression binding)
		{
			if (binding == null)
			{
				throw new ArgumentNullException(nameof(binding));
			}

			// Any non-null value passes, including an empty string or an empty collection. The
			// value is read from the source property.
			if (binding.DataItem.GetType().GetProperty(binding.ParentBinding.Path.Path).GetValue(binding.DataItem, null) != null)
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
