using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Linq;

using CloudLinkAdminUtility.Data;

namespace CloudLinkAdminUtility.Validators
{
	/// <summary>
	/// Validates that a collection of items is not empty.
	/// </summary>
	/// <typeparam name="T">The type of items in the collection.</typeparam>
	public abstract class NotEmptyCollectionValidationRule<T> : ValidatorBase
	{
		#region Methods

		/// <summary>
		/// Validates a collection item.
		/// </summary>
		/// <param name="collectionItem">The collection item to validate.</param>
		/// <returns>True if the collection item is valid; otherwise, false.</returns>
		protected abstract bool ValidateCollectionItem(T collectionItem);

		/// <summary>
		/// Validates the value on update.
		/// </summary>
		/// <param name="binding">The binding expression.</param>
		/// <returns>True if the value is valid; otherwise, false.</returns>
		protected override bool ValidateOnUpdateValue(BindingExpression binding)
		{
			if (binding == null)
			{
				throw new ArgumentNullException(nameof(binding));
			}

			// Reads the bound property by reflection, using the binding path as one property name
			// on DataItem. A nested or indexed path finds no property and throws.
			ObservableCollection<T> collection = binding.DataItem.GetType().GetProperty(binding.ParentBinding.Path.Path).GetValue(binding.DataItem, null) as ObservableCollection<T>;

			// The value is valid only as an ObservableCollection<T> with at least one item, where
			// every item passes. Null, empty or other collection types fail.
			if (collection != null && collection.Any() && !collection.Any(c => !ValidateCollectionItem(c)))
			{
				return true;
			}

			return false;
		}

		#endregion
	}

	/// <summary>
	/// Validates a collection of <see cref="HostInfo"/> objects.
	/// </summary>
	public class NotEmptyHostInfoCollectionValidator : NotEmptyCollectionValidationRule<HostInfo>
	{
		#region Methods

		/// <summary>
		/// Validates a collection item.
		/// </summary>
		/// <param name="collectionItem">The collection item to validate.</param>
		/// <returns>True if the collection item is valid; otherwise, false.</returns>
		protected override bool ValidateCollectionItem(HostInfo collectionItem)
		{
			// One null entry makes the whole collection invalid.
			if (collectionItem == null)
			{
				return false;
			}

			// A null or empty host name fails, but a whitespace-only name passes.
			return !string.IsNullOrEmpty(collectionItem.HostName);
		}

		#endregion
	}
}
