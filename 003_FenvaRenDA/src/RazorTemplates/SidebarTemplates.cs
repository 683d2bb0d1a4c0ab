/*
 * Builds the sidebar markup of the reader page for bookmarks, highlights and notes as an HTML
 * string. The abstract base writes the list and the data attributes of each item. Each subclass
 * supplies only the list's CSS class, the text for an empty list and the text taken from a
 * position. Set Model, then call TransformText.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA;
using FenvaRen.DA.Helpers;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ASP
{
    /// <summary>
    /// The sidebar lists of the reader page: one list item a marking, carrying the marking's
    /// sync id, chapter and start index for the page's scripts.
    /// </summary>
    public abstract class SidebarTemplate
    {
        public List<position> Model { get; set; }

        protected static LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        protected abstract string ListClass { get; }

        protected abstract string EmptyText { get; }

        /// <summary>
        /// Returns plain text for one item, and TransformText HTML-encodes it.
        /// </summary>
        protected abstract string ItemText(position item);

        public string TransformText()
        {
            var html = new StringBuilder();
            // A null or empty Model gives a single paragraph with EmptyText instead of a list.
            if (Model == null || Model.Count == 0)
            {
                html.Append("<p class=\"sidebar-empty\">").Append(WebUtility.HtmlEncode(EmptyText)).Append("</p>");
                return html.ToString();
            }

            // The CSS class comes from the subclass and tells the three lists apart.
            html.Append("<ul class=\"").Append(ListClass).Append("\">");
            foreach (var item in Model)
            {
                // chapterId, the breadcrumbs and the item text pass through HtmlEncode; syncGuid
                // and startIndex are appended as they are.
                html.Append("<li class=\"sidebar-item hilitecolor-").Append(item.ColorOrDefault())
                    .Append("\" data-id=\"").Append(item.syncGuid)
                    .Append("\" data-chapter=\"").Append(WebUtility.HtmlEncode(item.chapterId))
                    .Append("\" data-start=\"").Append(item.startIndex)
                    .Append("\"><a href=\"#\" class=\"sidebar-link\">")
                    .Append(WebUtility.HtmlEncode(item.GetBookPositionBreadcrumbs()))
                    .Append("</a><span class=\"sidebar-text\">")
                    .Append(WebUtility.HtmlEncode(ItemText(item)))
                    .Append("</span></li>");
            }
            html.Append("</ul>");
            return html.ToString();
        }
    }

    /// <summary>
    /// Bookmarks show their content, highlights their selected markup and notes their note text,
    /// each reduced to plain text.
    /// </summary>
    public class _RazorTemplates_Bookmarks_cshtml : SidebarTemplate
    {
        protected override string ListClass => "bookmarks-list";

        protected override string EmptyText => LanguageResources.ThereAreNoBookmarks;

        protected override string ItemText(position item) => item.content.HtmlToPlainText().Truncate();
    }

    public class _RazorTemplates_Highlights_cshtml : SidebarTemplate
    {
        protected override string ListClass => "highlights-list";

        protected override string EmptyText => LanguageResources.ThereAreNoHighlightsAndAnnotatedHighlights;

        protected override string ItemText(position item) => item.selectionInnerHtml.HtmlToPlainText().Truncate();
    }

    public class _RazorTemplates_Notes_cshtml : SidebarTemplate
    {
        protected override string ListClass => "notes-list";

        protected override string EmptyText => LanguageResources.ThereAreNoNotes;

        protected override string ItemText(position item) => item.NoteTextAsPlainText();
    }
}
