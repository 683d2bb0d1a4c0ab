/*
 * An entity row that ties one account to one book in its list, with when it was added, whether it
 * is downloaded, its access window and its renewal state.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class AccountBook
    {
        /// <summary>
        /// The database does not generate this key, so whoever adds a row must set AccountBookId.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int AccountBookId { get; set; }

        public int AccountId { get; set; }
        public int BookId { get; set; }
        public DateTime DateAddedToMyBooks { get; set; }
        public bool IsDownloaded { get; set; }
        public DateTime? LastHistoryActivityDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? DateRenewed { get; set; }
        public bool IsOpenedAfterDateRenewed { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }

        [ForeignKey("BookId")]
        public virtual Book Book { get; set; }
    }
}
