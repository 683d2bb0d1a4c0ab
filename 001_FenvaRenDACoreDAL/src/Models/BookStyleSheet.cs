/*
 * Entity for one style sheet of a book, keeping original and modified content side by side. BookId
 * links it to Book, and the caller supplies BookStyleSheetId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class BookStyleSheet
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int BookStyleSheetId { get; set; }

        public int BookId { get; set; }
        public string Title { get; set; }
        public string FilePath { get; set; }
        public string OriginalContent { get; set; }
        public string ModifiedContent { get; set; }

        [ForeignKey("BookId")]
        public virtual Book Book { get; set; }
    }
}
