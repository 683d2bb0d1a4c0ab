/*
 * Stored stylesheet of a book, keeping the original text next to a modified copy.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace FenvaRen.Core.MainCommon.Db
{
    public class BookStyleSheet
    {
        /// <summary>
        /// Json.NET names this "BookStyleSheetId".
        /// </summary>
        [JsonProperty("BookStyleSheetId")]
        public int Id { get; set; }

        public int BookId { get; set; }

        [StringLength(200)]
        public string Title { get; set; }

        public string FilePath { get; set; }

        public string OriginalContent { get; set; }

        public string ModifiedContent { get; set; }
    }
}
