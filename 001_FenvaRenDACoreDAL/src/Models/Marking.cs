/*
 * Entity for an account's mark in a book. It locates the selected text by chapter, section and
 * character range, and keeps its HTML, note, colour and type. The database generates MarkingId,
 * and GroupId may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class Marking
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int MarkingId { get; set; }

        public int BookId { get; set; }
        public int AccountId { get; set; }
        public Guid SyncGuid { get; set; }
        public Guid? GroupId { get; set; }
        public int ProductVersion { get; set; }
        public string Content { get; set; }
        public string ChapterId { get; set; }
        public string Chapter { get; set; }
        public string Section { get; set; }
        public string Subsection2 { get; set; }
        public string Subsection1 { get; set; }
        public int CharIndexStart { get; set; }
        public int CharIndexEnd { get; set; }
        public string Note { get; set; }
        public int TextLength { get; set; }
        public string SelectionInnerHtml { get; set; }
        public string SelectionOuterHtml { get; set; }
        public string Color { get; set; }
        public int Type { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsMarkedForDeletion { get; set; }
        public bool SyncIsRemoved { get; set; }
        public string SelectionParentOuterHtml { get; set; }

        /// <summary>
        /// Unlike the navigations in the other models, these are not virtual, so EF6 will not
        /// lazy-load Book or Account. They are filled only when included in the query or already
        /// tracked by the context.
        /// </summary>
        [ForeignKey("BookId")]
        public Book Book { get; set; }

        [ForeignKey("AccountId")]
        public Account Account { get; set; }
    }
}
