/*
 * Entity for one stored book. It holds metadata, several table-of-contents forms, the OPF path and
 * spine/manifest content. It also holds child pages, style sheets, activity history, markings and
 * account links. The caller assigns BookId; the database does not.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class Book
    {
        /// <summary>
        /// Empty collections let pages and style sheets be attached to a new Book before it is
        /// saved.
        /// </summary>
        public Book()
        {
            AccountBooks = new List<AccountBook>();
            BookHtmlPages = new List<BookHtmlPage>();
            BookStyleSheets = new List<BookStyleSheet>();
            EPubActivityHistories = new List<EPubActivityHistory>();
            Markings = new List<Marking>();
        }

        /// <summary>
        /// With DatabaseGeneratedOption.None, EF inserts whatever BookId is set, so callers must
        /// supply a unique value.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int BookId { get; set; }

        public int ProductId { get; set; }
        public int Parent { get; set; }
        public string Version { get; set; }
        public string Title { get; set; }
        public string Cover { get; set; }
        public string Description { get; set; }
        public string BookIdentifier { get; set; }
        public string Author { get; set; }
        public string Publisher { get; set; }
        public string TableOfContentHTML { get; set; }
        public string TableOfContentEpub30File { get; set; }
        public string TableOfContentListJson { get; set; }
        public string ContentOpfPath { get; set; }
        public string SpineContent { get; set; }
        public string ManifestElementContent { get; set; }
        public bool IsComplete { get; set; }

        /// <summary>
        /// These are virtual so EF6 proxies can lazy-load them on first access.
        /// </summary>
        public virtual ICollection<AccountBook> AccountBooks { get; set; }
        public virtual ICollection<BookHtmlPage> BookHtmlPages { get; set; }
        public virtual ICollection<BookStyleSheet> BookStyleSheets { get; set; }
        public virtual ICollection<EPubActivityHistory> EPubActivityHistories { get; set; }
        public virtual ICollection<Marking> Markings { get; set; }
    }
}
