/*
 * Result of an update check, with details for each version.
 */
using System.Collections.Generic;

namespace FenvaRen.Core.MainCommon.Models
{
    public class CheckForUpdatesModel
    {
        public bool UpdateAvailable { get; set; }

        public string UpdateVersion { get; set; }

        public List<VersionInfo> VersionsDetails { get; set; }
    }

    public class VersionInfo
    {
        public string Number { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A flag that the version entry carries.
        /// </summary>
        public bool DeleteBooksAndDb { get; set; }

        public List<string> Details { get; set; }

        public string FileUri { get; set; }
    }
}
