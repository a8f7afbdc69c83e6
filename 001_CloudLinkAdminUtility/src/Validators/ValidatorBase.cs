using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CloudLinkAdminUtility.ViewModels;

namespace CloudLinkAdminUtility.Validators
{
	/// <summary>
	/// Base class for validation rules.
	/// </summary>
	public abstract class ValidatorBase : ValidationRule
	{
		/// <summary>
		/// Validates the specified value on update.
		/// </summary>
		/// <param name="binding">The binding expression to validate.</param>
		/// <returns>True if the value is valid; otherwise, false.</returns>
		protected abstract bool ValidateOnUpdateValue(BindingExpression binding);

		#region Properties

		/// <summary>
		/// Gets or sets the UI element associated with the validation rule.
		/// </summary>
		public UIElement Element { get; set; }

		#endregion

		/// <summary>
		/// Validates the specified value.
		/// </summary>
		/// <param name="value">The value to be validated.</param>
		/// <param name="cultureInfo">The culture information.</param>
		/// <returns>A ValidationResult object that represents the result of the validation.</returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (Element != null && !Element.IsEnabled)
			{
				// disabled element - it is skipping validation, but it still needs to clear out existing input errors
				MainViewModel.Instance.ValidationSuccess(value);
				return new ValidationResult(true, null);
			}

			// Value is a BindingExpression only when the rule runs after the source update
			// (ValidationStep UpdatedValue or CommittedValue). At other steps the cast gives null
			// and the result is always an error.
			BindingExpression binding = value as BindingExpression;

			if (binding != null && this.ValidateOnUpdateValue(binding))
			{
				// The BindingExpression is the key in the invalid list, so success and error for
				// one binding must pass the same object.
				MainViewModel.Instance.ValidationSuccess(value);
				return new ValidationResult(true, null);
			}

			// The error content is null, so the result carries no message text.
			MainViewModel.Instance.ValidationError(value, null);
			return new ValidationResult(false, null);
		}
	}
}
