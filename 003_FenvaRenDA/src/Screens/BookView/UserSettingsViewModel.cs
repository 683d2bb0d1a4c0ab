/*
 * View model of the reader's page settings dialog. The constructor loads the signed-in user's
 * settings and matches the stored colours to one of the fixed schemes. The buttons change only the
 * values held here. Save writes them to the account row and passes the account to AccountHelpers.
 * It then sends the "UpdateUserSettings" message and closes the dialog. Cancel closes the dialog
 * with nothing saved.
 */
using Caliburn.Micro;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaRen.DA.Screens.BookView
{
    /// <summary>
    /// The reader's page settings of the signed-in account: font size, text and background
    /// colours, and page view. Saving writes them to the account and tells the reader to apply
    /// them.
    /// </summary>
    public class UserSettingsViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private int _fontSize;
        private ColorScheme _selectedColorScheme;
        private bool _isSinglePageView;

        /// <summary>
        /// One selectable pair of text and background colours; IsDefault marks the entry that
        /// stands for the book's own styles.
        /// </summary>
        public class ColorScheme
        {
            public string Name { get; set; }
            public string FontColor { get; set; }
            public string BackgroundColor { get; set; }
            public bool IsDefault { get; set; }
        }

        public UserSettingsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            DisplayName = LanguageResources.PageSettings;
            // The first entry must stay the default scheme, because the constructor, Reset and the
            // fall-back choice all take ColorSchemes[0].
            ColorSchemes = new List<ColorScheme>
            {
                new ColorScheme { Name = LanguageResources.TextAndBGColorDefaultAuthorStyles, FontColor = "#000000", BackgroundColor = "#FFFFFF", IsDefault = true },
                new ColorScheme { Name = LanguageResources.TextAndBGColorBlackAndWhite, FontColor = "#FFFFFF", BackgroundColor = "#000000" },
                new ColorScheme { Name = LanguageResources.TextAndBGColorArabianNights, FontColor = "#F5DEB3", BackgroundColor = "#1B1B3A" },
                new ColorScheme { Name = LanguageResources.TextAndBGColorBallardBlues, FontColor = "#0B2545", BackgroundColor = "#DDEBF7" },
                new ColorScheme { Name = LanguageResources.TextAndBGColorSandsOfDune, FontColor = "#5B3A1A", BackgroundColor = "#F4E4C1" },
                new ColorScheme { Name = LanguageResources.TextAndBGColorVancouverMist, FontColor = "#2F3E46", BackgroundColor = "#E3E8EA" }
            };

            var settings = App.CurrentUser.UserSettings;
            // When no size is stored, the size starts at 12.
            FontSize = settings.FontSize ?? 12;
            // Stored colours pick a scheme only by exact string match, with the default scheme
            // excluded. For example, text "#FFFFFF" on "#000000" selects the second scheme, and
            // any pair that matches nothing falls back to the first.
            SelectedColorScheme = settings.SetDefault == true
                ? ColorSchemes[0]
                : ColorSchemes.FirstOrDefault(c => !c.IsDefault && c.FontColor == settings.FontColor && c.BackgroundColor == settings.BackgroundColor) ?? ColorSchemes[0];
            // Only the single-page value turns this on; any other stored value, or none, means the
            // wide view.
            IsSinglePageView = settings.PageView == (int)PageView.SinglePage;
        }

        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        public List<ColorScheme> ColorSchemes { get; }

        public ColorScheme SelectedColorScheme
        {
            get { return _selectedColorScheme; }
            set
            {
                _selectedColorScheme = value;
                NotifyOfPropertyChange(() => SelectedColorScheme);
            }
        }

        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                NotifyOfPropertyChange(() => FontSize);
            }
        }

        public bool IsSinglePageView
        {
            get { return _isSinglePageView; }
            set
            {
                _isSinglePageView = value;
                NotifyOfPropertyChange(() => IsSinglePageView);
            }
        }

        public void IncreaseFontSize()
        {
            // Each call moves the size by one point.
            FontSize++;
        }

        public void DecreaseFontSize()
        {
            FontSize--;
        }

        /// <summary>
        /// Back to the book's own look: its styles, the default font size and the continuous view.
        /// </summary>
        public void Reset()
        {
            FontSize = 12;
            SelectedColorScheme = ColorSchemes[0];
            IsSinglePageView = false;
        }

        public void Save()
        {
            using (var context = new CALREVIODbContext())
            {
                var account = context.Accounts.Single(a => a.AccountId == App.CurrentUser.UserInfo.ID);
                account.FontSize = FontSize;
                account.FontColor = SelectedColorScheme.FontColor;
                account.BackgroundColor = SelectedColorScheme.BackgroundColor;
                // Stored as the PageView byte: 2 for single page, 1 for wide.
                account.PageView = (byte)(IsSinglePageView ? PageView.SinglePage : PageView.Wide);
                // The timestamp tells the next synchronization that the settings changed here.
                account.Timestamp = DateTime.UtcNow;
                context.SaveChanges();
                // The account is passed on only after SaveChanges has succeeded.
                new AccountHelpers().SetUserPageSettings(account);
            }
            // This flag is kept apart from the account row. The constructor reads it to choose the
            // default scheme, because the default's colours alone are never matched.
            App.CurrentUser.UserSettings.SetDefault = SelectedColorScheme.IsDefault;
            // Published on the current thread, so the handlers run before the dialog closes.
            _eventAggregator.PublishOnCurrentThread("UpdateUserSettings");
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
