/*
 * Downloads the installer for one version into a new temporary folder, shows its progress, then
 * starts an updater executable and exits the application. The download starts from the
 * constructor. WebClient events feed DownloadProgress and, on completion, close the dialog and
 * either launch the updater or show an error message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.Models;

namespace FenvaRen.DA.Screens.PopUpDialogs
{
    public class DownloadingUpdatesViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly VersionInfo _versionInfo;
        public string Title { get; set; }
        private int _downloadProgress;
        public int DownloadProgress
        {
            get { return _downloadProgress; }
            set { _downloadProgress = value; NotifyOfPropertyChange(() => DownloadProgress); }
        }
        #region LocalizedResources
        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;
        #endregion
        public DownloadingUpdatesViewModel(IEventAggregator eventAggregator, VersionInfo versionInfo)
        {
            _eventAggregator = eventAggregator;
            _versionInfo = versionInfo;
            Download();
        }

        private void Download()
        {
            var uri = new Uri(_versionInfo.FileUri);
            // The GUID subfolder gives each download its own directory, so files from different
            // runs cannot collide.
            var tempPath = Path.GetTempPath() + Guid.NewGuid();
            Directory.CreateDirectory(tempPath);
            // The file name is the last segment of the URI path, e.g. "/files/setup.exe" gives
            // "setup.exe" inside the new folder.
            var localInstallerPath = tempPath + "\\" + uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf("/") + 1);
            var wc = new WebClient();

            wc.DownloadProgressChanged += (o, args) =>
            {
                // ProgressPercentage runs from 0 to 100 and drives the bound progress value.
                DownloadProgress = args.ProgressPercentage;
            };

            wc.DownloadFileCompleted += (sender, e) =>
            {
                // The dialog closes in both outcomes, before the result is checked.
                Close();
                if (e.Error == null)
                {
                    var path = AppDomain.CurrentDomain.BaseDirectory + @"EvnoRelDesktopUpdater.exe";
                    // The arguments are the version number, then the installer path in quotes so
                    // spaces survive, then DeleteBooksAndDb as "True" or "False".
                    Process.Start(path, _versionInfo.Number + " \"" + localInstallerPath + "\" " + _versionInfo.DeleteBooksAndDb);
                    // The process ends immediately after the updater is started.
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show(LanguageResources.ThereWasAnErrorWhileDownloadingTheLatesrVersionPleaseTryAgainLater, "", MessageBoxButton.OK);
                }
            };

            // DownloadFileAsync returns at once, so the constructor does not block while the file
            // downloads.
            wc.DownloadFileAsync(uri, localInstallerPath);
        }

        public void Close()
        {
            TryClose(false);
        }
    }
}
