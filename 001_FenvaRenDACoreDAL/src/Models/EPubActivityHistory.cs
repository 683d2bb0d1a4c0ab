/*
 * Entity for one activity entry of an account in a book, carrying a SyncGuid and a SyncIsRemoved
 * flag. AccountId and BookId are the foreign keys behind the two navigation properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class EPubActivityHistory
    {
        /// <summary>
        /// Identity: the database assigns the key on insert, and EF writes it back to the entity
        /// after SaveChanges.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int EPubActivityHistoryId { get; set; }

        public int BookId { get; set; }
        public int AccountId { get; set; }
        public Guid SyncGuid { get; set; }
        public int ActionType { get; set; }
        public string Version { get; set; }
        public string ChapterId { get; set; }
        public string Chapter { get; set; }
        public string Content { get; set; }
        public DateTime Timestamp { get; set; }
        public bool SyncIsRemoved { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }

        [ForeignKey("BookId")]
        public virtual Book Book { get; set; }
    }
}
