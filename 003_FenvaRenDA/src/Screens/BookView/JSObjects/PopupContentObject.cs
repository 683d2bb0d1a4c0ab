/*
 * Builds what a popup view shows for one book file. It looks up the active book and the matching
 * HTML page in the database, rewrites image and video sources to files on disk, and merges the
 * page's linked stylesheets from stored stylesheet rows into one inline style block. The result is
 * returned as JSON for the page script. Image files take a short path that returns only an img
 * tag. The class reads App.ActiveBookId, App.SearchText and App.CurrentUser, writes App.FilePath,
 * and publishes a script flag and sidebar events through the event aggregator.
 */
using Caliburn.Micro;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using FenvaRen.DA.Events;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class PopupContentObject
    {
        private string BooksDirectoryRelative
        {
            get
            {
                return "/Books";
            }
        }

        /// <summary>
        /// Root folder for unpacked books, under roaming application data, with a fixed suffix
        /// appended to the folder name. Every on-disk path built below starts here and then adds
        /// the book id.
        /// </summary>
        private string BooksDirectoryFull
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                       + "\\ePubReader\\Books" + ".{2559a1f2-21d7-11d4-bdaf-00c04f60b9f0}";
            }
        }

        public string FileName { get; set; }
        public SearchData SearchData { get; set; }
        public Guid InstanceId { get; set; }
        public string InstanceIdAsString { get { return InstanceId.ToString(); } }

        private readonly IEventAggregator _eventAggregator;

        public PopupContentObject(IEventAggregator eventAggregator, string fileName, Guid instanceId, SearchData searchData)
        {
            _eventAggregator = eventAggregator;
            FileName = fileName;
            this.InstanceId = instanceId;
            this.SearchData = searchData;
        }

        /// <summary>
        /// Publishes for the instanceId argument, not for this object's InstanceId.
        /// </summary>
        public void UpdateSidebar(SidebarType type, string fileName, string instanceId)
        {
            _eventAggregator.PublishOnUIThread(new SidebarEvent(instanceId) { FileName = fileName, Type = type });
        }

        public string GetChapterDataForPopUpView()
        {
            using var db = new CALREVIODbContext();
            // SingleOrDefault throws if more than one row matches, so a book id and file name are
            // expected to identify one page.
            var book = db.Books.SingleOrDefault(i => i.BookId == App.ActiveBookId);
            var bookHtmlPage = db.BookHtmlPages.SingleOrDefault(i => i.BookId == App.ActiveBookId && i.FileName == this.FileName);
            // Fallback lookup: a stored name such as "Text/ch1.xhtml" with RelativePathFromOpfFile
            // "Text" matches a request for "ch1.xhtml".
            if (bookHtmlPage == null)
            {
                // maybe FileName requested is only file without folder and relative path
                bookHtmlPage = db.BookHtmlPages.SingleOrDefault(i => i.BookId == App.ActiveBookId && i.FileName == i.RelativePathFromOpfFile + "/" + this.FileName);
            }

            var htmlContent = bookHtmlPage.Content;
            var fileNameNoExt = Path.GetFileNameWithoutExtension(this.FileName);
            var fileExt = Path.GetExtension(this.FileName);
            // Contains uses exact string equality here, so ".JPG" or ".PNG" is not treated as an
            // image.
            var isImageFile = (new[] { ".jpeg", ".jpg", ".png", ".gif" }.Contains(fileExt));
            
            if (isImageFile)
            {
                // ContentOpfPath is joined directly to FileName, so it must already end in a
                // separator. For example, "OEBPS/" + "img/c.jpg" gives
                // ...\{bookId}\OEBPS/img/c.jpg.
                string imageSrc = BooksDirectoryFull + "\\" + App.ActiveBookId + "\\" + book.ContentOpfPath + this.FileName;
                string imageValue = string.Format("<img src='{0}'/>", imageSrc);
                // Marked markings are only flushed on this image path. The HTML path below never
                // calls it.
                DeleteMarkedMarkings();
                return JsonConvert.SerializeObject(new { htmlContent = imageValue, cssContent = fileNameNoExt, chapterTitle = bookHtmlPage.FileName });
            }

            // Image sources are rewritten on the raw text before parsing, so the DOM built below
            // already holds the local paths.
            htmlContent = this.ReplaceSrcAttributes(htmlContent, App.ActiveBookId, book.ContentOpfPath, bookHtmlPage.RelativePathFromOpfFile);

            // this allows to have <option></option> empty tag otherwise it breaks FeedBackEngine !!!
            HtmlAgilityPack.HtmlNode.ElementsFlags.Remove("option");

            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(htmlContent);

            //working with stylesheets
            string pathToFile = "";
            // The folder prefix keeps its trailing slash: "Text/ch1.xhtml" gives "Text/", and a
            // name without "/" gives "".
            if (bookHtmlPage.FileName.Contains("/"))
            {
                pathToFile = bookHtmlPage.FileName.Substring(0, (bookHtmlPage.FileName.LastIndexOf("/", StringComparison.InvariantCulture) + 1));
            }

            // Only link elements whose type is exactly "text/css" are collected. Stylesheet links
            // without a type attribute stay in the page and are not merged.
            var styleNodes = htmlDoc.DocumentNode.Descendants().Where(n => n.Name == "link" 
                    && n.Attributes.Contains("type") && n.GetAttributeValue("type", "") == "text/css").ToList();
            // CSS is read from the href values before the nodes are removed, because the removal
            // detaches the very nodes it reads.
            var cssContent = this.GetCssContent(styleNodes, pathToFile);
            //remove links to stylesheets
            foreach (var styleNode in styleNodes)
            {
                styleNode.Remove();
            }

            // Media paths are resolved relative to the page's own folder, for example "OEBPS/" +
            // "Text" becomes "OEBPS/Text".
            this.ModifyAudioVideoSrcAttribute(htmlDoc, book.ContentOpfPath + bookHtmlPage.RelativePathFromOpfFile);

            // Taken after all DOM edits. The title lookup below only reads the tree.
            htmlContent = htmlDoc.DocumentNode.OuterHtml;

            var h1TagContainer = htmlDoc.DocumentNode.SelectNodes("//body");
            var chapterTitle = "";
            if (h1TagContainer != null)
            {
                // A path that starts with // searches the whole document, not only the body. The
                // title is therefore the inner text of the first h1–h4 in document order, or ""
                // when there is none.
                var h1Tag = h1TagContainer.First().SelectNodes("//h1 | //h2 | //h3 | //h4");
                if (h1Tag != null)
                {
                    chapterTitle = h1Tag.First().InnerText;
                }
            }

            // ePub3 binding requires to invoke init(), otherwise the popup does not show any markings
            if (htmlContent.Contains("onload=\"init();\"") || htmlContent.Contains("onload=\"init()\""))
            {
                // String Replace inserts the delayed init call before every "</body>" in the text.
                // The 500 ms delay runs init after the popup has loaded the content.
                htmlContent = htmlContent.Replace("</body>", "<script>(function(){setTimeout(init,500);}());</script></body>");
            }

            // Checked on the parsed tree, which does not include the init script just added to the
            // string. Only scripts in the book's own page count.
            bool isScriptsValid = htmlDoc.DocumentNode.Descendants().Any(n => n.Name == "script");
            if (isScriptsValid)
            {
                // Points at the page's folder on disk as a file URI while scripts are present, and
                // is cleared otherwise, so a value left by an earlier page does not carry over.
                App.FilePath = "file:///" + BooksDirectoryFull + "/" + App.ActiveBookId.ToString() + "/" + book.ContentOpfPath + bookHtmlPage.RelativePathFromOpfFile;
            }
            else if (App.FilePath != null)
            {
                App.FilePath = null;
            }

            // The bare bool is the published message, so only handlers subscribed to bool receive
            // it.
            _eventAggregator.PublishOnUIThread(isScriptsValid);

            return JsonConvert.SerializeObject(new
            {
                htmlContent = htmlContent,
                cssContent = cssContent,
                isScriptsValid = isScriptsValid,
                chapterTitle = chapterTitle,
                fileName = bookHtmlPage.FileName,
                searchText = App.SearchText,
                searchData = this.SearchData
            });
        }

        /// <summary>
        /// For the current user and active book, turns every marking flagged for deletion into a
        /// sync removal with a fresh UTC timestamp. All changes are saved in one SaveChanges call,
        /// and with no flagged rows nothing is written.
        /// </summary>
        public void DeleteMarkedMarkings()
        {
            using (CALREVIODbContext context = new CALREVIODbContext())
            {
                var markingsMarkedForDeletion = context.Markings.Where(m => m.IsMarkedForDeletion && m.AccountId == App.CurrentUser.UserInfo.ID && m.BookId == App.ActiveBookId).ToList();
                foreach (var marking in markingsMarkedForDeletion)
                {
                    marking.IsMarkedForDeletion = false;
                    marking.SyncIsRemoved = true;
                    marking.Timestamp = DateTime.UtcNow;
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Only video elements are handled. If the video's own src has an extension listed in
        /// App.AudioVideoFileExtensionsToConvert, that src is rewritten. Otherwise, including when
        /// the src has another extension, each nested source element with a listed extension is
        /// rewritten instead. EndsWith here is case-sensitive.
        /// </summary>
        private void ModifyAudioVideoSrcAttribute(HtmlAgilityPack.HtmlDocument htmlDoc, string pathFromBookIdToFile)
        {
            var videoNodes = htmlDoc.DocumentNode.Descendants().Where(n => n.Name == "video");
            foreach (var videoNode in videoNodes)
            {
                //if src is specified in video tag use it
                if(videoNode.Attributes.Contains("src") && App.AudioVideoFileExtensionsToConvert.Any(fileExt => videoNode.GetAttributeValue("src", "").EndsWith(fileExt)))
                {
                    SetOggSrcValue(videoNode, pathFromBookIdToFile);
                }
                else if(videoNode.Descendants().Any(n => n.Name == "source"))//if src is not specified in video tag use source item
                {
                    var sourceNodes = videoNode.Descendants().Where(n => n.Name == "source");
                    foreach (var sourceNode in sourceNodes)
                    {
                        if(sourceNode.Attributes.Contains("src") && App.AudioVideoFileExtensionsToConvert.Any(fileExt => sourceNode.GetAttributeValue("src", "").EndsWith(fileExt)))
                        {
                            SetOggSrcValue(sourceNode, pathFromBookIdToFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the extension for .ogg and makes the path absolute. For example, "media/clip.mp4"
        /// with path "OEBPS/Text" and book 5 becomes
        /// {BooksDirectoryFull}/5/OEBPS/Text/media/clip.ogg. Replace changes every occurrence of
        /// the extension text in the value, not only the last one.
        /// </summary>
        private void SetOggSrcValue(HtmlNode videoNode, string pathFromBookIdToFile)
        {
            var srcAttribute = videoNode.Attributes.FirstOrDefault(i => i.Name == "src");
            var fileExtension = Path.GetExtension(srcAttribute.Value);
            var correctSrcValue = BooksDirectoryFull + "/" + App.ActiveBookId + "/" + pathFromBookIdToFile + "/"
                                        + srcAttribute.Value.Replace(fileExtension, ".ogg");

            srcAttribute.Value = correctSrcValue;
        }

        private string GetCssContent(List<HtmlNode> styleNodes, string folderPathToFile)
        {
            // Links without href are skipped. The order of the remaining links is kept in the
            // merged CSS.
            IEnumerable<string> cssDownloadPath = styleNodes.Where(i => i.Attributes["href"] != null).Select(i => i.Attributes["href"].Value).ToList();
            return GetCssContent(cssDownloadPath, folderPathToFile, App.ActiveBookId);
        }

        private string ReplaceSrcAttributes(string html, int bookId, string contentOpfPath, string relativePathFromOpfFile)
        {
            return EmbedImages(html, bookId, contentOpfPath, relativePathFromOpfFile);
        }

        /// <summary>
        /// Matches any tag with a src attribute in single or double quotes and splits it into
        /// prefix (up to the opening quote), src and suffix (closing quote to "&gt;"). The src
        /// value cannot contain a quote, and each match is rebuilt by SrcEvaluator.
        /// </summary>
        private string EmbedImages(string html, int bookId, string contentOpfPath, string relativePathFromOpfFile)
        {
            string pattern = @"(?<prefix><\w+[^>]*?src\s*=\s*(""|'))(?<src>[^""']+)(?<suffix>(""|')[^>]*>)";
            return Regex.Replace(html, pattern, match => SrcEvaluator(match, bookId, contentOpfPath, relativePathFromOpfFile), EpubReaderUtils.REO_ci);
        }

        /// <summary>
        /// Replaces each video element in the text with an iframe that points into the book's
        /// videos/ folder. Because it searches the string for each node's OuterHtml, a video is
        /// only replaced when its serialized form matches the source text exactly.
        /// </summary>
        private string EmbedVideos(string html, int bookId, string contentOpfPath)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            var vedeoTagsContainer = htmlDoc.DocumentNode.SelectNodes("//video");
            if (vedeoTagsContainer != null)
            {
                const string videoTempate = "<iframe  width='620px' height='520px' src='{0}'>";
                foreach (var videoNode in vedeoTagsContainer)
                {
                    var srcValue = videoNode.GetAttributeValue("src", "");
                    //to overcome bug with empty tag <video .... /> is not recognized if it is not empty
                    html = html.Replace(@"<video  ", "<video ").Replace(videoNode.OuterHtml,
                        string.Format(videoTempate,
                        BooksDirectoryFull + "/" + bookId + "/" + contentOpfPath + "videos/" + srcValue));
                }
            }

            return html;
        }

        /// <summary>
        /// Resolves each href to a stored stylesheet row in three stages, from most to least
        /// specific. Hrefs with no matching row add nothing.
        /// </summary>
        private string GetCssContent(IEnumerable<string> styleNodesHref, string folderPathToFile, int bookId)
        {
            var content = "";

            var cssContents = new List<BookStyleSheet>();
            using var db = new CALREVIODbContext();
            foreach (var href in styleNodesHref)
            {
                //some of style sheets href has it's title value without ../
                //so first try to locate sheet and if it fails and still contains ../ remove it
                var sheet = db.BookStyleSheets.SingleOrDefault(i => i.BookId == bookId
                                                                    && (i.Title == folderPathToFile + href
                                                                        || i.Title == folderPathToFile + href.Replace("..", "")
                                                                        || i.Title == folderPathToFile + href.Replace("../", "")));
                if (sheet == null && href.Contains("../"))
                {
                    //this is not best approach but it matches most cases on help file - it should be also allowed searching in full folder Path (Style/Style.css etc)
                    string newHref = href.Replace("../", "");
                    var newFolderPathToFile = folderPathToFile;
                    if (newFolderPathToFile.LastIndexOf("/") > 0
                        && newFolderPathToFile.LastIndexOf("/") == newFolderPathToFile.Length - 1)
                    {
                        //remove last '/'
                        newFolderPathToFile = newFolderPathToFile.Substring(0, newFolderPathToFile.Length - 1);
                        //remove last folder name
                        if (newFolderPathToFile.LastIndexOf("/") > 0)
                        {
                            newFolderPathToFile = newFolderPathToFile.Substring(0, newFolderPathToFile.LastIndexOf("/"));
                        }
                        newFolderPathToFile += "/";
                    }
                    sheet = db.BookStyleSheets.SingleOrDefault(i => i.BookId == bookId
                                                               && i.Title == newFolderPathToFile + newHref);
                }
                if (sheet == null)
                {
                    // Last resort: match the href alone, ignoring the page's folder.
                    sheet = db.BookStyleSheets.SingleOrDefault(i => i.BookId == bookId
                                                                    && (i.Title == href
                                                                        || i.Title == href.Replace("..", "")
                                                                        || i.Title == href.Replace("../", "")));
                }
                if (sheet != null)
                {
                    cssContents.Add(sheet);
                }
            }
            foreach (var cssContent in cssContents)
            {
                // ModifiedContent wins when it is non-empty. Sheets are joined with no separator,
                // in link order.
                content += (string.IsNullOrEmpty(cssContent.ModifiedContent) ? cssContent.OriginalContent : cssContent.ModifiedContent);
            }

            content = string.Format("<style type=\"text/css\">{0}</style>", content);
            // Rules written against the #zenrator-book-content id are retargeted to the element
            // with id popupContent. With no sheets found, an empty style element is still
            // returned.
            content = content.Replace("#zenrator-book-content", "#popupContent");

            return content;
        }

        /// <summary>
        /// Only tags whose prefix contains "img" after the first character get a new source; every
        /// other match is returned unchanged. Every "../" is stripped first, so "../Images/a.png"
        /// is looked for as "Images/a.png", first directly under the OPF folder and then under the
        /// page's own folder.
        /// </summary>
        private string SrcEvaluator(Match match, int bookId, string contentOpfPath, string relativePathFromOpfFile)
        {
            string srcValue = match.Groups["src"].Value;
            srcValue = srcValue.Replace("../", "");
            string prefixValue = match.Groups["prefix"].Value;
            if (prefixValue.IndexOf("img") > 0)
            {
                string suffixValue = match.Groups["suffix"].Value;

                var xHtmlFullPath1 = bookId + "/" + contentOpfPath + srcValue;
                if (File.Exists(Path.Combine(BooksDirectoryFull, xHtmlFullPath1)))
                {
                    return prefixValue + Path.Combine(BooksDirectoryFull, xHtmlFullPath1) + suffixValue;
                }

                var xHtmlFullPath = bookId + "/" + contentOpfPath + relativePathFromOpfFile + "/" + srcValue;
                if (File.Exists(Path.Combine(BooksDirectoryFull, xHtmlFullPath)))
                {
                    return prefixValue + BooksDirectoryFull + "/" + bookId + "/" + contentOpfPath + relativePathFromOpfFile + "/" + srcValue + suffixValue;
                }
                //else try to find the file
                var fileName = Path.GetFileName(srcValue);
                // If neither path exists, the book's OPF folder is searched recursively by file
                // name alone.
                var filePathsMatched = Directory.GetFiles(BooksDirectoryFull + "/" + bookId + "/" + contentOpfPath, fileName, SearchOption.AllDirectories);
                if (filePathsMatched.Length == 1)
                {
                    var filePath = filePathsMatched[0].Replace("\\", "/");
                    // A single hit is used as is, with forward slashes and a leading "/". For
                    // example, a full path C:\x\a.png becomes /C:/x/a.png.
                    return prefixValue + "/" + filePath + suffixValue;
                }
                else
                {
                    // With several hits, the first whose path ends with the stripped src wins.
                    // With no hits, or none ending that way, the original tag text, including its
                    // "../", is returned.
                    var selectedPath = filePathsMatched.FirstOrDefault(path => path.Replace("\\", "/").EndsWith(srcValue));
                    if (!string.IsNullOrEmpty(selectedPath))
                    {
                        var filePath = selectedPath.Replace(@"/", @"\").Replace(@"\", @"/");
                        //at the end suffix value is added which already contains quotation ( "" )
                        return prefixValue + "/" + filePath + suffixValue;
                    }
                }
            }

            return match.Value;
        }
    }
}
