/*
 * Serves the book view's script with reading data for the active book, and takes actions back from
 * it. Details builds the table of contents, spine order and last reading position from the
 * database. GetSpineElements supplies the chapter lists that Details serializes to JSON. Other
 * methods read or update shared App state, save sidebar widths to the logged-in account, export a
 * PDF, or relay undo/redo availability to the UI thread.
 */
using AutoMapper;
using Caliburn.Micro;
using CefSharp.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using FenvaRen.DA.DataClasses;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.Core.MainCommon.API.Objects;
using HtmlAgilityPack;
using FenvaRen.DA.Events;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Helpers;
using System.Windows.Threading;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class MainObject
    {
        /// <summary>
        /// Each database read is keyed by App.ActiveBookId, so that value must be set before the
        /// call.
        /// </summary>
        public BookDetailsModel Details()
        {
           var res = new BookDetailsModel();
            bool useEpub30Navigation = false;

            using (var dbContext = new CALREVIODbContext())
            {
                var book = dbContext.Books.FirstOrDefault(i => i.BookId == App.ActiveBookId);
                res.PageView = (int)PageView.Wide;
                res.Title = book.Title;
                if (!string.IsNullOrEmpty(book.TableOfContentEpub30File))
                {
                    // EPUB 3 navigation is used only when the nav file named by the book is stored
                    // as a page; otherwise the stored HTML table of contents is used.
                    BookHtmlPage navPage = dbContext.BookHtmlPages.SingleOrDefault(i => i.BookId == App.ActiveBookId && i.FileName == book.TableOfContentEpub30File);
                    useEpub30Navigation = (navPage != null);

                    if (useEpub30Navigation)
                    {
                        var doc = XDocument.Parse(navPage.Content);
                        // The epub prefix's namespace comes from the root's xmlns:epub
                        // declaration, so toc detection works whatever URI the file declares.
                        var epubXNamespace = (XNamespace)doc.Root
                            .Attribute(XNamespace.Xmlns + "epub")
                            .Value;

                        // Takes the first element in document order whose epub:type is "toc";
                        // other nav elements, such as landmarks, are passed over.
                        var navElement = doc.Descendants().FirstOrDefault(e =>
                            e.Attribute(epubXNamespace + "type") != null &&
                            e.Attribute(epubXNamespace + "type").Value == "toc");

                        // Remove the 'hidden' attribute from the toc nav element if it exists
                        if (navElement != null)
                        {
                            var hiddenAttribute = navElement.Attribute("hidden");
                            if (hiddenAttribute != null)
                            {
                                hiddenAttribute.Remove();
                            }
                        }

                        string tocContent;
                        if (navElement != null)
                        {
                            // Only the toc element's markup is sent, not the rest of the nav page.
                            tocContent = navElement.ToString();
                        }
                        else
                        {
                            // Changes HtmlAgilityPack's process-wide flags for option elements, so
                            // every later parse in the process is affected too, not just this one.
                            HtmlNode.ElementsFlags.Remove("option");

                            var htmlDoc = new HtmlDocument();
                            htmlDoc.LoadHtml(navPage.Content);

                            // ToList takes a snapshot first, so removing nodes doesn't alter the
                            // sequence being enumerated.
                            foreach (var node in htmlDoc.DocumentNode.Descendants()
                                .Where(n => n.Name == "link" && n.Attributes.Contains("type") && n.GetAttributeValue("type", "") == "text/css")
                                .ToList())
                            {
                                node.Remove();
                            }

                            // Fallback sends the whole nav page, minus its text/css link elements.
                            tocContent = htmlDoc.DocumentNode.OuterHtml;
                        }

                        res.Toc = tocContent;
                    }
                    else
                    {
                        res.Toc = book.TableOfContentHTML;
                    }
                }
                else
                {
                    res.Toc = book.TableOfContentHTML;
                }

                // Example: spine a, b (linear="no"), c gives OrderedChapters [a,b,c],
                // NonLinearLinks [b] and OrderedChaptersAll [a,c].
                GetSpineElements(book, out var orderedChapters, out var nonLinearLinks);
                res.OrderedChapters = JsonConvert.SerializeObject(orderedChapters);
                res.NonLinearLinks = JsonConvert.SerializeObject(nonLinearLinks);
                // Except is a set difference, so this list also drops duplicate paths while
                // keeping the order of their first occurrence.
                res.OrderedChaptersAll = JsonConvert.SerializeObject(orderedChapters.Except(nonLinearLinks));

                // Deferred query: Any runs one database query, and First runs another that takes
                // only the newest entry by Timestamp. With no history, PositionData stays unset.
                var activityHistories = dbContext.EPubActivityHistories.Where(x => x.AccountId == App.CurrentUser.UserInfo.ID && x.BookId == App.ActiveBookId);
                if (activityHistories.Any())
                {
                    activityHistories = activityHistories.OrderByDescending(x => x.Timestamp).Take(1);
                    var data = Mapper.Map<EPubActivityHistory, position>(activityHistories.First());
                    res.PositionData = JsonConvert.SerializeObject(data);
                }
            }
            res.BookId = App.ActiveBookId;
            res.UseEPUBNavigationDocument = useEpub30Navigation;
            return res;
        }

        public string ApplyUserSettings()
        {
            return JsonConvert.SerializeObject(new { settings = App.CurrentUser.UserSettings, state = true });
        }      

        public void SaveSidebarDimensions(string userData)
        {
            // Only the three width properties are read from the deserialized Account.
            var data = JsonConvert.DeserializeObject<Account>(userData);
            using (var dbContext = new CALREVIODbContext())
            {
                // Updates the first account flagged as logged in, not one matched by user ID.
                var acct = dbContext.Accounts.FirstOrDefault(d => d.IsLogged == true);
                if (acct != null)
                {
                    // Each chained assignment sets both the in-memory settings and the entity. The
                    // in-memory values keep the new widths even if saving fails, because the
                    // exception is only logged.
                    App.CurrentUser.UserSettings.ReferenceMapWidth = acct.ReferenceMapWidth = data.ReferenceMapWidth;
                    App.CurrentUser.UserSettings.TableOfContentWidth = acct.TableOfContentWidth = data.TableOfContentWidth;
                    App.CurrentUser.UserSettings.SearchResultWidth = acct.SearchResultWidth = data.SearchResultWidth;
                    try
                    {
                        dbContext.SaveChanges();
                    }
                    catch(Exception e)
                    {
                        LoggerDA.LogMessage("SaveSidebarDimensions failed with Exception:" + e.Message + "    Inner Exception:" + e.InnerException);
                    }
                }
            }
        }

        public void GeneratePDF(string pdfObject)
        {

            var exportToPdfModel = JsonConvert.DeserializeObject<ExportToPdfModel>(pdfObject);
            PdfHelper.GeneratePDF(exportToPdfModel);
        }

        /// <summary>
        /// Maps each spine itemref, in document order, to its manifest item by idref and id.
        /// Itemrefs with no matching item are skipped.
        /// </summary>
        private void GetSpineElements(Book book, out List<string> orderedChapters, out List<string> nonLinearLinks)
        {
            var manifestData = XDocument.Parse(book.ManifestElementContent);
            var spineData = XDocument.Parse(book.SpineContent);
            // The spine root's default xmlns is also used for the manifest elements. If the root
            // has none, both are looked up with no namespace.
            var ns = spineData.Elements().First().Attribute("xmlns") != null ? spineData.Elements().First().Attribute("xmlns").Value : XNamespace.None;
            orderedChapters = new List<string>();
            nonLinearLinks = new List<string>();
            foreach (var spineElement in spineData.Elements(ns + "spine").Elements())                
            {
                var linkElement = manifestData.Elements(ns + "manifest").Elements().FirstOrDefault(e => e.Attribute("id").Value == spineElement.Attribute("idref").Value);
                if (linkElement != null)
                {
                    // Hrefs are URL-decoded, for example "Chapter%201.xhtml" becomes "Chapter
                    // 1.xhtml".
                    var path = System.Web.HttpUtility.UrlDecode(linkElement.Attribute("href").Value);
                    orderedChapters.Add(path);
                    // A non-linear item is still added to orderedChapters. It is also added to
                    // nonLinearLinks, so both lists hold it.
                    if (spineElement.Attribute("linear") != null && spineElement.Attribute("linear").Value == "no")
                    {
                        nonLinearLinks.Add(path);
                    }
                }
            }
        }

        public string GetFilePath()
        {
            return App.FilePath;
        }

        public UserInfo GetUserInfo()
        {
            return App.CurrentUser.UserInfo;
        }

        public void ClearSearchText()
        {
            App.SearchText = "";
        }

        public void HasUndo(bool value)
        {
            // Caliburn's PublishOnUIThread marshals to the UI thread, so script callbacks on other
            // threads can report undo state safely.
            App.EventAggregator.PublishOnUIThread(new HasUndoEvent(value));
        }

        public void HasRedo(bool value)
        {
            App.EventAggregator.PublishOnUIThread(new HasRedoEvent(value));
        }
    }
}
