/*
 * Holds every user-interface string of the reader as a bindable property on one shared object,
 * filled with English or French text according to a static culture code. The first read of
 * Instance creates that object and fills it for the current culture, which the static constructor
 * sets to "en-US". Update stores a new code, refills the shared object through
 * UpdatePropertiesValues, then raises one change notification so bound views reread every string.
 * GetCultures builds the two language-menu entries from the same data, and a separate static group
 * maps arbitrary culture names onto locale codes from fixed Facebook and Google lists, falling
 * back to fixed defaults.
 */
using FenvaRen.DA.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvaRen.DA
{
    /// <summary>
    /// Derives from Caliburn.Micro's PropertyChangedBase to get NotifyOfPropertyChange. The string
    /// properties are plain auto-properties that raise nothing when assigned, so views see new text
    /// only after Update raises its single notification for all properties.
    /// </summary>
    public class LanguageResourcesManager : Caliburn.Micro.PropertyChangedBase
    {
        /// <summary>
        /// Groups the two supported culture codes so callers such as GetCultures use them by type
        /// instead of repeating literals. Each nested type sets its code in a static constructor,
        /// which the runtime runs before the first read of its CultureString.
        /// </summary>
        public class Culture
        {
            /// <summary>
            /// Supplies "en-US", the code that the outer static constructor adopts as the starting
            /// culture.
            /// </summary>
            public class en_US
            {
                /// <summary>
                /// The setter is public, but UpdatePropertiesValues tests the literal "en-US", not
                /// this property. If this value were changed, GetCultures would offer a code that
                /// Update rejects with an exception, so keep the two equal.
                /// </summary>
                public static string CultureString { get; set; }

                /// <summary>
                /// Runs on the first access to CultureString, which happens inside the outer static
                /// constructor, so the value is in place before currentCulture copies it.
                /// </summary>
                static en_US()
                {
                    CultureString = "en-US";
                }

            }

            /// <summary>
            /// Supplies "fr", the only other code that UpdatePropertiesValues accepts.
            /// </summary>
            public class fr
            {
                /// <summary>
                /// Same rule as the English code: UpdatePropertiesValues compares against the
                /// literal "fr", so any other value here would make the French menu entry throw
                /// when passed to Update.
                /// </summary>
                public static string CultureString { get; set; }

                static fr()
                {
                    CultureString = "fr";
                }

            }
        }

        /// <summary>
        /// Culture code shared by every instance. UpdatePropertiesValues reads it to choose which
        /// table fills the properties, and GetCurrentCulture returns it. It is static while the
        /// strings are instance properties, so it describes the contents of the shared instance,
        /// not of any other object created with new.
        /// </summary>
        private static string currentCulture;

        /// <summary>
        /// Runs before the class is first used, so currentCulture already holds "en-US" when
        /// Instance first calls UpdatePropertiesValues. Without it, the first fill would compare a
        /// null code against both literals and reach the exception branch.
        /// </summary>
        static LanguageResourcesManager()
        {
            // Copies the current string reference, so a later assignment to
            // Culture.en_US.CultureString does not change the starting code.
            currentCulture = Culture.en_US.CultureString;
        }

        /// <summary>
        /// Returns the shared static code, not anything stored on this object, so every instance
        /// reports the same value. After Update has thrown for an unknown code, it returns that
        /// rejected code while the properties still hold the previous language.
        /// </summary>
        public string GetCurrentCulture()
        {
            return currentCulture;
        }

        /// <summary>
        /// Backing field for the lazily created shared object. UpdatePropertiesValues writes every
        /// string through this field, so it must be set before that method runs.
        /// </summary>
        static LanguageResourcesManager instance = null;
        
        /// <summary>
        /// Creates the shared object on the first read and fills it for the current culture before
        /// returning it, so the first caller already gets text. Later reads return the same object.
        /// A language change goes through Update, which refills this object in place, so views
        /// already bound to it stay attached and only need the change notification.
        /// </summary>
        public static LanguageResourcesManager Instance
        {
            get 
            {
                if (instance == null)
                {
                    // The field is assigned before the fill because UpdatePropertiesValues reads
                    // the field rather than taking a parameter; doing the fill first would
                    // dereference a null field.
                    instance = new LanguageResourcesManager();
                    UpdatePropertiesValues();
                }
                return instance; 
            }
        }

        /// <summary>
        /// Overwrites the strings of the shared instance with the table for currentCulture. The
        /// comparisons are exact and case-sensitive, so "en-us", "FR" or "fr-FR" all reach the
        /// exception branch. It raises no notifications itself; Update does that afterwards. A new
        /// string property needs an assignment in both branches, because a property set in only one
        /// language keeps whatever the other language left in it after a switch, or stays null if
        /// that language was never loaded.
        /// </summary>
        private static void UpdatePropertiesValues()
        {
            // English table. Values that contain {0}, {1} or {2} are shaped as composite format
            // strings and need their arguments filled in before they read as finished text; values
            // without braces display as they are.
            if (currentCulture == "en-US")
            {
                instance.File = "File";
                instance.Open = "Open";
                instance.OpenRecent = "Open Recent";
                instance.Language = "Language";
                instance.BookContent = "Book Content";
                instance.PopupContent = "Popup Content";
                instance.ImageViewTitle = "Image";
                instance.Close = "Close";
                instance.Exit = "Exit";
                instance.Edit = "Edit";
                instance.Undo = "Undo";
                instance.Redo = "Redo";
                instance.Previous = "Previous";
                instance.Next = "Next";
                instance.RemoveFromMyBooks = "Remove from My Books";
                instance.CopyToClipboard = "Copy to clipboard";
                instance.Reading = "Reading";
                instance.FullScreen = "Full Screen";
                instance.AddBookmark = "Add Bookmark";
                instance.AddHighlight = "Add Highlight";
                instance.AddNote = "Add Note";
                instance.AnnotateWithHighlight = "Annotate with Highlight";
                instance.AddUnderline = "Add Underline";
                instance.Help = "Help";
                instance.AboutZENRATORReader = "About ZENRATOR Reader";
                instance.CheckForUpdates = "Check for Updates";
                instance.UserGuide = "User Guide";
                instance.Home = "Home";
                instance.MyBooks = "My Books";
                instance.AvailableBooks = "Available Books";
                instance.Register = "Register";
                instance.LogIn = "Log in";
                instance.ChangePassword = "Change password";
                instance.LogOut = "Log out";
                instance.ContactUs = "Contact Us";
                instance.AboutUs = "About Us";
                instance.Community = "Community";
                instance.InternetConnectionWasLost = "Internet Connection was lost";
                instance.PleaseConnectToTheInternetToViewTheContentsOfThisPage = "Please connect to the internet to view the contents of this page";
                instance.CheckYourInternetConnectionToViewAvailableBooksTab = " Check your Internet connection to view  Available Books tab";
                instance.FeaturedBooks = "Featured Books";
                instance.Categories = "Categories";
                instance.ReadMore = "read more";
                instance.Books = "Books";
                instance.Description = "Description";
                instance.Code = "Code";
                // Of ends with a space, so joining it directly before a number needs no extra
                // space: "3 " + Of + "10" gives "3 of 10".
                instance.Of = "of ";
                instance.Reload = "Reload";
                instance.TitleAtoZ = "Title: A to Z";
                instance.TitleZtoA = "Title: Z to A";
                instance.DateNewest = "Date: Newest";
                instance.DateOldest = "Date: Oldest";
                // SearchResultFor takes the search term as {0} and starts with a dash; with the
                // term tax it formats to "- Search results for 'tax'".
                instance.SearchResultFor = "- Search results for '{0}'";
                instance.BookDownloadAlreadyInProgress = "Book download already in progress";
                instance.BookNotUploadedOnServer = "Book not uploaded on server";
                instance.BookNotUploaded = "Book not uploaded";
                instance.DownloadBook = "Download Book";
                instance.DownloadNewVersion = "Download New Version";
                instance.DownloadInProgress = "Download in progress";
                instance.FreeBook = "Free Book";
                instance.FrenchLanguage = "French";
                instance.RedeemCode = "Redeem Code";
                instance.ClickToOpen = "Click to open";
                instance.OpenBook = "Open Book";
                // The term goes into {0} inside single quotes, the same placeholder the French
                // table keeps, so one formatting call serves both languages.
                instance.NoBooksWereFoundThatMatchTheSearchTerm = "No books were found that match the search term: '{0}'";
                instance.YouAreCurrentlyOffline = "You are currently offline";
                instance.WillBeAvailableInTheNextRelease = "Will be available in the next release";
                instance.SortBy = "Sort By";
                instance.Title = "Title";
                instance.Publisher = "Publisher";
                instance.LastRead = "Last Read";
                instance.DateAdded = "Date Added";
                instance.Status = "Status";
                instance.RemoveBook = "Remove Book";
                instance.Read = "Read";
                instance.AllItems = "All Items";
                instance.NotRead = "Not Read";
                instance.RecentlyRead = "Recently Read";
                instance.RecentlyAdded = "Recently Added";
                instance.YouDoNotCurrentlyHaveAnyItemsDownloadedToYourMyBooksPage = "You do not currently have any items downloaded to your My Books page";
                instance.GoToAvailableBooksTabToDownloadAnItem = "Go to Available Books tab to download an item";
                instance.By = "By";
                instance.New = "New";
                instance.Opened = "Opened";
                instance.AddedOn = "Added on";
                instance.LastBookRead = "Last Book Read";
                // LogIn and LogInTitle are separate properties with different English text,
                // although the French table gives both the same text, so each can be bound on its
                // own.
                instance.LogInTitle = "LogIn";
                instance.MarkedRequiredFieldsAreMissing = "Marked required fields are missing";
                instance.InvalidEmailOrPassword = "Invalid Email or Password";
                instance.TheUserDoesNotExistLocallyPleaseCheckYourInternetConnection = "The user does not exist locally. Please check your internet connection.";
                instance.Email = "Email";
                instance.EnglishLanguage = "English";
                instance.Password = "Password";
                instance.RememberMe = "Remember me";
                instance.RegisterAsANewUser = "Register as a new user";
                instance.ResetYourPassword = "Reset your password";
                instance.ZENRATORReader = "ZENRATOR Reader";
                instance.CurrentVersion = "Current version";
                instance.ZENRATORGroup = "ZENRATOR Group";
                instance.ThisUpdateWillRemoveAllTheBooksDownloadedToThisComputerYouHaveToDownloadTheBooksAgainInOrderToReadThemAreYouSureYouWantToContinue = "This update will remove all the books downloaded to this computer. You have to download the books again in order to read them. Are you sure you want to continue?";
                instance.CheckForUpdatesFailed = "Check for updates failed";
                instance.ThereIsAnIssueWithYourInternetConnectionOrTheUpgradeURLisCurrentlyNotAvaialblePleaseTryAgainLater = "There is an issue with your internet connection or the upgrade URL is currently not avaialble. Please try again later.";
                instance.CheckingForUpdatePleaseWait = "Checking for update. Please wait.";
                instance.ZENRATORReaderIsUpToDate = "ZENRATOR Reader is up to date";
                // {0} receives the version text; with 2.1 the number lands between "New version "
                // and " of".
                instance.NewVersionOfZENRATORReaderIsAvailable = "New version {0} of ZENRATOR Reader is available";
                instance.NewVersion = "New version";
                instance.WhatsNew = "Whats new?";
                instance.UpgradeNow = "Upgrade Now";
                instance.BackgroundColor = "Background color";
                instance.Bold = "Bold";
                instance.Bookmarks = "Bookmarks";
                instance.BrightGreen = "Bright Green";
                instance.Cancel = "Cancel";
                instance.ContentSearchResults = "Content search results";
                instance.ErrorWhilePosting = "Error while posting";
                instance.Facebook = "Facebook";
                // FacebookShareLinkCulture uses an underscore and GooglePlusShareCulture a hyphen,
                // matching the separators used by the Facebook and Google lists in the SHARE
                // region below.
                instance.FacebookShareLinkCulture = "en_US";
                instance.Google = "Google";
                instance.GooglePlusShareCulture = "en-US";
                instance.Highlight = "Highlight";
                instance.InsertEditLink = "Insert/edit link";
                instance.InsertLink = "Insert link";
                instance.InvalidCharacter = "Invalid character";
                instance.Italic = "Italic";
                instance.LightBlue = "Light Blue";
                instance.LightOrange = "Light Orange";
                instance.LightPink = "Light Pink";
                instance.LightPurple = "Light Purple";
                instance.LightRed = "Light Red";
                instance.LightTurquoise = "Light Turquoise";
                instance.LightYellow = "Light Yellow";
                instance.NextHistory = "Next History";
                instance.NoColor = "No color";
                instance.NoSearchResultsFound = "No Search Results Found";
                instance.NoteSearchResults = "Note Search Results";
                instance.Note = "Note";
                instance.NotesSearchResults = "Notes search results";
                instance.PDF = "PDF";
                instance.PleaseEnterAtLeast3Letters = "Please enter at least 3 letters";
                instance.PleaseEnterSomeText = "Please enter some text";
                instance.PleaseSelectSomeTextFirst = "Please select some text first";
                instance.PopupSearchResults = "Popup search results";
                instance.PostingCompleted = "Posting completed";
                instance.PreviousHistory = "Previous History";
                instance.Remove = "Remove";
                instance.Save = "Save";
                instance.SelectedTextExceedsTheMaximumSharingLimit = "Selected text exceeds the maximum sharing limit";
                instance.SharedByInteractiveStandardsLearnMoreOnline = "Shared by Interactive Standards. Learn more online.";
                instance.TableOfContents = "Table of Contents";
                instance.Target = "Target";
                instance.TextToDisplay = "Text to display";
                instance.TheMarkupWasSuccessfullyRemoved = "The markup was successfully removed";
                instance.TheNoteWasSuccessfullyRemoved = "The note was successfully removed";
                instance.TheURLYouEnteredSeemsToBeAnEmailAddressDoYouWantToAddTheRequiredMailtoPrefix = "The URL you entered seems to be an email address. Do you want to add the required mailto: prefix?";
                instance.TheURLYouEnteredSeemsToBeAnExternalLinkDoYouWantToAddTheRequiredHttpPrefix = "The URL you entered seems to be an external link. Do you want to add the required http:// prefix?";
                instance.Underline = "Underline";
                instance.Url = "Url";
                instance.WebSearch = "Web Search";
                // WebSearchUrl holds an address, not display text, and differs per language: the
                // French table points to a different Google domain.
                instance.WebSearchUrl = "https://google.com/";
                instance.ReferenceMap = "Reference Map";
                instance.ThereAreNoBookmarks = "There are no bookmarks";
                instance.ThereIsAlreadyBookmarkForThisSection = "There is already bookmark for this section";
                instance.IncreaseFontSize = "Increase font size";
                instance.DecreaseFontSize = "Decrease font size";
                instance.HistoryPrevious = "History previous";
                instance.HistoryNext = "History next";
                instance.AdvancedSearch = "Advanced Search";
                instance.Search = "Search";
                instance.Settings = "Settings";
                instance.GeneratePDF = "Generate PDF";
                instance.Bookmark = "Bookmark";
                // ShareCulture holds a culture code rather than display text, like the two
                // share-culture values above.
                instance.ShareCulture = "en-US";
                instance.ShareOnFacebook = "Share on Facebook";
                instance.ShareOnGooglePlus = "Share on Google Plus";
                instance.ExitFullScreen = "Exit Full Screen";
                instance.IncludeNotes = "Include notes";
                instance.InSearch = "in search";
                instance.TheBookmarkWasSuccessfullyAdded = "The bookmark was successfully added";
                instance.TheBookmarkWasSuccessfullyDeleted = "The bookmark was successfully deleted";
                instance.TheMarkupWasSuccessfullyAdded = "The markup was successfully added";
                instance.TheNoteWasSuccessfullyAdded = "The note was successfully added";
                instance.TheNoteWasSuccessfullySaved = "The note was successfully saved";
                instance.Notes = "Notes";
                instance.Highlights = "Highlights";
                instance.History = "History";
                instance.CloseTableOfContent = "Close Table of Content";
                instance.PreviousSearch = "Previous search";
                instance.NextSearch = "Next search";
                instance.CloseMap = "Close map";
                instance.YouAreHere = "You are here";
                instance.ThereAreNoHighlightsAndAnnotatedHighlights = "There are no highlights and annotated highlights";
                instance.ThereAreNoNotes = "There are no notes";
                instance.Chapter = "Chapter";
                instance.All = "All";
                instance.AreYouSureYouWantToRemoveTheSelectedItemFromYourMyBooksPage = "Are you sure you want to remove the selected item from your My Books page?";
                instance.AnyReferenceToThisItemWillBeRemovedThisDoesNotDeleteTheOriginalFileInTheSystem = "Any reference to this item will be removed. This does not delete the original file in the system.";
                instance.PageStyle = "Page Style";
                instance.FontSize = "Font Size";
                instance.PageLayout = "Page Layout";
                instance.ContinuousPageView = "Continuous page view";
                instance.SinglePageView = "Single page view";
                instance.PageSettings = "Page Settings";
                instance.Preview = "Preview";
                instance.TextAndBGColor = "Text and BackGround Color";
                instance.TextAndBGColorArabianNights = "Arabian Nights";
                instance.TextAndBGColorBallardBlues = "Ballard Blues";
                instance.TextAndBGColorBlackAndWhite = "Black and White";
                // The theme names are only partly translated: the French table keeps several of
                // these names in their English form.
                instance.TextAndBGColorDefaultAuthorStyles = "Default(author styles)";
                instance.TextAndBGColorSandsOfDune = "Sands Of Dune";
                instance.TextAndBGColorVancouverMist = "Vancouver Mist";
                instance.PinIt = "Pin it";
                instance.UnpinIt = "Unpin it";
                instance.Ok = "Ok";
                instance.PostToFacebook = "Post to Facebook";
                instance.PleaseCloseThisWindowAfterPostingToFacebook = "Please close this window after posting to Facebook";
                instance.ThereWasAnErrorWhileDownloadingTheLatesrVersionPleaseTryAgainLater = "There was an error while downloading the latesr version. Please try again later";
                instance.DownloadingNewUpdates = "Downloading New Updates";
                instance.Message = "Message";
                // {0} and {1} are filled in order. The French footer uses the same two numbers in
                // the same order, so one formatting call produces either language.
                instance.LicensedForSoldBy_FooterText = "Licensed for {0}, Sold by ZENRATOR on {1}.";
                instance.SingleUserLicenseOnly_FooterText = "~Single user license only. Storage, distribution or use on network prohibited.";
                instance.TheBookWasNotSuccesfullyDownloaded = "The book was not succesfully downloaded";
                instance.NewWindow = "New window";
                instance.None = "None";
                instance.FairUseLicenseOnly = "Fair use license only";
                instance.ZoomIn = "Zoom In";
                instance.Reset = "Reset";
                instance.ZoomOut = "Zoom Out";
                instance.DownloadedBooks = "Downloaded Books";
                instance.NoBooksAvailable = " No books available";
                instance.DateExpired = "Date Expired";
                instance.Expired = "Expired";
                instance.Renewed = "Renewed";
                instance.Starts = "Starts";
                // The day count has a singular and a plural form. _DaysRemaining expects the count
                // as {0}, so 5 gives "5 days remaining", while the singular form has no
                // placeholder and is used as is.
                instance._1DayRemaining = "1 day remaining";
                instance._DaysRemaining = "{0} days remaining";
                instance._hasBeenSuccessfullyAdded = "{0} has been successfully added";
                // These messages take the book name as {0}. The From_To_ forms also take the start
                // and end dates as {1} and {2}; the Until_ forms take one date as {1}.
                instance._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidFrom_To_ = "{0} has been successfully added. Your access to the book is valid from {1} to {2}";
                instance._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidUntil_ = "{0} has been successfully added. Your access to the book is valid until {1}";
                instance._hasBeenSuccessfullyRenewed = "{0} has been successfully renewed";
                instance._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidFrom_To_ = "{0} has been successfully renewed. Your access to the book is valid from {1} to {2}";
                instance._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidUntil_ = "{0} has been successfully renewed. Your access to the book is valid until {1}";
                instance.RenewAccess = "Renew Access";
                // Expired___new_ takes a count as {0}; with 2 it reads "Expired (2 new)".
                instance.Expired___new_ = "Expired ({0} new)";
                instance.RedeemCodeForText = "Redeem code for: {0}";
                instance.Page = "Page";
                instance.DateExpired = "Date Expired";
            }
            else if (currentCulture == "fr")
            {
                // French table, listed mostly alphabetically rather than in the English order, so
                // compare the two by property name, not by position, when checking that both cover
                // the same set.
                instance.AboutZENRATORReader = "À propos de la liseuse ZENRATOR";
                instance.AboutUs = "À propos de nous";
                instance.AddBookmark = "Ajouter un signet";
                instance.AddedOn = "Ajouté";
                instance.AddHighlight = "Mettre en évidence";
                instance.AddNote = "Ajouter une note";
                instance.AddUnderline = "Souligner";
                instance.AdvancedSearch = "Recherche avancée";
                instance.All = "Tout";
                instance.AllItems = "Tous les articles";
                instance.AnnotateWithHighlight = "Annoter avec surlignage";
                instance.AnyReferenceToThisItemWillBeRemovedThisDoesNotDeleteTheOriginalFileInTheSystem = "Tout renvoi à cet élément sera supprimé. Cela ne supprime pas le fichier original.";
                instance.AreYouSureYouWantToRemoveTheSelectedItemFromYourMyBooksPage = "Voulez-vous vraiment supprimer l'élément choisi de votre page Mes livres ?";
                instance.AvailableBooks = "Livres disponibles";
                instance.BackgroundColor = "Couleur d'arrière-plan";
                instance.Bold = "Caractères gras";
                instance.BookContent = "Contenu du livre";
                instance.BookDownloadAlreadyInProgress = "Téléchargement du livre en cours";
                instance.Bookmark = "Signet";
                instance.Bookmarks = "Signets";
                instance.BookNotUploaded = "Le livre n'a pas été téléchargé";
                instance.BookNotUploadedOnServer = "Le livre n'a pas été téléchargé sur le serveur";
                instance.Books = "Livres";
                instance.BrightGreen = "Vert clair";
                instance.By = "Par";
                instance.Cancel = "Annuler";
                instance.Categories = "Catégories";
                instance.ChangePassword = "Modifier le mot de passe";
                instance.Chapter = "Chapitre";
                instance.CheckForUpdates = "Rechercher des mises à jour";
                instance.CheckForUpdatesFailed = "La recherche des mises à jour à échouée";
                instance.CheckingForUpdatePleaseWait = "Recherche des mises à jour. Veuillez patienter.";
                instance.CheckYourInternetConnectionToViewAvailableBooksTab = "Vérifiez votre connection à Internet pour voir l'onglet Livres disponibles";
                instance.ClickToOpen = "Cliquez pour ouvrir";
                instance.Close = "Fermer";
                instance.CloseMap = "Fermer la carte";
                instance.CloseTableOfContent = "Fermer la table des matières";
                instance.Code = "Code";
                instance.Community = "Communauté";
                instance.ContactUs = "Nous joindre";
                instance.ContentSearchResults = "Résultat de la recherche";
                instance.ContinuousPageView = "Afficher une page";
                instance.CopyToClipboard = "Copier dans le presse-papiers";
                instance.ZENRATORGroup = "Groupe ZENRATOR";
                instance.ZENRATORReader = "Liseuse ZENRATOR";
                instance.ZENRATORReaderIsUpToDate = "La liseuse ZENRATOR est à jour";
                instance.CurrentVersion = "Version en vigueur";
                instance.DateAdded = "Date d'ajout";
                instance.DateNewest = "Date : ajout récent";
                instance.DateOldest = "Date : ajout ancien";
                instance.DecreaseFontSize = "Diminuer la taille de la police";
                instance.Description = "Description";
                instance.DownloadBook = "Télécharger le livre";
                instance.DownloadingNewUpdates = "Téléchargement des mises à jour en cours";
                instance.DownloadInProgress = "Téléchargement en cours";
                instance.DownloadNewVersion = "Télécharger la nouvelle version";
                instance.Edit = "Modifier";
                instance.Email = "Courriel";
                instance.EnglishLanguage = "Anglais";
                instance.ErrorWhilePosting = "Une erreur s'est produite pendant l'affichage";
                instance.Exit = "Quitter";
                instance.ExitFullScreen = "Quitter le mode plein écran";
                instance.Facebook = "Facebook";
                // Passed to GetFacebookShareLinkCulture, "fr_fr" fails the exact match and
                // resolves in the case-insensitive step to the list's "fr_FR".
                instance.FacebookShareLinkCulture = "fr_fr";
                instance.FeaturedBooks = "Livres en vedette";
                instance.File = "Fichier";
                instance.FontSize = "Taille de la police";
                instance.FreeBook = "Livre gratuit";
                instance.FrenchLanguage = "Français";
                instance.FullScreen = "Plein écran";
                instance.GeneratePDF = "Créer un document PDF";
                instance.Google = "Google";
                // Passed to GetGooglePlusShareCulture, "FR-CA" fails the exact match and resolves
                // in the case-insensitive step to "fr-CA".
                instance.GooglePlusShareCulture = "FR-CA";
                instance.GoToAvailableBooksTabToDownloadAnItem = "Cliquer sur l'onglet Livres disponibles pour télécharger un élément";
                instance.Help = "Aide";
                instance.Highlight = "Surlignage";
                instance.Highlights = "Surlignages";
                instance.History = "Historique";
                instance.HistoryNext = "Historique  suivant";
                instance.HistoryPrevious = "Historique précédent";
                instance.Home = "Accueil";
                instance.IncludeNotes = "Inclure les notes";
                instance.IncreaseFontSize = "Augmenter la taille de la police";
                instance.InSearch = "dans la recherche";
                instance.InsertEditLink = "Ajouter/modifier le lien";
                instance.InsertLink = "Ajouter un lien";
                instance.InternetConnectionWasLost = "Échec de la connection à Internet";
                instance.InvalidCharacter = "Caractère incorrect";
                instance.InvalidEmailOrPassword = "Adresse de courriel ou mot de passe incorrect";
                instance.Italic = "Italique";
                instance.Language = "Langue";
                instance.LastBookRead = "Dernier livre lu";
                instance.LastRead = "Dernière lecture";
                // Same two placeholders as the English footer, in the same order: {0} then {1}.
                instance.LicensedForSoldBy_FooterText = "Autorisé pour {0}, vendu par ZENRATOR le {1}.";
                instance.LightBlue = "Bleu clair";
                instance.LightOrange = "Orange clair";
                instance.LightPink = "Rose clair";
                instance.LightPurple = "Mauve clair";
                instance.LightRed = "Rouge clair";
                instance.LightTurquoise = "Turquoisre clair";
                instance.LightYellow = "Jaune clair";
                instance.LogIn = "Ouvrir une session";
                instance.LogInTitle = "Ouvrir une session";
                instance.LogOut = "Fermer la session";
                instance.MarkedRequiredFieldsAreMissing = "Les champs obligatoires marqués doivent être remplis";
                instance.Message = "Message";
                instance.MyBooks = "Mes livres";
                instance.New = "Nouveau";
                instance.NewVersion = "Nouvelle version";
                instance.NewVersionOfZENRATORReaderIsAvailable = "La nouvelle version {0} de la liseuse ZENRATOR est disponible";
                instance.Next = "Suivant";
                instance.NextHistory = "Historique suivant";
                instance.NextSearch = "Recherche suivante";
                // Keeps the term in {0} inside quotes, matching the English placeholder.
                instance.NoBooksWereFoundThatMatchTheSearchTerm = "Aucun livre correspondant à vos critères de recherche n'a été trouvé : '{0}'";
                instance.NoColor = "Aucune couleur";
                instance.NoSearchResultsFound = "Aucun résultat pour ces critères de recherche";
                instance.Note = "Note";
                instance.Notes = "Notes";
                instance.NoteSearchResults = "Résultats de la recherche des notes";
                instance.NotesSearchResults = "Résultats de la recherche des notes";
                instance.NotRead = "Non lu";
                instance.Of = "de ";
                instance.Ok = "Ok";
                instance.Open = "Ouvert";
                instance.OpenBook = "Livre ouvert";
                instance.Opened = "Ouvert";
                instance.OpenRecent = "Ouvert récemment";
                instance.PageLayout = "Mise en page";
                instance.PageSettings = "Paramètres de la page";
                instance.PageStyle = "Style de la page";
                instance.Password = "Mot de passe";
                instance.PDF = "PDF";
                instance.PinIt = "Épingler";
                instance.PleaseCloseThisWindowAfterPostingToFacebook = "Veuillez fermer cette fenêtre après avoir afficher sur Facebook";
                instance.PleaseConnectToTheInternetToViewTheContentsOfThisPage = "Veuillez vous connecter à l’Internet pour visualiser le contenu de cette page";
                instance.PleaseEnterAtLeast3Letters = "Veuillez saisir au moins trois lettres";
                instance.PleaseEnterSomeText = "Veuillez saisir du texte";
                instance.PleaseSelectSomeTextFirst = "Veuillez sélectionner du texte";
                instance.PopupContent = "Contenu de la fenêtre éclair";
                instance.ImageViewTitle = "Image";
                instance.PopupSearchResults = "Résultats de la recherche des fenêtres éclairs";
                instance.PostingCompleted = "L'affichage est terminé";
                instance.PostToFacebook = "Afficher sur Facebook";
                instance.Preview = "Aperçu";
                instance.Previous = "Précédent";
                instance.PreviousHistory = "Historique précédent";
                instance.PreviousSearch = "Recherche précédente";
                instance.Publisher = "Éditeur";
                instance.Read = "Lire (Lu)";
                instance.Reading = "En lecture";
                instance.ReadMore = "Poursuivre la lecture";
                instance.RecentlyAdded = "Ajouté récemment";
                instance.RecentlyRead = "Lu récemment";
                instance.RedeemCode = "Utilisez le code";
                instance.Redo = "Refaire";
                instance.ReferenceMap = "Carte de référence";
                instance.Register = "S'inscrire";
                instance.RegisterAsANewUser = "S'inscrire en tant que nouvel utilisateur";
                instance.Reload = "Recharger";
                instance.RememberMe = "Se rappeler de moi";
                instance.Remove = "Supprimer";
                instance.RemoveBook = "Supprimer le livre";
                instance.RemoveFromMyBooks = "Supprimer de Mes livres";
                instance.ResetYourPassword = "Réinitialisez votre mot de passe";
                instance.Save = "Sauvegarder";
                instance.Search = "Rechercher";
                instance.SearchResultFor = "Résultats de la recherche pour '{0}'";
                instance.SelectedTextExceedsTheMaximumSharingLimit = "La longueur du texte choisi dépasse la limite permise";
                instance.Settings = "Réglages";
                instance.SharedByInteractiveStandardsLearnMoreOnline = "En partage avec les normes interactives. Consultez notre site Internet.";
                // Passed to GetGooglePlusShareCulture, "fr-CA" is an exact list entry and returns
                // from the first match step.
                instance.ShareCulture = "fr-CA";
                instance.ShareOnFacebook = "Partager sur Facebook";
                instance.ShareOnGooglePlus = "Partager sur Google Plus";
                instance.SinglePageView = "Voir une page";
                instance.SingleUserLicenseOnly_FooterText = " ~Permis d'utilisateur unique seulement. Le stockage, la distribution ou l'utilisation en réseau est interdit.";
                instance.SortBy = "Trier par";
                instance.Status = "État";
                instance.TableOfContents = "Table des matières";
                instance.Target = "Cible";
                instance.TextAndBGColor = "Couleur du texte et de l'arrère-plan";
                instance.TextAndBGColorArabianNights = "Arabian Nights";
                instance.TextAndBGColorBallardBlues = "Ballard Blues";
                instance.TextAndBGColorBlackAndWhite = "Noir et blanc";
                instance.TextAndBGColorDefaultAuthorStyles = "Par défaut (choisi par l'auteur)";
                instance.TextAndBGColorSandsOfDune = "Sands of Dune";
                instance.TextAndBGColorVancouverMist = "Vancouver Mist";
                instance.TextToDisplay = "Texte à afficher";
                instance.TheBookmarkWasSuccessfullyAdded = "Le signet a été ajouté";
                instance.TheBookmarkWasSuccessfullyDeleted = "Le signet a été supprimé";
                instance.TheBookWasNotSuccesfullyDownloaded = "Le livre n'a pas été téléchargé";
                instance.TheMarkupWasSuccessfullyAdded = "La modification a été ajoutée";
                instance.TheMarkupWasSuccessfullyRemoved = "La modification a été supprimée";
                instance.TheNoteWasSuccessfullyAdded = "La note a été ajoutée";
                instance.TheNoteWasSuccessfullyRemoved = "La note a été supprimée";
                instance.TheNoteWasSuccessfullySaved = "La note a été sauvegardée";
                instance.ThereAreNoBookmarks = "Aucun signet";
                instance.ThereAreNoHighlightsAndAnnotatedHighlights = "Il n'y a pas de surlignage ni d'annotation";
                instance.ThereAreNoNotes = "Il n'y a pas de note";
                instance.ThereIsAlreadyBookmarkForThisSection = "Un signet a déjà été appliqué à cette section";
                instance.ThereIsAnIssueWithYourInternetConnectionOrTheUpgradeURLisCurrentlyNotAvaialblePleaseTryAgainLater = "Votre connexion Internet semble poser un problème or la mise à jour n'est pas disponible. Veuillez réessayer plus tard.";
                instance.ThereWasAnErrorWhileDownloadingTheLatesrVersionPleaseTryAgainLater = "Une erreur s'est produite pendant le téléchargement de la plus récente version. Veuillez réessayer plus tard.";
                instance.TheURLYouEnteredSeemsToBeAnEmailAddressDoYouWantToAddTheRequiredMailtoPrefix = "L'adresse URL que vous avez inscrite semble être une adresse de courriel. Souhaitez-vous ajouter le préfixe de courriel ?";
                instance.TheURLYouEnteredSeemsToBeAnExternalLinkDoYouWantToAddTheRequiredHttpPrefix = "L'adresse URL que vous avez inscrite semble être un lien externe. Souhaitez-vous ajouter le préfixe http:// ?";
                instance.TheUserDoesNotExistLocallyPleaseCheckYourInternetConnection = "Cet utilisateur n'existe pas. Veuillez vérifier votre connexion à internet.";
                instance.ThisUpdateWillRemoveAllTheBooksDownloadedToThisComputerYouHaveToDownloadTheBooksAgainInOrderToReadThemAreYouSureYouWantToContinue = "Cette mise à jour supprimera tous les livres téléchargés dans cet ordinateur. Vous devrez télécharger de nouveaux les livres pour les lire. Voulez-vous vraiment poursuivre ?";
                instance.Title = "Titre";
                instance.TitleAtoZ = "Titre : A à Z";
                instance.TitleZtoA = "Titre : Z à A";
                instance.Underline = "Souligner";
                instance.Undo = "Annuler";
                instance.UnpinIt = "Supprimer l'épingle";
                instance.UpgradeNow = "Mettre à jour maintenant";
                instance.Url = "URL";
                instance.UserGuide = "Guide de l'utilisateur";
                instance.WebSearch = "Recherche sur internet";
                // Points web search at a French Google domain instead of the one used by the
                // English table.
                instance.WebSearchUrl = "https://google.fr/";
                instance.WhatsNew = "Quoi de neuf ?";
                instance.WillBeAvailableInTheNextRelease = "Sera offert dans la prochaine version";
                instance.YouAreCurrentlyOffline = "Vous être actuellement hors ligne";
                instance.YouAreHere = "Vous êtes ici";
                instance.YouDoNotCurrentlyHaveAnyItemsDownloadedToYourMyBooksPage = "Aucun téléchargement sur la page Mes livres";
                instance.NewWindow = "Nouvelle fenetre";
                instance.None = "Aucun";
                instance.FairUseLicenseOnly = "Licence d'utilisation équitable seulement";
                instance.ZoomIn = "Agrandir";
                instance.Reset = "Reset";
                instance.ZoomOut = "Dézoomer";
                instance.DownloadedBooks = "Livres Téléchargés";
                instance.NoBooksAvailable = "Aucun livre n’est disponible";
                instance.DateExpired = "Date d'expiration";
                instance.Expired = "Expiré";
                instance.Renewed = "Renouvelé";
                instance.Starts = "Commence";
                instance._1DayRemaining = " 1 jour restant";
                // French plural form, still taking the count as {0}.
                instance._DaysRemaining = " {0} jours restants";
                instance._hasBeenSuccessfullyAdded = " {0} a été ajouté avec succès";
                // Same three placeholders as the English text: the book name, then the start and
                // end dates.
                instance._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidFrom_To_ = " {0} a été ajouté avec succès. Votre accès au livre est valide de {1} à {2}";
                instance._hasBeenSuccessfullyAddedYourAccessToTheBookIsValidUntil_ = " {0} a été ajouté avec succès. Votre accès au livre est valide jusqu'à {1}";
                instance._hasBeenSuccessfullyRenewed = " {0} a été renouvelé avec succès";
                instance._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidFrom_To_ = " {0} a été renouvelé avec succès. Votre accès au livre est valide de {1} à {2}";
                instance._hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidUntil_ = " {0} a été renouvelé avec succès. Votre accès au livre est valide jusqu'à {1}";
                instance.RenewAccess = "Renouveler l'accès";
                // Same single {0} count placeholder as the English text.
                instance.Expired___new_ = "Expiré ({0} nouveau)";
                instance.RedeemCodeForText = "Utiliser le code pour: {0}";
                instance.Page = "Page";
                instance.DateExpired = "Date d'expiration";
            }
            else
            {
                // Reached for any other code, including null or a differently cased one such as
                // "FR". When Update is the caller, currentCulture already holds the rejected
                // value, the properties keep the previous language because nothing was assigned,
                // and Update's notification step never runs because the exception leaves first.
                throw new Exception("currnetCulture must be 'en-US' or 'fr', but it was: " + currentCulture);
            }
        }


        /// <summary>
        /// Caption for the language menu; the labels of the two entries come from EnglishLanguage
        /// and FrenchLanguage, which GetCultures reads.
        /// </summary>
        public string Language { get; set; }

       

        /// <summary>
        /// Read by GetCultures as the label of the French entry, so it shows in the current UI
        /// language: "French" under the English table, "Français" under the French one.
        /// </summary>
        public string FrenchLanguage { get; set; }

        /// <summary>
        /// Label of the English entry in GetCultures: "English" under the English table, "Anglais"
        /// under the French one.
        /// </summary>
        public string EnglishLanguage { get; set; }

        
        public string File { get; set; }

  
        public string Open { get; set; }
        
        public string OpenRecent { get; set; }

       
        public string BookContent { get; set; }

       
        public string PopupContent { get; set; }

     
        public string ImageViewTitle { get; set; }

       
        public string Close { get; set; }

       
        public string Exit { get; set; }

      
        public string Edit { get; set; }
        
        public string Undo { get; set; }
        
        public string Redo { get; set; }

        public string Previous { get; set; }
        
        public string Next { get; set; }

    
        public string RemoveFromMyBooks { get; set; }
        
        public string CopyToClipboard { get; set; }

    
        public string Reading { get; set; }
       
        public string FullScreen { get; set; }

     
        public string AddBookmark { get; set; }

      
        public string AddHighlight { get; set; }

     
        public string AddNote { get; set; }

        
        public string AnnotateWithHighlight { get; set; }

        public string AddUnderline { get; set; }

        public string Help { get; set; }
        
        public string AboutZENRATORReader { get; set; }
        
        public string CheckForUpdates { get; set; }
        
        public string UserGuide { get; set; }

        public string Home { get; set; }
        
        public string MyBooks { get; set; }
        
        public string AvailableBooks { get; set; }

        public string Register { get; set; }
        
        public string LogIn { get; set; }
        
        public string ChangePassword { get; set; }
        
        public string LogOut { get; set; }
        
        public string ContactUs { get; set; }
        
        public string AboutUs { get; set; }
        
        public string Community { get; set; }

      
        public string InternetConnectionWasLost { get; set; }
        
        public string PleaseConnectToTheInternetToViewTheContentsOfThisPage { get; set; }
      
        public string CheckYourInternetConnectionToViewAvailableBooksTab { get; set; }

        
        public string Reload { get; set; }

        
        public string FeaturedBooks { get; set; }
        
        public string Categories { get; set; }

        public string ReadMore { get; set; }
        
        public string Books { get; set; }

        public string Description { get; set; }
       
        public string Code { get; set; }
        
        /// <summary>
        /// Holds text with a trailing space, meant to sit between two values without added spacing.
        /// </summary>
        public string Of { get; set; }

      
        public string TitleAtoZ { get; set; }
        
        public string TitleZtoA { get; set; }
        
        public string DateNewest { get; set; }
        
        public string DateOldest { get; set; }

        /// <summary>
        /// Holds a format string, not finished text; the search term goes into {0}.
        /// </summary>
        public string SearchResultFor { get; set; }

       
        public string BookDownloadAlreadyInProgress { get; set; }
      
        public string BookNotUploadedOnServer { get; set; }
        
        public string BookNotUploaded { get; set; }

        public string DownloadBook { get; set; }
        
        public string DownloadNewVersion { get; set; }
       
        public string DownloadInProgress { get; set; }

        public string FreeBook { get; set; }
        
        public string RedeemCode { get; set; }

        public string ClickToOpen { get; set; }
        
        public string OpenBook { get; set; }

        
        /// <summary>
        /// Holds a format string; the search term goes into {0}.
        /// </summary>
        public string NoBooksWereFoundThatMatchTheSearchTerm { get; set; }
        
        public string YouAreCurrentlyOffline { get; set; }
        
        public string WillBeAvailableInTheNextRelease { get; set; }

        
        public string SortBy { get; set; }
        
        public string Title { get; set; }
        
        public string Publisher { get; set; }
        
        public string LastRead { get; set; }
        
        public string DateAdded { get; set; }
        
        public string Status { get; set; }
        
        public string RemoveBook { get; set; }
        
        public string Read { get; set; }
        
        public string AllItems { get; set; }
        
        public string NotRead { get; set; }
        
        public string RecentlyRead { get; set; }
        
        public string RecentlyAdded { get; set; }
        
        public string YouDoNotCurrentlyHaveAnyItemsDownloadedToYourMyBooksPage { get; set; }
        
        public string GoToAvailableBooksTabToDownloadAnItem { get; set; }
        
        public string By { get; set; }
        
        public string New { get; set; }
        
        public string Opened { get; set; }
        
        public string AddedOn { get; set; }
        
        public string LastBookRead { get; set; }
        
        public string LogInTitle { get; set; }
        
        public string MarkedRequiredFieldsAreMissing { get; set; }
        
        public string InvalidEmailOrPassword { get; set; }
        
        public string TheUserDoesNotExistLocallyPleaseCheckYourInternetConnection { get; set; }

        
        public string Email { get; set; }
        
        public string Password { get; set; }
        
        public string RememberMe { get; set; }
        
        public string RegisterAsANewUser { get; set; }
        
        public string ResetYourPassword { get; set; }

        
        public string ZENRATORReader { get; set; }

        
        public string CurrentVersion { get; set; }
        
        public string ZENRATORGroup { get; set; }

        public string ThisUpdateWillRemoveAllTheBooksDownloadedToThisComputerYouHaveToDownloadTheBooksAgainInOrderToReadThemAreYouSureYouWantToContinue { get; set; }
        
        public string CheckForUpdatesFailed { get; set; }
        
        public string ThereIsAnIssueWithYourInternetConnectionOrTheUpgradeURLisCurrentlyNotAvaialblePleaseTryAgainLater { get; set; }
        
        public string CheckingForUpdatePleaseWait { get; set; }
        
        public string ZENRATORReaderIsUpToDate { get; set; }
        
        /// <summary>
        /// Holds a format string; the version goes into {0}.
        /// </summary>
        public string NewVersionOfZENRATORReaderIsAvailable { get; set; }
        
        public string NewVersion { get; set; }
        
        public string WhatsNew { get; set; }
        
        public string UpgradeNow { get; set; }

       
        public string BackgroundColor { get; set; }
        
        public string Bold { get; set; }
        
        public string Bookmarks { get; set; }
        
        public string BrightGreen { get; set; }
        
        public string Cancel { get; set; }
        
        public string ContentSearchResults { get; set; }
        
        public string ErrorWhilePosting { get; set; }
        
        public string Facebook { get; set; }
        
        /// <summary>
        /// Holds a Facebook locale code in language_REGION form, not display text.
        /// </summary>
        public string FacebookShareLinkCulture { get; set; }
        
        public string Google { get; set; }
        
        /// <summary>
        /// Holds a Google locale code with a hyphen separator, not display text.
        /// </summary>
        public string GooglePlusShareCulture { get; set; }
        
        public string Highlight { get; set; }
        
        public string InsertEditLink { get; set; }
        
        public string InsertLink { get; set; }
        
        public string InvalidCharacter { get; set; }
        
        public string Italic { get; set; }
        
        public string LightBlue { get; set; }
        
        public string LightOrange { get; set; }
        
        public string LightPink { get; set; }
        
        public string LightPurple { get; set; }
        
        public string LightRed { get; set; }
        
        public string LightTurquoise { get; set; }
        
        public string LightYellow { get; set; }
        
        public string NextHistory { get; set; }
        
        public string NoColor { get; set; }
        
        public string NoSearchResultsFound { get; set; }
        
        public string Note { get; set; }
        
        public string NotesSearchResults { get; set; }
        
        public string PDF { get; set; }
        
        public string PleaseEnterAtLeast3Letters { get; set; }
        
        public string PleaseEnterSomeText { get; set; }
        
        public string PleaseSelectSomeTextFirst { get; set; }
        
        public string PopupSearchResults { get; set; }
        
        public string PostingCompleted { get; set; }
        
        public string PreviousHistory { get; set; }
        
        public string Remove { get; set; }
        
        public string Save { get; set; }

        public string SelectedTextExceedsTheMaximumSharingLimit { get; set; }
        
        public string SharedByInteractiveStandardsLearnMoreOnline { get; set; }
        
        public string TableOfContents { get; set; }
        
        public string Target { get; set; }
        
        public string TextToDisplay { get; set; }
        
        public string TheMarkupWasSuccessfullyRemoved { get; set; }
        
        public string TheNoteWasSuccessfullyRemoved { get; set; }
        
        public string TheURLYouEnteredSeemsToBeAnEmailAddressDoYouWantToAddTheRequiredMailtoPrefix { get; set; }
        
        public string TheURLYouEnteredSeemsToBeAnExternalLinkDoYouWantToAddTheRequiredHttpPrefix { get; set; }
        
        public string Underline { get; set; }
        
        public string Url { get; set; }
        
        public string WebSearch { get; set; }

        /// <summary>
        /// Holds a search address, not display text; it changes with the language like the other
        /// properties.
        /// </summary>
        public string WebSearchUrl { get; set; }

      
        public string ReferenceMap { get; set; }

        public string ThereAreNoBookmarks { get; set; }
        
        public string ThereIsAlreadyBookmarkForThisSection { get; set; }
       
        public string IncreaseFontSize { get; set; }
       
        public string DecreaseFontSize { get; set; }
       
        public string HistoryPrevious { get; set; }
       
        public string HistoryNext { get; set; }

       
        public string AdvancedSearch { get; set; }
      
        public string Search { get; set; }

       
        public string Settings { get; set; }

        
        public string GeneratePDF { get; set; }

        
        public string Bookmark { get; set; }

        
        /// <summary>
        /// Holds a culture code, not display text.
        /// </summary>
        public string ShareCulture { get; set; }

       
        public string ShareOnFacebook { get; set; }
       
        public string ShareOnGooglePlus { get; set; }

    
        public string ExitFullScreen { get; set; }

        
        public string IncludeNotes { get; set; }
        
        public string InSearch { get; set; }

        
        public string TheBookmarkWasSuccessfullyAdded { get; set; }
        
        public string TheBookmarkWasSuccessfullyDeleted { get; set; }
        
        public string TheMarkupWasSuccessfullyAdded { get; set; }
        
        public string TheNoteWasSuccessfullyAdded { get; set; }
        
        public string TheNoteWasSuccessfullySaved { get; set; }
        
        public string Notes { get; set; }
        
        public string Highlights { get; set; }
        
        public string History { get; set; }

        
        public string CloseTableOfContent { get; set; }
        
        public string PreviousSearch { get; set; }
        
        public string NextSearch { get; set; }

        
        public string CloseMap { get; set; }
        
        public string YouAreHere { get; set; }

        
        public string ThereAreNoHighlightsAndAnnotatedHighlights { get; set; }
        
        public string ThereAreNoNotes { get; set; }

        public string PageStyle { get; set; }

        public string FontSize { get; set; }

        public string PageLayout { get; set; }

        public string ContinuousPageView { get; set; }

        public string SinglePageView { get; set; }

        public string NoteSearchResults { get; set; }

        public string Chapter { get; set; }
   
        public string All { get; set; }

        
        public string AreYouSureYouWantToRemoveTheSelectedItemFromYourMyBooksPage { get; set; }
    
        public string AnyReferenceToThisItemWillBeRemovedThisDoesNotDeleteTheOriginalFileInTheSystem { get; set; }

        public string Preview { get; set; }

        public string PageSettings { get; set; }

        public string TextAndBGColor { get; set; }

        public string TextAndBGColorArabianNights { get; set; }

        public string TextAndBGColorBallardBlues { get; set; }

        public string TextAndBGColorBlackAndWhite { get; set; }

        public string TextAndBGColorDefaultAuthorStyles { get; set; }

        public string TextAndBGColorSandsOfDune { get; set; }

        public string TextAndBGColorVancouverMist { get; set; }
        
        public string PinIt { get; set; }
       
        public string UnpinIt { get; set; }
        
        public string Ok { get; set; }
        
        public string PostToFacebook { get; set; }
      
        public string PleaseCloseThisWindowAfterPostingToFacebook { get; set; }
       
        public string ThereWasAnErrorWhileDownloadingTheLatesrVersionPleaseTryAgainLater { get; set; }
       
        public string DownloadingNewUpdates { get; set; }
      
        public string Message { get; set; }
       
        /// <summary>
        /// Holds a format string with two placeholders, {0} and {1}.
        /// </summary>
        public string LicensedForSoldBy_FooterText { get; set; }
       
        public string SingleUserLicenseOnly_FooterText { get; set; }
       
        public string TheBookWasNotSuccesfullyDownloaded { get; set; }

        public string NewWindow { get; set; }

     
        public string None { get; set; }

        
        public string FairUseLicenseOnly { get; set; }

      
        public string ZoomIn { get; set; }

      
        public string Reset { get; set; }

       
        public string ZoomOut { get; set; }
        
        public string DownloadedBooks { get; set; }
        
        public string NoBooksAvailable { get; set; }

        
        public string DateExpired { get; set; }

        public string RedeemCodeForText { get; set; }

        public string Expired { get; set; }

        public object Renewed { get; set; }

        public string Starts { get; set; }

        public string _1DayRemaining { get; set; }

        /// <summary>
        /// Holds a format string; the day count goes into {0}.
        /// </summary>
        public string _DaysRemaining { get; set; }

        public string _hasBeenSuccessfullyAdded { get; set; }

        /// <summary>
        /// Holds a format string taking the book name and two dates as {0}, {1} and {2}.
        /// </summary>
        public string _hasBeenSuccessfullyAddedYourAccessToTheBookIsValidFrom_To_ { get; set; }

        /// <summary>
        /// Holds a format string taking the book name as {0} and one date as {1}.
        /// </summary>
        public string _hasBeenSuccessfullyAddedYourAccessToTheBookIsValidUntil_ { get; set; }

        public string _hasBeenSuccessfullyRenewed { get; set; }

        public string _hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidFrom_To_ { get; set; }

        public string _hasBeenSuccessfullyRenewedYourAccessToTheBookIsValidUntil_ { get; set; }

        public string RenewAccess { get; set; }

        /// <summary>
        /// Holds a format string; the count goes into {0}.
        /// </summary>
        public string Expired___new_ { get; set; }

        public string Page { get; set; }

        /// <summary>
        /// Switches the shared language: stores the code, refills the shared instance, then raises
        /// one PropertyChanged. The order matters because bindings that react to the notification
        /// read the properties at that moment and must find the new text. The strings written
        /// belong to Instance while the event is raised on this object, so call it through
        /// Instance, where the two are the same object.
        /// </summary>
        public void Update(string culture)
        {
            // Set before the fill because UpdatePropertiesValues reads this static field, not a
            // parameter.
            currentCulture = culture;
            UpdatePropertiesValues();
            // Needed because the auto-properties raised nothing while UpdatePropertiesValues
            // assigned them.
            NotifyOfPropertyChange(null); //raises PropertyChanged for all properties
        }

        /// <summary>
        /// Builds the two language-menu entries, one per supported code, labelled in the current UI
        /// language through Instance; reading Instance here creates and fills the shared object if
        /// nothing has yet. IsSelected uses exact, case-sensitive equality, so passing
        /// GetCurrentCulture() marks one entry, while "EN-US", null or an unknown code marks
        /// neither. With the French table loaded and "fr" passed, the result is the "en-US" entry
        /// labelled "Anglais" unselected and the "fr" entry labelled "Français" selected.
        /// </summary>
        public static List<CultureMenuItem> GetCultures(string selectedCulture)
        {
            return new List<CultureMenuItem>
            {
                new CultureMenuItem
                {
                    // The codes come from the nested Culture types, whose values match the
                    // literals tested in UpdatePropertiesValues, so the Culture value of either
                    // entry can be passed straight to Update.
                    Culture = Culture.en_US.CultureString,
                    Language = Instance.EnglishLanguage,
                    IsSelected = selectedCulture == Culture.en_US.CultureString
                },
                new CultureMenuItem
                {
                    Culture = Culture.fr.CultureString,
                    Language = Instance.FrenchLanguage,
                    IsSelected = selectedCulture == Culture.fr.CultureString
                }
            };
        }

        #region SHARE
        /// <summary>
        /// Returned by the Facebook lookup for null, empty or unmatched names; it is itself an
        /// entry of the list below.
        /// </summary>
        static string _defaultFacebookCulture = "en_US";
        /// <summary>
        /// Locale codes accepted for Facebook share links, in language_REGION form with an
        /// underscore. The lookup scans the list in order, so for language-only matches the
        /// earliest entry wins: "fr" resolves to "fr_CA" because it comes before "fr_FR", and "en"
        /// resolves to "en_GB".
        /// </summary>
        static readonly List<string> _validFacebookCultures = new List<string>
        {
            "af_ZA", "ak_GH", "am_ET", "ar_AR", "as_IN", "ay_BO", "az_AZ", "be_BY", "bg_BG", "bn_IN", "br_FR", "bs_BA", "ca_ES", "cb_IQ", "ck_US",
            "co_FR", "cs_CZ", "cx_PH", "cy_GB", "da_DK", "de_DE", "el_GR", "en_GB", "en_IN", "en_PI", "en_UD", "en_US", "eo_EO", "es_CL", "es_CO", "es_ES",
            "es_LA", "es_MX", "es_VE", "et_EE", "eu_ES", "fa_IR", "fb_LT", "ff_NG", "fi_FI", "fo_FO", "fr_CA", "fr_FR", "fy_NL", "ga_IE", "gl_ES", "gn_PY",
            "gu_IN", "gx_GR", "ha_NG", "he_IL", "hi_IN", "hr_HR", "ht_HT", "hu_HU", "hy_AM", "id_ID", "ig_NG", "is_IS", "it_IT", "ja_JP", "ja_KS", "jv_ID",
            "ka_GE", "kk_KZ", "km_KH", "kn_IN", "ko_KR", "ku_TR", "ky_KG", "la_VA", "lg_UG", "li_NL", "ln_CD", "lo_LA", "lt_LT", "lv_LV", "mg_MG", "mi_NZ",
            "mk_MK", "ml_IN", "mn_MN", "mr_IN", "ms_MY", "mt_MT", "my_MM", "nb_NO", "nd_ZW", "ne_NP", "nl_BE", "nl_NL", "nn_NO", "ny_MW", "or_IN", "pa_IN",
            "pl_PL", "ps_AF", "pt_BR", "pt_PT", "qc_GT", "qu_PE", "rm_CH", "ro_RO", "ru_RU", "rw_RW", "sa_IN", "sc_IT", "se_NO", "si_LK", "sk_SK", "sl_SI",
            "sn_ZW", "so_SO", "sq_AL", "sr_RS", "sv_SE", "sw_KE", "sy_SY", "sz_PL", "ta_IN", "te_IN", "tg_TJ", "th_TH", "tk_TM", "tl_PH", "tl_ST", "tr_TR",
            "tt_RU", "tz_MA", "uk_UA", "ur_PK", "uz_UZ", "vi_VN", "wo_SN", "xh_ZA", "yi_DE", "yo_NG", "zh_CN", "zh_HK", "zh_TW", "zu_ZA", "zz_TR"
        };
        /// <summary>
        /// Fallback for the Google lookup; it is itself an entry of the list below.
        /// </summary>
        static string _defaultGoogleCulture = "en-US";
        /// <summary>
        /// Google codes mix bare language codes with language-REGION ones joined by a hyphen. List
        /// order decides language-only matches here too: "zh" resolves to "zh-HK", and "pt" to
        /// "pt-BR", since those come first.
        /// </summary>
        static readonly List<string> _validGooglePlusCultures = new List<string>
        {
           "af", "am", "ar", "eu", "bn", "bg", "ca", "zh-HK", "zh-CN", "zh-TW", "hr", "cs", "da", "nl", "en-GB", "en-US", "et", "fil", "fi", "fr", "fr-CA",
           "gl", "de", "el", "gu", "iw", "hi", "hu", "is", "id", "it", "ja", "kn", "ko", "lv", "lt", "ms", "ml", "mr", "no", "fa", "pl", "pt-BR",
           "pt-PT", "ro", "ru", "sr", "sk", "sl", "es", "es-419", "sw", "sv", "ta", "te", "th", "tr", "uk", "ur", "vi", "zu"
        };

        /// <summary>
        /// Normalizes a culture name to a Facebook locale by passing the Facebook list, its default
        /// and an underscore separator to the shared lookup; "en-US" becomes "en_US" and matches
        /// exactly.
        /// </summary>
        public static string GetFacebookShareLinkCulture(string name)
        {
            return GetFacebookOrGoogleShareCulture(name, _validFacebookCultures, _defaultFacebookCulture, '_');
        }
        /// <summary>
        /// Same lookup with the Google list, its default and a hyphen separator, so hyphens in the
        /// name stay as they are; "fr-FR" is not in the list and falls through to its language
        /// code, giving "fr".
        /// </summary>
        public static string GetGooglePlusShareCulture(string name)
        {
            return GetFacebookOrGoogleShareCulture(name, _validGooglePlusCultures, _defaultGoogleCulture, '-');
        }

        /// <summary>
        /// Resolves name in four steps, each tried only when the previous one found nothing: exact
        /// match after rewriting the separator, case-insensitive match, match on the language code
        /// as a prefix, then defaultCulture. The returned value always equals a list entry or
        /// defaultCulture, so callers get a code from the fixed set whatever they pass in. It reads
        /// no instance state and does not depend on the current UI language.
        /// </summary>
        static string GetFacebookOrGoogleShareCulture(string name, List<string> validCultures, string defaultCulture, char separator)
        {
            // Null and empty both return the default here, before Replace could be called on a
            // null string.
            if (string.IsNullOrEmpty(name)) return defaultCulture;
            // Only hyphens are rewritten: for Facebook, "fr-CA" becomes "fr_CA"; for Google the
            // separator is itself a hyphen, so Replace changes nothing. Trim runs afterwards so
            // surrounding spaces do not block the matches below.
            name = name.Replace('-', separator).Trim(); // convert to the archetypical FB/G culture format

            // Ordinal, case-sensitive comparison; a Facebook name of "fr-CA", now "fr_CA", returns
            // here.
            if (validCultures.Exists(c => c.Equals(name))) return name; // e.g., language_REGION or language-REGION

            // They didn't match exactly, so try to find a match ignoring case:
            var result = validCultures.FirstOrDefault(c => c.Equals(name, StringComparison.InvariantCultureIgnoreCase)); // e.g., language_region or language-region
            // Reached for names that differ from an entry only in letter case: "fr_ca" returns the
            // list's own spelling "fr_CA".
            if (result != null) return result;

            // Try to find a match with the languageCode only:
            var languageCode = name.Contains(separator) ? name.Split(separator)[0] : name;

                // languageCode is the part before the first separator, or the whole name when
                // there is none. For Facebook, "fr-BE" becomes "fr_BE", matches nothing in the
                // first two steps, and its code "fr" returns "fr_CA", the first entry starting
                // with those letters when case is ignored.
                result = validCultures.FirstOrDefault(c => c.StartsWith(languageCode, StringComparison.InvariantCultureIgnoreCase)); // e.g., language
                // Returns the first entry, in list order, whose start matches the language code
                // regardless of case.
                if (result != null) return result;

            // Reached when no entry starts with the language code; for Google, "he-IL" gives the
            // code "he", which starts none of the Google entries, so the result is "en-US".
            return defaultCulture;
        }
        #endregion
    }
}
