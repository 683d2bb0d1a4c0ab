/*
 * Entity for one content page of a book, storing the raw file content next to separate
 * body-content variants. BookId is the foreign key behind the Book navigation, and the caller
 * supplies BookHtmlPageId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class BookHtmlPage
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int BookHtmlPageId { get; set; }

        public int BookId { get; set; }
        public string FileName { get; set; }
        public string HtmlPageTitle { get; set; }
        public string Content { get; set; }
        public string BodyContent { get; set; }
        public string BodyContentWithoutHtmlTags { get; set; }
        public string RelativePathFromOpfFile { get; set; }
        public string BodyContentForTinyMCE { get; set; }

        [ForeignKey("BookId")]
        public virtual Book Book { get; set; }
    }
}
