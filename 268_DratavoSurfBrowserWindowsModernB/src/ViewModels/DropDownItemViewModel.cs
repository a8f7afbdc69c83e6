using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows.Controls;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Represents the view model for a drop-down item.
    /// </summary>
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.ViewModelBase" />
    public class DropDownItemViewModel : ViewModelBase
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }

            set
            {
                m_text = value;
                // Raised on every assignment, even when the value is unchanged, so rebinding the
                // same text still notifies the view.
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }

            set
            {
                // No equality check here, so setting the same selection state again raises the
                // change notification again.
                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Starts empty rather than null so bindings show blank text before any value is set.
        /// </summary>
        private string m_text = string.Empty;
        private bool m_isSelected;
        #endregion
    }
}
