/*
 * Builds the address-bar dropdown of up to five URL suggestions and turns typed text, clicks and
 * clears into search requests. Every assignment to SearchedText recomputes the list. Matching
 * corporate bookmarks come first, then personal bookmarks, then history, and each later source is
 * asked only for the slots still free. Choosing a suggestion or submitting raises
 * SearchTextEventHandler with the URL, while clearing publishes an address-bar text change through
 * the shared EventAggregator. The view hands its TextBox to the load and text-changed commands so
 * the model can focus it, restore the caret and strip a leading "javascript:" from typed text.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class AddressBarOverlayViewModel : ViewModelBase
    {
        private readonly IPersonalBookmarkService _personalBookmarkService;
        private readonly IHistoryService _historyService;
        private readonly ICorporateBookmarkService _corporateBookmarkService;
        private readonly IUserSettingsService _userSettingsService;

        private ObservableCollection<Suggestion> _suggestions;
        private string _searchString;
        private bool _clearTextButtonVisible;

        public AddressBarOverlayViewModel(IPersonalBookmarkService personalBookmarkService, IHistoryService historyService, ICorporateBookmarkService corporateBookmarkService, IUserSettingsService userSettingsService)
        {
            _personalBookmarkService = personalBookmarkService ?? throw new ArgumentNullException(nameof(personalBookmarkService));
            _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));
            _corporateBookmarkService = corporateBookmarkService ?? throw new ArgumentNullException(nameof(corporateBookmarkService));
            _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            _suggestions = new ObservableCollection<Suggestion>();
            _searchString = string.Empty;
        }
        
        /// <summary>
        /// Subscribers receive the text to navigate to or search for; it is raised both by
        /// SearchCommand and by clicking a suggestion.
        /// </summary>
        public EventHandler<EventArgs<String>> SearchTextEventHandler { get; set; }

        public ICommand SearchCommand => new RelayCommands(SearchText);

        public ICommand ItemClickCommand => new RelayCommands(ItemClick);

        public ICommand ClearSearchBarCommand => new RelayCommands(ClearSearchBar);

        public ICommand LoadAddressBarOverlayCommand => new RelayCommands(LoadAddressBarOverlay);

        public ICommand TextChangedCommand => new RelayCommands(HandleTextChange);

        public ObservableCollection<Suggestion> Suggestions 
        {
            get => _suggestions;
            set
            {
                _suggestions = value;
                OnPropertyChanged(nameof(Suggestions));
            }
        }

        /// <summary>
        /// The setter drives the suggestion refresh, so any write here, whether from the view
        /// binding, ItemClick or ClearSearchBar, re-queries all three sources.
        /// </summary>
        public string SearchedText
        {
            get => _searchString;
            set
            {
                _searchString = value;
                OnPropertyChanged(nameof(SearchedText));
                // The clear button is shown for any non-empty text.
                ClearTextButtonVisible = _searchString.Equals(string.Empty) ? false : true;
                GetSearchAddresses(SearchedText);
            }
        }

        public bool ClearTextButtonVisible 
        {
            get => _clearTextButtonVisible;
            set 
            {
                _clearTextButtonVisible = value;
                OnPropertyChanged(nameof(ClearTextButtonVisible));
            }
        }

        /// <summary>
        /// Set from outside; LoadAddressBarOverlay uses it to put the caret back after refocusing
        /// the text box.
        /// </summary>
        public int CaretPosition { get; set; }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Fills Suggestions in priority order, up to five entries. Example: with three corporate
        /// matches, personal bookmarks are asked for 2; if they return one, history is asked for 1.
        /// </summary>
        private void GetSearchAddresses(string searchedText)
        {
            string searchText = searchedText;
            // When URL suggestions are turned off in user settings, the existing list is emptied
            // and no source is queried.
            if (!_userSettingsService.GetUrlSuggestion())
            {
                _suggestions?.Clear();
                return;
            }
            var corporateBookmarkModel = _corporateBookmarkService.GetAllCorporateBookmarks();
            var corporateBookmarkSuggestions = corporateBookmarkModel?.Select(x => new Suggestion { Url = x?.Url, Type = SuggestionType.CorporateBookmark });
            corporateBookmarkSuggestions = corporateBookmarkSuggestions?? Enumerable.Empty<Suggestion>();
            // Corporate bookmarks are filtered here by case-insensitive substring match, and the
            // first five in service order are kept. An empty search string matches every non-null
            // URL, so the first five corporate bookmarks appear. Assigning the property replaces
            // the collection and notifies the view.
            Suggestions = new ObservableCollection<Suggestion>(corporateBookmarkSuggestions.Where(x => x.Url != null &&x.Url.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >=0).Take(5));
            if (Suggestions.Count < 5)
            {
                var count = Suggestions?.Count ?? 0;
                var remainingCount = 5 - count;

                // Blocks the calling thread until the personal bookmark task completes; the search
                // text and the remaining slot count are passed to the service to do the filtering.
                IEnumerable<BookmarkModel> bookmarkModel = _personalBookmarkService.GetFilteredBookmarks(searchText, remainingCount).GetAwaiter().GetResult();

                foreach (var bookmark in bookmarkModel ?? Enumerable.Empty<BookmarkModel>())
                {
                    if (Suggestions == null)
                    {
                        Suggestions = new ObservableCollection<Suggestion>{ new Suggestion{ Url = bookmark.Url, Type = SuggestionType.Bookmark } };
                    }
                    Suggestions?.Add(new Suggestion { Url = bookmark.Url, Type = SuggestionType.Bookmark });
                }
            }

            if (Suggestions?.Count < 5)
            {
                int count = Suggestions?.Count ?? 0;
                int remainingCount = 5 - count;
                    
                // History is queried with whatever slots remain after both bookmark sources.
                IEnumerable<HistoryModel> historyModel = _historyService.GetFilteredHistory(searchText, remainingCount);
                foreach (var history in historyModel ?? Enumerable.Empty<HistoryModel>()) 
                {
                    if (Suggestions == null)
                    {
                        Suggestions = new ObservableCollection<Suggestion>{ new Suggestion { Url = history.Url, Type = SuggestionType.History } };
                    }
                    Suggestions?.Add(new Suggestion { Url = history.Url, Type = SuggestionType.History });
                }
            }
        }

        #region Commands
        /// <summary>
        /// Submits the current text as typed, not a selected suggestion.
        /// </summary>
        private void SearchText(object searchTextEvent) 
        {
            EventRaiser.Raise(SearchTextEventHandler, this, SearchedText);
        }

        private void ItemClick(object clickedItem)
        {
            if (clickedItem == null)
            {
                return;
            }

            var selectedUrl = clickedItem as Suggestion;
            if (selectedUrl?.Url != null) 
            {
                // Writing SearchedText first shows the chosen URL and refreshes suggestions before
                // listeners navigate.
                SearchedText = selectedUrl.Url;

                EventRaiser.Raise(SearchTextEventHandler, this, selectedUrl.Url);
            }
        }


        private void ClearSearchBar(object event1)
        {
            SearchedText = string.Empty;
            // Subscribers to the aggregator see the now-empty text; the second argument is null.
            AddressBarTextChangedEventArgs eventArgs = new AddressBarTextChangedEventArgs(SearchedText, null);
            EventAggregator.Instance.PublishAddressBarTextChanged(this, eventArgs);
        }
        private void LoadAddressBarOverlay(object urlEvent)
        {
            // Recomputes the list for the current text each time the overlay loads, so it reflects
            // settings or stored data changed since the last keystroke.
            GetSearchAddresses(SearchedText);

            if (urlEvent is TextBox textBox)
            {
                textBox.Focus();
                textBox.SelectionStart = CaretPosition;
            }
        }

        // Remove "javascript:" prefix from the entered text
        private void HandleTextChange(object textBoxObject) 
        { 
            if (textBoxObject is TextBox textBox) 
            { 
                string text = textBox.Text;
                var javaScriptPrefix = "javascript:";
                if (text.StartsWith(javaScriptPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // One leading occurrence is removed per call, matched ignoring case, and the
                    // caret is moved to the end of the shortened text.
                    var sanitizedText = text.Substring(javaScriptPrefix.Length);
                    textBox.Text = sanitizedText;
                    textBox.CaretIndex = sanitizedText.Length;
                } 
            } 
        }
        #endregion
    }
}
