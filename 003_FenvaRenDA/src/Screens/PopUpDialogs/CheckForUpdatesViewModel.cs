/*
 * Asks a server whether a newer version exists and shows one of four states in a popup: checking,
 * up to date, new version available, or no connection/failed request. The constructor subscribes
 * to the event aggregator and starts the check at once, so the popup opens in the checking state
 * and switches when the request finishes. UpgradeNow takes the details of the offered version,
 * asks for confirmation when that version deletes the books and database, then closes this popup
 * and opens the download dialog. CloseWindow goes through the aggregator: it publishes a
 * visibility event that this view model's own Handle receives and turns into TryClose.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using System.Linq;
using System.Windows;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    /// <summary>
    /// Implementing IHandle lets a published CheckForUpdatesWindowVisibleEvent close this screen.
    /// </summary>
    public class CheckForUpdatesViewModel : Screen, IHandle<CheckForUpdatesWindowVisibleEvent>
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        #region Properties
        public string Title { get; set; }
        /// <summary>
        /// The four visibility flags work as one state: CheckForUpdates always sets the checking
        /// flag false and then sets exactly one of the other three true.
        /// </summary>
        private bool _isCheckingForUpdatesVisible;
        public bool IsCheckingForUpdatesVisible
        {
            get { return _isCheckingForUpdatesVisible; }
            set { _isCheckingForUpdatesVisible = value;
                NotifyOfPropertyChange(() => IsCheckingForUpdatesVisible);
            }
        }
        private bool _isReaderUpToDateVisible;
        public bool IsReaderUpToDateVisible
        {
            get { return _isReaderUpToDateVisible; }
            set
            {
                _isReaderUpToDateVisible = value;
                NotifyOfPropertyChange(() => IsReaderUpToDateVisible);
            }
        }
        private bool _isNewVersionAvailableVisible;
        public bool IsNewVersionAvailableVisible
        {
            get { return _isNewVersionAvailableVisible; }
            set { _isNewVersionAvailableVisible = value;
                NotifyOfPropertyChange(() => IsNewVersionAvailableVisible);
            }
        }
        private bool _noInternetConnectionOrUrlUnavaialbleVisible;
        public bool NoInternetConnectionOrUrlUnavaialbleVisible
        {
            get { return _noInternetConnectionOrUrlUnavaialbleVisible; }
            set { _noInternetConnectionOrUrlUnavaialbleVisible = value;
                NotifyOfPropertyChange(() => NoInternetConnectionOrUrlUnavaialbleVisible);
            }
        }
        private string _currentVersion;
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set
            {
                _currentVersion = value;
                NotifyOfPropertyChange(() => CurrentVersion);
            }
        }
        private string _newVersionIsAvailableText;
        public string NewVersionIsAvailableText
        {
            get { return _newVersionIsAvailableText; }
            set
            {
                _newVersionIsAvailableText = value;
                NotifyOfPropertyChange(() => NewVersionIsAvailableText);
            }
        }
        private string _newVersion;
        public string NewVersion
        {
            get { return _newVersion; }
            set
            {
                _newVersion = value;
                NotifyOfPropertyChange(() => NewVersion);
            }
        }
        /// <summary>
        /// UpgradeNow needs this list to hold exactly one entry whose Number equals NewVersion,
        /// because Single throws on zero or several matches.
        /// </summary>
        private List<VersionInfo> _versionsDetails;
        public List<VersionInfo> VersionsDetails
        {
            get { return _versionsDetails; }
            set
            {
                _versionsDetails = value;
                NotifyOfPropertyChange(()=> VersionsDetails);
            }
        }
        #endregion
        #region LocalizedResources
        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;
        #endregion
        public CheckForUpdatesViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            // Subscribing here makes a later CheckForUpdatesWindowVisibleEvent reach Handle.
            _eventAggregator.Subscribe(this);
            Title = LanguageResources.CheckForUpdates.FirstLetterOfEachWordToUpper();
            CurrentVersion = App.Version;
            // The checking state is set before the request starts. CheckForUpdates is async void
            // and is not awaited, so the constructor returns while the request is still running.
            IsCheckingForUpdatesVisible = true;
            CheckForUpdates();
        }
        public async void CheckForUpdates()
        {
            // When offline, no request is made, and the popup shows the same state as a failed
            // request.
            if (InternetConnectionHelper.IsConnectedOnInternet())
            {
                // The current version is sent as a query value, e.g. version 1.2.0 gives
                // "Updater/CheckForUpdates?version=1.2.0".
                var apiResult = await ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<CheckForUpdatesModel>>(_eventAggregator, "Updater/CheckForUpdates?version=" + App.Version);
                // A success flag with a null Result still counts as a failure and falls through to
                // the no-connection state.
                if (apiResult.IsSuccess && apiResult.Result != null)
                {
                    IsCheckingForUpdatesVisible = false;
                    if (apiResult.Result.UpdateAvailable)
                    {
                        IsNewVersionAvailableVisible = true;
                        NewVersion = apiResult.Result.UpdateVersion;
                        VersionsDetails = apiResult.Result.VersionsDetails;
                        // Fills the localized template with the offered version number.
                        NewVersionIsAvailableText = string.Format(LanguageResources.NewVersionOfZENRATORReaderIsAvailable, NewVersion);
                    }
                    else
                    {
                        IsReaderUpToDateVisible = true;
                    }
                }
                else
                {
                    IsCheckingForUpdatesVisible = false;
                    NoInternetConnectionOrUrlUnavaialbleVisible = true;
                }
            }
            else
            {
                IsCheckingForUpdatesVisible = false;
                NoInternetConnectionOrUrlUnavaialbleVisible = true;
            }
        }
        public void Close()
        {
            // Passing false gives the dialog a false result.
            TryClose(false);
        }
        public void CloseWindow()
        {
            // This publishes instead of closing directly; Handle closes only when IsWindowVisible
            // is false.
            _eventAggregator.PublishOnCurrentThread(new CheckForUpdatesWindowVisibleEvent(false));
        }

        public void UpgradeNow()
        {
            var versionDetail = VersionsDetails.Single(i => i.Number == NewVersion);
            if (versionDetail.DeleteBooksAndDb)
            {
                // Any answer other than Yes closes the popup without downloading.
                if (MessageBox.Show(LanguageResources.ThisUpdateWillRemoveAllTheBooksDownloadedToThisComputerYouHaveToDownloadTheBooksAgainInOrderToReadThemAreYouSureYouWantToContinue, "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    Close();
                    return;
                }
            }
            // This popup is closed first, then the download dialog opens modally with the chosen
            // version's details.
            Close();
            _windowManager.ShowDialog(new DownloadingUpdatesViewModel(App.EventAggregator, versionDetail));
        }

        public void Handle(CheckForUpdatesWindowVisibleEvent message)
        {
            // A true visibility value is ignored.
            if(!message.IsWindowVisible)
                TryClose();
        }
    }
}
