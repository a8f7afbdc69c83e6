using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Represents each item in History page
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class HistoryPageItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryPageItemViewModel"/> class.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="urls">The URLs.</param>
        public HistoryPageItemViewModel(DateTime date, List<HistoryPageUrlItemViewModel> urls)
        {
            // Only the URL list is checked; the display string is built before any URL is used, so
            // a null list must fail first.
            if (urls == null)
            {
                throw new ArgumentNullException(nameof(urls));
            }

            m_dateTime = date;
            // Compares the given date against the UTC calendar day, not the local one, so near
            // midnight a local date may not be labelled as today.
            if (date.Date == DateTime.UtcNow.Date)
            {
                // The localized label is prefixed only for today, e.g. "Today - Monday, March 04,
                // 2024" against "Monday, March 04, 2024".
                var todayString = GetLocalizedString("TodayText");
                // Formatting uses the current thread culture, so day and month names follow the
                // user's locale.
                m_date = todayString + " - " + date.ToString("dddd, MMMM dd, yyyy");
            }
            else
            {
                m_date = date.ToString("dddd, MMMM dd, yyyy");
            }

            // Copies the list into a new observable collection, so later changes to the caller's
            // list are not seen here.
            m_urls = new ObservableCollection<HistoryPageUrlItemViewModel>(urls);
        }

        /// <summary>
        /// Gets the date time.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return m_dateTime;
            }
        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public string Date
        {
            get
            {
                return m_date;
            }

            set
            {
                m_date = value;
                OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// Gets or sets the URLs.
        /// </summary>
        public ObservableCollection<HistoryPageUrlItemViewModel> Urls
        {
            get
            {
                return m_urls;
            }

            set
            {
                m_urls = value;
                OnPropertyChanged("Urls");
            }
        }

        private readonly DateTime m_dateTime;
        private string m_date;
        private ObservableCollection<HistoryPageUrlItemViewModel> m_urls;
    }
}
