using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CloudLinkAdminUtility.Data;

namespace CloudLinkAdminUtility.ViewModels
{
	/// <summary>
	/// Represents the base view model for all view models in the CloudLinkAdminUtility.
	/// Implements the NotifyPropertyChangedBase class.
	/// </summary>
	public class ViewModelBase : NotifyPropertyChangedBase
	{
		#region Events

		public event Action<object, ValidationErrorEventArgs> OnValidationError;

		public event Action<object, DataTransferEventArgs> OnBindingTargetUpdated;

		#endregion

		/// <summary>
		/// Holds the senders that are failing validation now. Each sender is kept at most once, and
		/// IsValid is true only when the list is empty.
		/// </summary>
		private readonly List<object> _invalidElements;

		/// <summary>
		/// Initializes a new instance of the ViewModelBase class.
		/// </summary>
		public ViewModelBase()
		{
			_invalidElements = new List<object>();
		}

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the view model is valid.
		/// </summary>
		public bool IsValid => !_invalidElements.Any();

		/// <summary>
		/// Gets the copyright information.
		/// </summary>
		public string CopyRight => string.Format(Properties.Resources.Copyright, DateTime.Now.Year);

		#endregion

		/// <summary>
		/// Handles the validation error event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The <see cref="ValidationErrorEventArgs"/> instance containing the event data.</param>
		public void ValidationError(object sender, ValidationErrorEventArgs e)
		{
			// The error event and the IsValid change fire only when a sender first becomes
			// invalid, not on repeated failures.
			if (!_invalidElements.Contains(sender))
			{
				_invalidElements.Add(sender);
				OnValidationError?.Invoke(this, e);
				OnPropertyChanged(() => IsValid);
			}
		}

		/// <summary>
		/// Validates the success of a validation operation.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		public void ValidationSuccess(object sender)
		{
			// Success for a sender that is not listed does nothing. Disabled fields report success
			// on every pass, so this check avoids extra notifications.
			if (_invalidElements.Contains(sender))
			{
				_invalidElements.Remove(sender);
				if (IsValid)
				{
					if (OnBindingTargetUpdated != null)
					{
						OnBindingTargetUpdated(this, null);
					}

					OnPropertyChanged(() => IsValid);
				}
			}
		}
	}
}
