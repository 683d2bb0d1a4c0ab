/*
 * A stored position and size (top, left, width and height) of a popup window for one account, with
 * the time it was saved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class EPubPopupSetting
    {
        /// <summary>
        /// The database does not generate this key, so the caller supplies it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int EPubPopupSettingId { get; set; }

        public int AccountId { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DateTime Timestamp { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }
    }
}
