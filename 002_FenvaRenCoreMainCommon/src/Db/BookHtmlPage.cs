/*
 * Stored HTML page of a book, holding the content in several forms.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace FenvaRen.Core.MainCommon.Db
{
    public class BookHtmlPage
    {
        /// <summary>
        /// Json.NET names this "BookHtmlPageId".
        /// </summary>
        [JsonProperty(PropertyName = "BookHtmlPageId")]
        public int Id { get; set; }

        public int BookId { get; set; }

        /// <summary>
        /// StringLength limits FileName to 200 characters when data annotations are validated.
        /// </summary>
        [StringLength(200)]
        public string FileName { get; set; }

        public string HtmlPageTitle { get; set; }

        public string Content { get; set; }

        public string BodyContent { get; set; }

        public string BodyContentForTinyMCE { get; set; }

        public string BodyContentWithoutHtmlTags { get; set; }

        public string RelativePathFromOpfFile { set; get; }
    }


}
