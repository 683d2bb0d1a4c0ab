/*
 * Runs a text search over one book's stored HTML pages, and optionally over the current user's
 * notes, and returns the hits as a JSON string for the book view's page script. Search first
 * narrows the scope. For a chapter href that carries a '#' fragment, it finds the
 * table-of-contents entry, the sub-chapter files under it and the fragment range that bounds the
 * section inside its file, and it adds any non-linear spine files the section links to. It then
 * queries the matching pages, takes the matching text nodes from each page's HTML, places each hit
 * under its table-of-contents breadcrumb and builds a highlighted snippet. Note hits go through
 * the same breadcrumb and snippet steps and are then sorted by spine order. Every helper is static
 * and reads the shared App.ActiveBookTOCList, and the pages loaded in the text pass serve as a
 * cache while notes are processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Helpers;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace FenvaRen.DA.Screens.BookView.JSObjects.JSObjectsHelpers
{
    public class SearchHelper
    {
        /// <summary>
        /// Half-width of the snippet window: GetSurroundText starts this many characters before a
        /// match and takes the match plus 100 characters, so about this many characters land on
        /// each side.
        /// </summary>
        private const int NumbersOfCharactersToSurroundSearhTextWith = 50;

        /// <summary>
        /// chapterIdParam is a book-relative href, either a file name or a file name with
        /// '#fragment'; an empty value means the whole book. The JSON holds three result lists
        /// (hits in linear spine chapters, hits in other pages, note hits) and the fragment bounds
        /// the page script uses.
        /// </summary>
        public static string Search(int bookId, string searchText, bool includeNotes, string chapterIdParam = "")
        {
            // Null is treated like empty, so a null chapter also searches the whole book.
            chapterIdParam = chapterIdParam ?? "";
            // Keeps the full href with its fragment, because chapterIdParam is cut down to the
            // bare file name below and the output still compares against the full href.
            var chapterIdParamAll = chapterIdParam;
            var searchInWholeBool = string.IsNullOrEmpty(chapterIdParam);
            var searchHasTextToSkip = false;
            var toSkipFragment = "";
            var toContinueFragment = "";

            // After trimming, an empty text matches every page in the query below, but
            // AllNodesWithtext throws for it, so no page produces text hits.
            searchText = searchText.Trim();

            var searchInTheseChapters = new List<string>();
            var treeItemDescendantsBase = new List<string>();
            var chapterItemTocItem = new TableOfContentTreeItem();

            // Only an href with a fragment is scoped here. A bare file name leaves
            // treeItemDescendantsBase empty, so the page filter below falls back to an exact
            // file-name match.
            if (!searchInWholeBool && chapterIdParam.Contains(@"#"))
            {
                // SingleOrDefault throws if two table-of-contents entries share this exact href.
                var tocItem = App.ActiveBookTOCList.SingleOrDefault(i => i.HrefValue == chapterIdParam);
                if (tocItem != null)
                {
                    var tocItemIndex = App.ActiveBookTOCList.IndexOf(tocItem);

                    if (tocItemIndex < App.ActiveBookTOCList.Count)
                    {
                        TableOfContentTreeItem nextTocItem = null;

                        // Takes the first later entry with the same depth and passes over deeper
                        // ones. Example: s1 (depth 1), s1a (depth 2), s2 (depth 1) gives s2 as the
                        // next item for s1.
                        for (var index = tocItemIndex + 1; index < App.ActiveBookTOCList.Count; index++)
                        {
                            var innerTocItem = App.ActiveBookTOCList.ElementAt(index);

                            if (innerTocItem.Depth == tocItem.Depth)
                            {
                                nextTocItem = innerTocItem;
                                break;
                            }
                        }

                        var countOfTocItemsWithDepthZero = App.ActiveBookTOCList.Count(x => x.Depth == 0);

                        // When every entry is at depth 0 the table of contents is flat, and the
                        // flag tells the page script to bound the section itself.
                        if (countOfTocItemsWithDepthZero == App.ActiveBookTOCList.Count)
                        {
                            searchHasTextToSkip = true;
                        }
                        else if (nextTocItem != null &&
                                 nextTocItem.Depth == tocItem.Depth &&
                                 nextTocItem.HrefValue.RemoveUrlFragment() == tocItem.HrefValue.RemoveUrlFragment())
                        {
                            // The next section is in the same file, so the search has to stop at
                            // its fragment. Example: ch1.xhtml#s1 followed by ch1.xhtml#s2 gives
                            // "#s2".
                            toContinueFragment = nextTocItem.HrefValue
                                .Substring(nextTocItem.HrefValue.IndexOf(@"#", StringComparison.Ordinal));
                        }
                        else
                        {
                            // The next same-depth entry is missing or lives in another file. If
                            // this entry is the only one of its depth in its file, the flag is
                            // set.
                            var countOfNextsWithSameDepthAsCurrent = App.ActiveBookTOCList.Count(i =>
                                    i.HrefValue.RemoveUrlFragment() == tocItem.HrefValue.RemoveUrlFragment()
                                    &&
                                    i.Depth == tocItem.Depth
                            );

                            if (countOfNextsWithSameDepthAsCurrent == 1)
                            {
                                searchHasTextToSkip = true;
                            }
                        }
                    }
                }

                // The fragment keeps its leading '#', and from here on chapterIdParam holds only
                // the file name.
                toSkipFragment = chapterIdParam
                    .Substring(chapterIdParam.IndexOf(@"#", StringComparison.Ordinal));
                chapterIdParam = chapterIdParam.RemoveUrlFragment();

                // Contains matches any href that includes the file name. The first such entry is
                // used below to decide whether the requested section is the one that opens the
                // file.
                chapterItemTocItem = App.ActiveBookTOCList
                    .FirstOrDefault(x => x.HrefValue.Contains(chapterIdParam));

                // Throws unless exactly one entry has the href file plus fragment, for example
                // "ch1.xhtml" + "#s2".
                treeItemDescendantsBase =
                    GetDescendantsOfChapterAndSelf(chapterIdParam, toSkipFragment);
            }

            // The start bound is dropped when the chapter spans several files or is the file's
            // first entry. Example: a request for ch1.xhtml#s2 when the first entry for ch1.xhtml
            // is ch1.xhtml#s1 gives "s2", while a request for ch1.xhtml#s1 gives "".
            var toSkipFragmentFinal = treeItemDescendantsBase.Count > 1 ||
                (chapterItemTocItem != null && chapterItemTocItem.HrefValue == chapterIdParamAll) ? "" : toSkipFragment.Replace("#","");
                
            // The end bound is also dropped for multi-file chapters, because a fragment range only
            // applies inside one file.
            var toContinueFragmentFinal = treeItemDescendantsBase.Count > 1 ? "" : 
                !toContinueFragment.Any() ? "" : toContinueFragment.Replace("#", "");

            var searchResultsFromTitle = new List<SearchResultDto>();
            var searchResultsFromText = new List<SearchResultDto>();
            var searchResultsFromNotes = new List<SearchResultDto>();
            // A snapshot of the table of contents, used for the per-page title and fragment
            // lookups.
            List<TableOfContentTreeItem> bookTocItems = new List<TableOfContentTreeItem>(App.ActiveBookTOCList);
            
            // Fragment positions per file name, computed in the text pass and reused for notes
            // that belong to the same file.
            var chapterFragmentIndexesCache = new Dictionary<string, List<ChapterFragmentIndex_TreeItem_Pair>>();
            // Holds the pages loaded in the text pass; GetBookHtmlPage reads it first and appends
            // any page it has to fetch.
            var cachedPagesMain = new List<BookHtmlPage>();
            using (var db = new CALREVIODbContext())
            {

                // Single throws if the book id is not in the database.
                var book = db.Books.Single(x => x.BookId == bookId);

                //spine elements
                List<string> orderedChapters;
                List<string> nonLinearLinks;
                // orderedChapters keeps the reading order; nonLinearLinks holds the spine entries
                // marked linear="no".
                GetSpineElements(book, out orderedChapters, out nonLinearLinks);
                // The linear spine entries only; non-linear ones are removed.
                List<string> linearChapters = orderedChapters.Except(nonLinearLinks).ToList();

                //Links elements
                var linksInChapters = GetLinksInChapters(db, bookId, treeItemDescendantsBase, toSkipFragmentFinal, toContinueFragmentFinal);
                // Intersect compares whole strings, so a non-linear file is added only when an
                // anchor href equals its spine path exactly. Example: href "notes.xhtml" matches,
                // "notes.xhtml#n1" does not.
                var nonLinearLinksAndLinks = nonLinearLinks.Intersect(linksInChapters).Distinct().ToList();

                searchInTheseChapters = new List<string>(treeItemDescendantsBase);
                searchInTheseChapters.AddRange(nonLinearLinksAndLinks);

                // The query runs only when ToList is called. It leaves out the EPUB 3 navigation
                // file and tests the stored tag-free body, ignoring case through ToLower on both
                // sides.
                var unfilteredPages = db.BookHtmlPages.Where(i =>
                    i.BookId == bookId
                    && i.FileName != book.TableOfContentEpub30File
                    && i.BodyContentWithoutHtmlTags.ToLower().Contains(searchText.ToLower()));

                List<BookHtmlPage> pages;
                // More than one file means a multi-file chapter or added linked pages. A single
                // entry is the chapter file itself, which the else branch also matches; with an
                // empty list and a whole-book search, every page passes.
                if (searchInTheseChapters.Count > 1)
                {
                    pages = unfilteredPages.Where(i => 
                    searchInTheseChapters.Contains(i.FileName)).ToList();
                }
                else
                {
                    pages = unfilteredPages.Where(i => i.FileName == chapterIdParam || searchInWholeBool).ToList();
                }
                // Gives the notes pass the pages already loaded, so it can skip queries.
                cachedPagesMain.AddRange(pages);

                foreach (var page in pages)
                {
                    // An exception in any step for a page ends that page's processing. Results
                    // already added for it stay, and the loop goes on to the next page.
                    try
                    {
                        var pageContent = page.Content;
                        // This strong-free copy is the fallback for position lookups, because
                        // AllNodesWithtext parses the HTML with these tags removed.
                        pageContent = Regex.Replace(pageContent, @"<strong>", string.Empty);
                        pageContent = Regex.Replace(pageContent, @"</strong>", string.Empty);

                        IEnumerable<string> allNodesWithText;

                        //if page is in links chapters, then do not search using fragment(we want to search in all content)
                        if (nonLinearLinksAndLinks.Contains(page.FileName))
                        {
                            allNodesWithText = AllNodesWithtext(page.Content, searchText, "", "");
                        }
                        else
                        {
                            allNodesWithText = AllNodesWithtext(page.Content, searchText, toSkipFragmentFinal, toContinueFragmentFinal);
                        }
                        
                        // The page's entries are those whose href begins with its file name,
                        // either bare or with a fragment.
                        var pageTocItems = bookTocItems.Where(c => c.HrefValue.StartsWith(page.FileName));

                        var chapterTitleText = "";
                        if (pageTocItems.Count() > 0)
                        {
                            // The first entry's title is the chapter title when no breadcrumb
                            // applies.
                            chapterTitleText = pageTocItems.FirstOrDefault().Title;
                        }
                        else
                        {
                            // Pages with no entry take the text of their first heading-like
                            // element.
                            chapterTitleText = GetChapterName(page.Content);
                        }

                        var chapterFragmentIndexes = GetChapterFragmentIndexes(page.Content, pageTocItems);
                        // Only the first set computed for a file is kept; a file appears once per
                        // page query, so this set is the one reused for notes.
                        if (!chapterFragmentIndexesCache.ContainsKey(page.FileName))
                        {
                            chapterFragmentIndexesCache.Add(page.FileName, chapterFragmentIndexes);
                        }

                        // Decides whether this page's hits go to Results1Title or to Results2.
                        var isLinearChapter = linearChapters.Contains(page.FileName);

                        var offset = 0;
                        // Nodes come in document order. offset makes identical nodes resolve to
                        // successive positions instead of all to the first one.
                        foreach (var textToSearch in allNodesWithText)
                        {
                            // Looks in the raw content first, where the fragment positions were
                            // measured.
                            var indexOf_TextNode_InContent = page.Content.IndexOf(textToSearch, offset);
                            var indexOffsetStrongTag = 0;
                            if (indexOf_TextNode_InContent == -1)
                            {
                                // A node that crossed a <strong> element only appears word for
                                // word in the strong-free copy.
                                indexOf_TextNode_InContent = pageContent.IndexOf(textToSearch, offset);
                                if (indexOf_TextNode_InContent == -1)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Maps the strong-free position back to the raw content by
                                    // counting the tags in the raw prefix of the same length.
                                    // Example: position 100 with one <strong> and one </strong> in
                                    // that prefix gives 100 + 8 + 9 = 117.
                                    var subText = page.Content.Substring(0, indexOf_TextNode_InContent);
                                    var strongCount =
                                        Regex.Matches(Regex.Escape(subText), Regex.Escape("<strong>")).Count;
                                    var strongClosingCount =
                                        Regex.Matches(Regex.Escape(subText), Regex.Escape("</strong>")).Count;
                                    indexOffsetStrongTag = indexOf_TextNode_InContent +
                                                           @"<strong>".Length * strongCount +
                                                           @"</strong>".Length * strongClosingCount;

                                    // A mapped position past the end of the raw content is
                                    // dropped.
                                    if (indexOffsetStrongTag > page.Content.Length)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Offset moves past the unadjusted position, the one found in whichever
                            // string matched, so the next IndexOf starts after this node rather
                            // than from the mapped raw position.
                            offset = indexOf_TextNode_InContent + textToSearch.Length;
                            // The mapped raw position is what gets compared with the fragment
                            // positions, since both are measured in raw content.
                            if (indexOffsetStrongTag > 0)
                            {
                                indexOf_TextNode_InContent = indexOffsetStrongTag;
                            }
                            // The breadcrumb belongs to the last table-of-contents fragment that
                            // comes before this node.
                            var treeItemParentChildTitles = GetTreeItemParentChildTitles(chapterFragmentIndexes, indexOf_TextNode_InContent);
                            var fragment1 = GetFragment1And2(treeItemParentChildTitles, out string fragment2);

                            // Each non-overlapping occurrence inside the node gives its own
                            // result.
                            var indexes = AllIndexesOf(textToSearch, searchText);
                            foreach (var i in indexes)
                            {
                                // The highlight link points at the page's file name.
                                var surrandingTextWithSpan = SurrandingTextWithSpan(GetSurroundText(searchText.Length, i, textToSearch), searchText, page.FileName);
                                // A breadcrumb, when found, takes the place of the plain chapter
                                // title.
                                var cName = string.IsNullOrEmpty(treeItemParentChildTitles) ? chapterTitleText : treeItemParentChildTitles;
                                // Non-linear pages get an empty fragment list, so their results
                                // carry no header fragments.
                                SearchResultDto searchResultDto = new SearchResultDto()
                                {
                                    BookHtmlPageId = page.BookHtmlPageId,
                                    DisplayText = surrandingTextWithSpan,
                                    ChapterName = WebUtility.HtmlDecode(cName),
                                    Headers1And2Fragments =
                                        !isLinearChapter ? new List<string>() : new List<string>() { fragment1, fragment2 },
                                    FileName = page.FileName
                                };
                                if (isLinearChapter)
                                {
                                    searchResultsFromTitle.Add(searchResultDto); //adding to front of list
                                }
                                else
                                {
                                    searchResultsFromText.Add(searchResultDto); //adding to end of list
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }

                // Note matching ignores case the same way as the page query, using ToLower on the
                // note text.
                if (includeNotes)
                {
                    // Only the current user's notes count, and only those
                    // not removed or marked for deletion.
                    var unfilteredMarkings = db.Markings.Where(c =>
                        c.BookId == bookId &&
                        c.Type == (int)UserActivityType.Note &&
                        c.AccountId == App.CurrentUser.UserInfo.ID &&
                        c.SyncIsRemoved == false &&
                        c.IsMarkedForDeletion == false && c.Note.ToLower().Contains(searchText.ToLower()));

                    // A non-empty scope list restricts notes to those files. Otherwise
                    // chapterIdParam, now a bare file name or empty, selects one file or the whole
                    // book.
                    var notes = searchInTheseChapters.Any() ?  
                        unfilteredMarkings.Where(i => searchInTheseChapters.Contains(i.ChapterId)).ToList() : 
                        unfilteredMarkings.Where(c => c.ChapterId == chapterIdParam || string.IsNullOrEmpty(chapterIdParam)).ToList();
                    // Sorting happens only when notes were found; otherwise the list stays empty.
                    if (notes.Count() > 0)
                    {
                        foreach (var note in notes)
                        {
                            var chapterNameNote = "";

                            //chapter name title append first
                            if (linearChapters.Contains(note.ChapterId))
                            {
                                // Linear chapters use the chapter name stored with the note.
                                chapterNameNote = note.Chapter;
                            }
                            else
                            {
                                // Other pages fall back to the page's first heading, loaded
                                // through the shared page cache.
                                var chapterPage = GetBookHtmlPage(db, cachedPagesMain, bookId, note.ChapterId);
                                if (chapterPage != null)
                                {
                                    chapterNameNote = GetChapterName(chapterPage.Content);
                                }
                            }

                            var chapterFragmentIndexes1 = new List<ChapterFragmentIndex_TreeItem_Pair>();
                            // Reuses the fragment positions from the text pass when this file had
                            // a text hit.
                            if (chapterFragmentIndexesCache.ContainsKey(note.ChapterId))
                            {
                                chapterFragmentIndexes1 = chapterFragmentIndexesCache[note.ChapterId];
                            }
                            else
                            {
                                var page = GetBookHtmlPage(db, cachedPagesMain, bookId, note.ChapterId);

                                if (page != null)
                                {
                                    var treeItemsNotes = bookTocItems.Where(c => c.HrefValue.StartsWith(page.FileName));
                                    chapterFragmentIndexes1 = GetChapterFragmentIndexes(page.Content, treeItemsNotes);
                                }
                            }

                            // notePage is dereferenced below without a null check, so every note
                            // chapter must exist as a page. Any exception here escapes, since the
                            // note loop has no try/catch.
                            var notePage = GetBookHtmlPage(db, cachedPagesMain, bookId, note.ChapterId);

                            // The stored start index is the fallback position when the selection
                            // HTML can't be found in the page.
                            var indexOf_TextNode_InContent = note.CharIndexStart;
                            var noteContentIndex = notePage.Content.IndexOf(note.SelectionInnerHtml);
                            // The stored selection may carry data-mce-href attributes that the
                            // page content lacks, so the search is retried without them.
                            if (noteContentIndex == -1 && note.SelectionInnerHtml.IndexOf("data-mce-href") != -1)
                            {
                                var noteContent2 = RemoveDataMceHrefAttributes(note.SelectionInnerHtml);
                                noteContentIndex = notePage.Content.IndexOf(noteContent2);
                            }
                            if (noteContentIndex != -1)
                            {
                                indexOf_TextNode_InContent = noteContentIndex;
                            }
                            var treeItemParentChildTitles = GetTreeItemParentChildTitles(chapterFragmentIndexes1, indexOf_TextNode_InContent);
                            var fragment1From2 = GetFragment1And2(treeItemParentChildTitles, out string fragment2From2);

                            // Tags and &nbsp; are removed so that match positions and snippets
                            // refer to the note's visible text.
                            var noteWithoutHtmlTags = RemoveHtmlTags(note.Note);

                            var indexes = AllIndexesOf(noteWithoutHtmlTags, searchText);
                            foreach (var i in indexes)
                            {
                                // The link carries the note's SyncGuid as its id and the note's
                                // chapter file as its href.
                                var surrandingTextWithSpan = SurrandingTextWithSpanNotes(GetSurroundText(searchText.Length, i, noteWithoutHtmlTags), searchText, note.SyncGuid, note.ChapterId);
                                var cName = string.IsNullOrEmpty(treeItemParentChildTitles) ? chapterNameNote : treeItemParentChildTitles;
                                SearchResultDto searchResultDto = new SearchResultDto()
                                {
                                    DisplayText = surrandingTextWithSpan,
                                    ChapterName = WebUtility.HtmlDecode(cName),
                                    Headers1And2Fragments = new List<string>() { fragment1From2, fragment2From2 },
                                    FileName = note.ChapterId
                                };
                                searchResultsFromNotes.Add(searchResultDto);
                            }
                        }

                        // Linear chapters in spine order, then the non-linear ones.
                        List<string> linearThenNonLinearChapters = orderedChapters.Except(nonLinearLinks).ToList();
                        linearThenNonLinearChapters.AddRange(nonLinearLinks);

                        // The inner join drops notes whose file is not in the spine list. The rest
                        // are sorted by spine position and then by chapter name. Example: notes in
                        // files at positions 3 and 1 come out as 1, then 3.
                        searchResultsFromNotes = searchResultsFromNotes
                        .Join(//smalldataset "InnerJoin" bigdataset
                            linearThenNonLinearChapters,
                            note => note.FileName,
                            chapterId => chapterId,
                            (note, chapterId) => new { Note = note, Chapter = chapterId }
                        )
                            .OrderBy(x => linearThenNonLinearChapters.IndexOf(x.Chapter))
                            .ThenBy(x => x.Note.ChapterName)
                            .Select(x => x.Note)
                            .ToList();
                    }
                }
            }

            // searchInWholeBool in the output actually carries searchHasTextToSkip. It tells the
            // page script to skip text client-side.
            return JsonConvert.SerializeObject(new
            {
                Results1Title = searchResultsFromTitle,
                Results2 = searchResultsFromText,
                Results3Notes = searchResultsFromNotes,
                toSkipFragment = treeItemDescendantsBase.Count > 1 ||
                    (chapterItemTocItem != null && chapterItemTocItem.HrefValue == chapterIdParamAll) ? "" : toSkipFragment.Replace("#", ""),
                toContinueFragment = treeItemDescendantsBase.Count > 1 ? "" : toContinueFragment.Replace("#", ""),
                //we do not want to call js function if chapterIdParam is one chapter ONLY ("")
                searchInWholeBool = searchHasTextToSkip
            });
        }

        /// <summary>
        /// Returns about 50 chars before the match and the match plus 50 after, extended to the
        /// next space so words are not cut. Example: a match at 120 with length 5 starts at 70; it
        /// takes 105 chars to 175, then runs to the next space. A leading partial word is dropped
        /// when the start is not at 0 and a space comes before the match.
        /// </summary>
        private static string GetSurroundText(int searchTextLength, int indexOfSearchTextInTextNode, string textNode)
        {
            // The start is clamped at 0, so a match at index 20 starts the window at 0.
            var startIndex = indexOfSearchTextInTextNode - NumbersOfCharactersToSurroundSearhTextWith < 0
                ? 0
                : indexOfSearchTextInTextNode - NumbersOfCharactersToSurroundSearhTextWith;

            // The match length plus 50 characters before it and 50 after it.
            var length = searchTextLength + 100;
            var displayText = "";

            // Near the end the window takes the rest of the node and adds no ellipsis.
            if (startIndex + length > textNode.Length)
            {
                length = textNode.Length - startIndex;
                displayText = textNode.Substring(startIndex, length);
            }
            else
            {
                // The window grows to the next space after its planned end, so the last word is
                // not cut.
                var nextSpaceCharIndex = textNode.IndexOf(' ', startIndex + length);

                displayText = nextSpaceCharIndex == -1 ?
                    textNode.Substring(startIndex):
                    textNode.Substring(startIndex, nextSpaceCharIndex - startIndex);
                
                // The ellipsis is added only when a space was found after the window, which means
                // text follows.
                if(textNode.Length - startIndex > length && nextSpaceCharIndex != -1)
                {
                    displayText += "...";
                }
            }

            if (startIndex != 0)
            {
                var firstSpaceIndex = displayText.IndexOf(' ');
                // Only a space before the match can end the partial word, so the match is kept.
                if (firstSpaceIndex != -1 && firstSpaceIndex < indexOfSearchTextInTextNode - startIndex)
                {
                    // The cut keeps the space, so the snippet starts with a space before the first
                    // whole word.
                    displayText = displayText.Substring(firstSpaceIndex);
                }
            }

            return displayText;
        }


        /// <summary>
        /// Splits a breadcrumb such as "Part I -&gt; Chapter 2" on "-&gt;" and looks up each
        /// trimmed title as the first entry with that title anywhere in the table of contents. It
        /// returns the first title's fragment without '#' and gives the second through fragment2;
        /// each is empty if its entry is missing or has no fragment.
        /// </summary>
        private static string GetFragment1And2(string treeItemParentChildTitles, out string fragment2)
        {
            var fragment1 = "";
            fragment2 = "";
            var titles = treeItemParentChildTitles.Split(new string[] { "->" },
                StringSplitOptions.RemoveEmptyEntries);

            if (titles.Any())
            {
                var firstTocItem = App.ActiveBookTOCList.FirstOrDefault(i => i.Title == titles[0].Trim());
                if (firstTocItem != null && firstTocItem.HrefValue.IndexOf("#") != -1)
                {
                    fragment1 = firstTocItem.HrefValue.Substring(firstTocItem.HrefValue.IndexOf("#") + 1);
                }

                if (titles.Count() > 1)
                {
                    var secondTocItem = App.ActiveBookTOCList.FirstOrDefault(i => i.Title == titles[1].Trim());
                    if (secondTocItem != null && secondTocItem.HrefValue.IndexOf("#") != -1)
                    {
                        fragment2 = secondTocItem.HrefValue.Substring(secondTocItem.HrefValue.IndexOf("#") + 1);
                    }
                }
            }

            return fragment1;
        }

        private static string RemoveDataMceHrefAttributes(string htmlString)
        {
            // The lazy match ends at the first closing quote, so each attribute is removed
            // together with its value.
            return Regex.Replace(htmlString, " data\\-mce\\-href=\".*?\"",
                string.Empty);
        }

        /// <summary>
        /// Looks in the in-memory list first; a page fetched from the database is added to it, so
        /// repeated lookups for the same note file hit the list.
        /// </summary>
        private static BookHtmlPage GetBookHtmlPage(CALREVIODbContext db, List<BookHtmlPage> pagesCache, int bookId, string chapterId)
        {
            var page = pagesCache.FirstOrDefault(p => p.BookId == bookId && p.FileName == chapterId);
            if (page != null)
            {
                return page;
            }
            page = db.BookHtmlPages.FirstOrDefault(x => x.BookId == bookId && x.FileName == chapterId);
            if (page != null)
            {
                pagesCache.Add(page);
            }

            return page;
        }

        /// <summary>
        /// Collects href values from each chapter file, limited to the fragment range when one is
        /// given. The result decides which non-linear files join the search.
        /// </summary>
        private static List<string> GetLinksInChapters(CALREVIODbContext db, int bookId,
            List<string> descendantChaptersAndSelf, string chapterFragment, string nextChapterFragment)
        {
            var linksInChapters = new List<string>();

            foreach (var chapter in descendantChaptersAndSelf)
            {

                var pageToSelect = db.BookHtmlPages.FirstOrDefault(i =>
                    i.BookId == bookId
                    && i.FileName == chapter);

                if (pageToSelect != null)
                {
                    var contentHtmlDoc = new HtmlDocument();
                    contentHtmlDoc.LoadHtml(pageToSelect.Content);
                    string innerPath;
                    if (string.IsNullOrEmpty(chapterFragment))
                    {
                        // With no start fragment every anchor in the file counts.
                        innerPath = "//a";
                    }
                    else if (string.IsNullOrEmpty(nextChapterFragment))
                    {
                        // With only a start fragment, the anchors after the element with that id
                        // count.
                        innerPath = string.Format("//*[@id='{0}']/following::a", chapterFragment);
                    }
                    else
                    {
                        // With both fragments, the elements between the two ids count, anchors or
                        // not; only those that have an href are kept below.
                        innerPath = string.Format("//*[@id='{0}']/following::*[@id='{1}']/preceding::*[preceding::*[@id='{0}']]", chapterFragment, nextChapterFragment);
                    }
                    // SelectNodes returns null when nothing matches, which leaves this file with
                    // no links.
                    var elements = contentHtmlDoc.DocumentNode.SelectNodes(innerPath);
                    var linksInChapter = new List<string>();
                    if (elements != null)
                    {
                        linksInChapter = elements.Where(n => n.Attributes["href"] != null).Select(n => n.Attributes["href"].Value).ToList();
                        linksInChapters.AddRange(linksInChapter);
                    }
                }
            }

            return linksInChapters;
        }

        /// <summary>
        /// Walks the pairs in table-of-contents order and keeps the breadcrumb of the last entry
        /// whose fragment lies before the position. Example: fragments at 40 and 900 with a
        /// position of 500 give the first entry's breadcrumb.
        /// </summary>
        private static string GetTreeItemParentChildTitles(List<ChapterFragmentIndex_TreeItem_Pair> chapterFragmentIndexes,int indexOf_TextNode_InContent)
        {
            var parentChildTreeitemsTitles = "";
            foreach (var chapterFragmentIndexes_TreeItem_Pair in chapterFragmentIndexes.Where(i => i.TreeItem != null).ToList())
            {
                var chapterFragmentIndex = chapterFragmentIndexes_TreeItem_Pair.ChapterFragmentIndex;
                // A fragment missing from the content has index -1, so it counts as before any
                // position.
                if (indexOf_TextNode_InContent > chapterFragmentIndex)
                {
                    var correctTreeItem = chapterFragmentIndexes_TreeItem_Pair.TreeItem;
                    var treeItemsTitles = new List<string>() { correctTreeItem.Title };
                    var parent = correctTreeItem.Parent;
                    while (parent != null)
                    {
                        treeItemsTitles.Add(parent.Title);
                        parent = parent.Parent;
                    }

                    // Parents were added after the child, so reversing gives root-first order,
                    // such as "Part I -> Chapter 2".
                    treeItemsTitles.Reverse();
                    parentChildTreeitemsTitles = string.Join(" -> ", treeItemsTitles.ToArray());
                }
            }

            return parentChildTreeitemsTitles;
        }

        /// <summary>
        /// Pairs each table-of-contents entry with the position of its fragment in the raw page,
        /// keeping the order the entries came in.
        /// </summary>
        private static List<ChapterFragmentIndex_TreeItem_Pair> GetChapterFragmentIndexes(string pageContent, IEnumerable<TableOfContentTreeItem> treeItems)
        {
            var chapterFragmentIndexes = new List<ChapterFragmentIndex_TreeItem_Pair>();

            foreach (var treeItem in treeItems)
            {
                if (treeItem.HrefValue.IndexOf("#") != -1)
                {
                    var fragment = treeItem.HrefValue.Substring(treeItem.HrefValue.IndexOf("#") + 1);
                    // Looks for the fragment wrapped in double quotes, such as "s2", which finds
                    // an attribute value like id="s2"; the index is that of the opening quote.
                    var chapterFragmentIndex = pageContent.IndexOf(@"""" + fragment + @""""); //indexOf fragment
                    chapterFragmentIndexes.Add(new ChapterFragmentIndex_TreeItem_Pair(chapterFragmentIndex, treeItem));
                }
                else
                {
                    // Entries without a fragment get a null item, which
                    // GetTreeItemParentChildTitles skips.
                    chapterFragmentIndexes.Add(new ChapterFragmentIndex_TreeItem_Pair(0, null));
                }
            }

            return chapterFragmentIndexes;
        }

        /// <summary>
        /// Tries a heading-like match on one line first, then h1, h2 and h3 matches that may span
        /// lines; the first non-empty text wins.
        /// </summary>
        private static string GetChapterName(string pageContent)
        {
            // The pattern is greedy, so on a line with several heading tags it runs to the last
            // closing tag.
            var chapterName = GetChapterNameByRegex(pageContent, @"(<h.*>.*</h.*>)");
            if (string.IsNullOrEmpty(chapterName))
            {
                chapterName = GetChapterNameByRegex(pageContent, @"(<h1.*>(?:.|\n)*<\/h1>)");
                if (string.IsNullOrEmpty(chapterName))
                {
                    chapterName = GetChapterNameByRegex(pageContent, @"(<h2.*>(?:.|\n)*<\/h2>)");
                    if (string.IsNullOrEmpty(chapterName))
                    {
                        chapterName = GetChapterNameByRegex(pageContent, @"(<h3.*>(?:.|\n)*<\/h3>)");
                    }
                }
            }
            return chapterName;
        }

        /// <summary>
        /// Matching ignores case; the matched HTML has its tags removed, and an empty string comes
        /// back when nothing matches.
        /// </summary>
        private static string GetChapterNameByRegex(string pageContent, string regexString)
        {
            var chapter = "";

            var regex = new Regex(regexString, RegexOptions.IgnoreCase);
            var match = regex.Match(pageContent).Value;
            if (!string.IsNullOrEmpty(match))
            {
                chapter = StripHTML(match);
            }

            return chapter;
        }

        private static string StripHTML(string input)
        {
            // The lazy pattern removes each tag on its own and leaves the text between tags.
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        /// <summary>
        /// Starts with the chapter file, then adds the files of children, grandchildren and
        /// great-grandchildren in table-of-contents order, each file once. Deeper levels are not
        /// visited, and Single throws unless exactly one entry has the file plus fragment.
        /// </summary>
        private static List<string> GetDescendantsOfChapterAndSelf(string chapterIdParam, string urlFragment)
        {
            var treeItemDescendants = new List<string>() { chapterIdParam };
            var chapterAndSubChapters = App.ActiveBookTOCList.Where(i => i.HrefValue == chapterIdParam + urlFragment).Single();

            if (chapterAndSubChapters.HasChildren)
            {
                foreach (var child1TocTreeItem in chapterAndSubChapters.Children)
                {
                    // Children whose href starts with the chapter file are sections of the same
                    // file and add nothing new.
                    if (!child1TocTreeItem.HrefValue.StartsWith(chapterIdParam) &&
                        !treeItemDescendants
                            .Contains(child1TocTreeItem.HrefValue.RemoveUrlFragment()))
                    {
                        treeItemDescendants.Add(child1TocTreeItem.HrefValue.RemoveUrlFragment());
                    }

                    if (child1TocTreeItem.HasChildren)
                    {
                        foreach (var child2TocTreeItem in child1TocTreeItem.Children)
                        {
                            if (!child2TocTreeItem.HrefValue.StartsWith(chapterIdParam) &&
                                !treeItemDescendants
                                    .Contains(child2TocTreeItem.HrefValue.RemoveUrlFragment()))
                            {
                                treeItemDescendants.Add(child2TocTreeItem.HrefValue.RemoveUrlFragment());
                            }

                            if (child2TocTreeItem.HasChildren)
                            {
                                foreach (var child3TocTreeItem in child2TocTreeItem.Children)
                                {
                                    if (!child3TocTreeItem.HrefValue.StartsWith(chapterIdParam) &&
                                        !treeItemDescendants
                                            .Contains(child3TocTreeItem.HrefValue.RemoveUrlFragment()))
                                    {
                                        treeItemDescendants.Add(child3TocTreeItem.HrefValue.RemoveUrlFragment());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return treeItemDescendants;
        }

        /// <summary>
        /// Wraps the first case-insensitive occurrence of the search text in a highlight span with
        /// a link to the page. The text before and after it is encoded separately.
        /// </summary>
        private static string SurrandingTextWithSpan(string surrandingText, string originalText, string href)
        {
            var indexOf = surrandingText.IndexOf(originalText, StringComparison.InvariantCultureIgnoreCase);
            var endIndexOf = indexOf + originalText.Length;

            return EncodeDisplayText(surrandingText.Substring(0, indexOf))
                + @"<span class='searchindicator'><a href='" + WebUtility.HtmlEncode(href) + @"'>"
                + EncodeDisplayText(surrandingText.Substring(indexOf, originalText.Length))
                + @"</a></span>"
                + EncodeDisplayText(surrandingText.Substring(endIndexOf));
        }

        private static string EncodeDisplayText(string text)
        {
            // Decoding first prevents double encoding: "&amp;" becomes "&" and then "&amp;" again,
            // while a bare "<" becomes "&lt;".
            return WebUtility.HtmlEncode(WebUtility.HtmlDecode(text));
        }

        /// <summary>
        /// Same layout as SurrandingTextWithSpan, except that the link also carries note classes
        /// and the note's id.
        /// </summary>
        private static string SurrandingTextWithSpanNotes(string surrandingText, string originalText, Guid id, string href)
        {
            var indexOf = surrandingText.IndexOf(originalText, StringComparison.InvariantCultureIgnoreCase);
            var endIndexOf = indexOf + originalText.Length;

            return EncodeDisplayText(surrandingText.Substring(0, indexOf))
                + @"<span class='searchindicator notesLink'><a class='notesLink zenrator-active-toc-link' id ='"+ id + @"' href='" + WebUtility.HtmlEncode(href) + @"'>"
                + EncodeDisplayText(surrandingText.Substring(indexOf, originalText.Length))
                + @"</a></span>"
                + EncodeDisplayText(surrandingText.Substring(endIndexOf));
        }

        /// <summary>
        /// Returns the text of each text node whose HTML contains the value, ignoring case. The
        /// nodes come from the body or from the fragment range given.
        /// </summary>
        private static IEnumerable<string> AllNodesWithtext(string str, string value, string chapterUrlFragment, string nextChapterUrlFragment)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("the string to find may not be empty", @"value");

            // Removing strong tags before parsing merges text that was split around bold runs, so
            // a phrase that crosses the bold still matches as one node.
            str = Regex.Replace(str, @"<strong>", string.Empty);
            str = Regex.Replace(str, @"</strong>", string.Empty);

            var contentHtmlDoc = new HtmlDocument();
            contentHtmlDoc.LoadHtml(str);
            string innerPath;
            if (string.IsNullOrEmpty(chapterUrlFragment))
            {
                // With no start fragment, every text node in the body is searched.
                innerPath = "//body//text()";
            }
            else if (string.IsNullOrEmpty(nextChapterUrlFragment))
            {
                // With only a start fragment, the text in the siblings after the id element is
                // searched.
                innerPath = string.Format("//*[@id='{0}']/following-sibling::*//text()", chapterUrlFragment);
            }
            else
            {
                // With both fragments, the text in the siblings between the two id elements is
                // searched.
                innerPath = string.Format("//*[@id='{0}']/following-sibling::*[@id='{1}']/preceding-sibling::*[preceding-sibling::*[@id='{0}']]//text()", chapterUrlFragment, nextChapterUrlFragment);
            }
            var elements = contentHtmlDoc.DocumentNode.SelectNodes(innerPath);
            var textNodes = new List<string>();
            if (elements != null)
            {
                textNodes = elements.Where(x => x.InnerHtml.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) != -1).Select(x => x.InnerText).ToList();
            }
            return textNodes;
        }

        /// <summary>
        /// Finds non-overlapping case-insensitive positions; searching "aaaa" for "aa" gives 0 and
        /// 2, and an empty value gives none.
        /// </summary>
        private static List<int> AllIndexesOf(string str, string value)
        {
            var indexes = new List<int>();
            if (string.IsNullOrEmpty(value))
            {
                return indexes;
            }
            var offset = 0;
            while (str.IndexOf(value, offset, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                var index = str.IndexOf(value, offset, StringComparison.InvariantCultureIgnoreCase);
                indexes.Add(index);
                offset = index + value.Length;
            }

            return indexes;
        }

        /// <summary>
        /// Reads the spine in order and turns each itemref into its manifest href, URL-decoded.
        /// Spine entries with no matching manifest item are skipped.
        /// </summary>
        private static void GetSpineElements(Book book, out List<string> orderedChapters, out List<string> nonLinearLinks)
        {
            var manifest = XDocument.Parse(book.ManifestElementContent);
            var spine = XDocument.Parse(book.SpineContent);

            // The default namespace of the spine's root is also used for the manifest lookup.
            XNamespace ns = spine.Elements().First().Attribute("xmlns") != null ? spine.Elements().First().Attribute("xmlns").Value : XNamespace.None;
            orderedChapters = new List<string>();
            nonLinearLinks = new List<string>();
            foreach (var spineElement in spine.Elements(ns + "spine").Elements())
            {
                var manifestRecord =
                        manifest.Elements(ns + "manifest").Elements().FirstOrDefault(e => e.Attribute("id").Value == spineElement.Attribute("idref").Value);
                if (manifestRecord != null)
                {
                    var href = HttpUtility.UrlDecode(manifestRecord.Attribute("href").Value);
                    orderedChapters.Add(href);
                    // Only an explicit linear="no" marks a spine entry as non-linear; a missing
                    // attribute counts as linear.
                    if (spineElement.Attribute("linear") != null && spineElement.Attribute("linear").Value == "no")
                    {
                        nonLinearLinks.Add(href);
                    }
                }
            }
        }

        private static string RemoveHtmlTags(string htmltext)
        {
            // Removes tags and literal &nbsp; entities, then trims the result.
            return System.Text.RegularExpressions.Regex.Replace(htmltext, "<[^>]+>|&nbsp;", "").Trim();
        }
    }
}
