/*
 * A stored row of program settings: the database version number and when updates were last
 * checked.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class AppSetting
    {
        [Key]
        public int AppSettingId { get; set; }

        public int DatabaseVersion { get; set; }
        public DateTime? LastCheckForUpdatesDate { get; set; }
    }
}
