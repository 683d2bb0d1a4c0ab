/*
 * Saves and reads the signed-in user's markings for a book as database rows, and exchanges JSON
 * strings with the caller. The markings are highlights, underlines, bookmarks and notes. Incoming
 * JSON is turned into `position` objects, AutoMapper maps them to and from `Marking` rows, and
 * each method returns JSON with a success flag plus a localized message, the data, or rendered
 * Razor markup. Deletion is soft: rows get SyncIsRemoved and a new UTC Timestamp. Most queries
 * filter on the shared App.CurrentUser and App.ActiveBookId, and each method opens its own
 * CALREVIODbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using autoMapper = AutoMapper.Mapper;
using FenvaRen.Core.MainCommon.API.Objects;
using Newtonsoft.Json;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using System.Xml.Linq;
using System.Data.Entity;
using System.Web;
using FenvaRen.DA.Screens.BookView.JSObjects;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    public class MarkingsObject
    {
        /// <summary>
        /// Source of the localized success messages placed in the returned JSON.
        /// </summary>
        public LanguageResourcesManager LanguageResources => LanguageResourcesManager.Instance;

        /// <summary>
        /// Matches the incoming highlight and underline list against the stored highlight and
        /// underline rows of one chapter. Stored rows that match are updated, rows with no single
        /// match are soft-deleted, and incoming items left over are inserted. For example, with
        /// stored rows A and B and an incoming list holding A's markup plus one new selection, A is
        /// updated, B is soft-deleted and the new selection is inserted.
        /// </summary>
        public string AddHighLightOrUnderline(string markingsList)
        {
            int userId = App.CurrentUser.UserInfo.ID;
            // This runs before the try block, so malformed JSON throws to the caller instead of
            // coming back as error JSON.
            var markings = JsonConvert.DeserializeObject<List<position>>(markingsList);
            try
            {
                // A null or empty list writes nothing and returns success=false with
                // markupSelectionTextIsEmpty=false.
                if (markings != null && markings.Any())
                {
                    // Only the first item's chapterId chooses which stored rows are compared, so
                    // items from other chapters are never matched and are simply inserted.
                    var firstMarking = markings.First();

                    using (var db = new CALREVIODbContext())
                    {
                        //User can't make two highlights or two underlines in the same text
                        var dbMarkings = db.Markings.Where(x => x.AccountId == userId && x.BookId == App.ActiveBookId 
                        && x.ChapterId == firstMarking.chapterId && (x.Type == (int)UserActivityType.Underline || x.Type == (int)UserActivityType.Highlight)).ToList();
                        foreach (var existingMarking in dbMarkings)
                        {
                            // A stored row matches an incoming item when the item's
                            // selectionOuterHtml contains the row's SyncGuid as a string. The
                            // query is lazy and runs again for Count and FirstOrDefault.
                            var markingsForAdding = markings.Where<position>(c => c.selectionOuterHtml.Contains(existingMarking.SyncGuid.ToString()));
                            // With exactly one match of a different type, the row is left as is
                            // and the incoming item stays in the list, so it is inserted as a new
                            // row.
                            if (markingsForAdding.Count() == 1)
                            {
                                var marking = markingsForAdding.FirstOrDefault();
                                if (marking.type == existingMarking.Type)
                                {
                                    existingMarking.Timestamp = DateTime.UtcNow;
                                    // Nullable indexes overwrite the row only when present, while
                                    // the string fields below are copied even when null.
                                    if (marking.textLength != null) { existingMarking.TextLength = (int)marking.textLength; }
                                    existingMarking.Subsection2 = marking.subSection2;
                                    existingMarking.Subsection1 = marking.subSection1;
                                    if (marking.startIndex != null) { existingMarking.CharIndexStart = (int)marking.startIndex; }
                                    existingMarking.SelectionOuterHtml = marking.selectionOuterHtml;
                                    existingMarking.SelectionInnerHtml = marking.selectionInnerHtml;
                                    existingMarking.Section = marking.section;
                                    if (marking.endIndex != null) { existingMarking.CharIndexEnd = (int)marking.endIndex; }
                                    existingMarking.Content = marking.content;
                                    existingMarking.Color = marking.color;
                                    existingMarking.GroupId = marking.groupId;
                                    existingMarking.SelectionParentOuterHtml = marking.selectionParentOuterHtml;
                                    // Removing the updated item keeps it from being inserted again
                                    // by AddRange below.
                                    markings.Remove(marking);
                                }
                            }
                            else
                            {
                                // Reached when no incoming item, or more than one, carries this
                                // row's SyncGuid.
                                existingMarking.SyncIsRemoved = true;
                                existingMarking.Timestamp = DateTime.UtcNow;
                            }
                        }

                        markings.ForEach(x =>
                        {
                            x.version = "1";
                            x.timestamp = DateTime.UtcNow;
                            x.accountID = userId;
                            // An item whose syncGuid equals the default Guid gets a fresh one, and
                            // any other value is kept.
                            x.syncGuid = (x.syncGuid.ToString() == new Guid().ToString()) ? (x.syncGuid = Guid.NewGuid()) : (x.syncGuid = x.syncGuid);
                            x.bookID = App.ActiveBookId;
                            x.syncIsRemoved = false;
                        }
                        );

                        // The Select is lazy and is enumerated by AddRange. The book id comes from
                        // App.ActiveBookId, not from the JSON.
                        var dbModels = markings.Select(autoMapper.Map<position, Marking>);
                        db.Markings.AddRange(dbModels);
                        db.SaveChanges();
                        return JsonConvert.SerializeObject(new { success = true, message = this.LanguageResources.TheMarkupWasSuccessfullyAdded });
                    }
                }
                // The database is never opened on this path.
                return JsonConvert.SerializeObject(new { success = false, markupSelectionTextIsEmpty = false });
            }
            catch (Exception e)
            {
                // Any failure, including during SaveChanges, is reported as JSON with the
                // exception message and error=true.
                return JsonConvert.SerializeObject(new { success = false, message = e.Message, error = true });
            }
        }

        /// <summary>
        /// The method has no try block, so database errors propagate, and it returns success even
        /// when no row matched.
        /// </summary>
        public string DeleteAllHighLightsAndUnderlines(string chapterId)
        {
            // Removal is a soft delete: the row is kept with SyncIsRemoved set and a fresh
            // timestamp. The match is by chapter, account and the open book.
            using (var db = new CALREVIODbContext())
            {
                //Each user has own highlights and underlines
                db.Markings.Where(i => i.ChapterId == chapterId && i.AccountId == App.CurrentUser.UserInfo.ID && i.BookId == App.ActiveBookId
                && (i.Type == (int)UserActivityType.Underline || i.Type == (int)UserActivityType.Highlight)).ToList().ForEach(x =>
                {
                    x.SyncIsRemoved = true;
                    x.Timestamp = DateTime.UtcNow;
                });
                db.SaveChanges();
            }
            return JsonConvert.SerializeObject(new { success = true, message =  this.LanguageResources.TheMarkupWasSuccessfullyRemoved });
        }

        /// <summary>
        /// Inserts one bookmark from JSON. Version, timestamp, account, removal flag and a new
        /// SyncGuid are set here, overwriting any values in the input. Unlike the highlight path,
        /// bookID is taken from the JSON as sent.
        /// </summary>
        public string AddBookmark(string positionModel)
        {
            
            var positionModelObject = JsonConvert.DeserializeObject<position>(positionModel);
            positionModelObject.version = "1";
            positionModelObject.timestamp = DateTime.UtcNow;
            // The type is forced to 1 whatever the JSON carried.
            positionModelObject.type = 1;
            positionModelObject.accountID = App.CurrentUser.UserInfo.ID;
            positionModelObject.syncIsRemoved = false;
            positionModelObject.syncGuid = Guid.NewGuid();
            try
            {
                var dbModel = autoMapper.Map<position, Marking>(positionModelObject);
                // The collection initializer calls Add on the Markings set, so the following
                // SaveChanges inserts dbModel.
                using var db = new CALREVIODbContext
                {
                    Markings = { dbModel }
                };
                db.SaveChanges();
                // The new SyncGuid is returned so the caller can later pass it to GetBookmarkById
                // or DeleteBookmark.
                return JsonConvert.SerializeObject(new { success = true, message = this.LanguageResources.TheBookmarkWasSuccessfullyAdded, markingSyncGuid = dbModel.SyncGuid });
            }
            catch (Exception e)
            {
                return JsonConvert.SerializeObject(new { success = false, message = e.Message });
            }
        }

        /// <summary>
        /// Filters on the bookId argument rather than App.ActiveBookId, sorts by chapter and then
        /// by start index, and renders the bookmark template.
        /// </summary>
        public string GetBookmarks(int bookId)
        {
            try
            {
                // Throws when the book row is missing or duplicated, so the catch returns
                // success=false.
                GetSpineElements(bookId);
                using var db = new CALREVIODbContext();
                var models = db.Markings.Where(x => x.BookId == bookId && x.Type == (int)UserActivityType.Bookmark && x.AccountId == App.CurrentUser.UserInfo.ID && !x.SyncIsRemoved).OrderBy(x => x.ChapterId).ThenBy(x => x.CharIndexStart).ToList();
                var positionModels = models.Select(x => autoMapper.Map<Marking, position>(x)).ToList();
                var template = new ASP._RazorTemplates_Bookmarks_cshtml { Model = positionModels };
                return JsonConvert.SerializeObject(new { markup = template.TransformText(), success = true });
            }
            catch (Exception ex)
            {
                // The exception detail is dropped, and only success=false is returned.
                return JsonConvert.SerializeObject(new { success = false });
            }
        }

        public string GetBookmarkById(string bookmarkId)
        {
            try
            {
                // The argument must be a JSON string, quotes included, unlike GetHighlightsById,
                // which parses a bare Guid string.
                Guid syncGuid = JsonConvert.DeserializeObject<Guid>(bookmarkId);
                int userId = App.CurrentUser.UserInfo.ID;
                using var db = new CALREVIODbContext();
                // No type or SyncIsRemoved filter is applied, so any of the user's markings can be
                // returned, soft-deleted ones included.
                var model = db.Markings.FirstOrDefault(x => x.SyncGuid == syncGuid && x.AccountId == userId);
                var positionModel = autoMapper.Map<Marking, position>(model);
                return JsonConvert.SerializeObject(new { itemValue = positionModel, success = true });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { success = false });
            }
        }

        public string DeleteBookmark(string bookmarkId)
        {
            try
            {
                Guid syncGuid = JsonConvert.DeserializeObject<Guid>(bookmarkId);
                int userId = App.CurrentUser.UserInfo.ID;
                using var db = new CALREVIODbContext();
                var model = db.Markings.FirstOrDefault(x => x.SyncGuid == syncGuid && x.AccountId == userId);
                // When no row matches, model is null, and the resulting exception is returned as
                // success=false with its message.
                model.SyncIsRemoved = true;
                model.Timestamp = DateTime.UtcNow;
                db.SaveChanges();
                return JsonConvert.SerializeObject(new { success = true, message = this.LanguageResources.TheBookmarkWasSuccessfullyDeleted });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { success = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Loads the active book's live highlights and merges each group into its first row before
        /// rendering. For example, three rows sharing one GroupId with inner HTML "a", "b" and "c"
        /// become one row with "a  b  c". The merge is done in memory only, because SaveChanges is
        /// never called.
        /// </summary>
        public string GetHighlights()
        {
            try
            {
                GetSpineElements(App.ActiveBookId);
                using var db = new CALREVIODbContext();
                //Each user has own highlights and underlines
                List<Marking> models = db.Markings.Where(x => x.BookId == App.ActiveBookId && x.Type == (int)UserActivityType.Highlight && x.AccountId == App.CurrentUser.UserInfo.ID && !x.SyncIsRemoved).ToList();
                // Rows without a GroupId are keyed by their own MarkingId, so they form
                // single-item groups that the Count filter drops.
                var groups = models.GroupBy(i =>
                {
                    if (i.GroupId == null)
                        return i.MarkingId.ToString();
                    return i.GroupId.ToString();
                }).Where(i => i.Count() != 1);

                // GroupBy reads all of models when this loop starts, so removing items from models
                // inside the loop does not disturb the groups.
                foreach (var group in groups)
                {
                    // The first element in load order receives the text of all the others.
                    var firstElement = group.ElementAt(0);
                    var groupsWithoutFirstElement = group.Where(i => i.MarkingId != firstElement.MarkingId);
                    foreach (var item in groupsWithoutFirstElement)
                    {
                        firstElement.SelectionInnerHtml += "  " + item.SelectionInnerHtml;
                        models.Remove(item);
                    }

                }

                // Sorting happens after the merge, so a merged highlight sits at its first row's
                // chapter and start index.
                models = models.OrderBy(x => x.ChapterId).ThenBy(x => x.CharIndexStart).ToList();
                var positionModels = models.Select(x => autoMapper.Map<Marking, position>(x)).ToList();
                var template = new ASP._RazorTemplates_Highlights_cshtml { Model = positionModels };
                // The mapped models are returned next to the markup for client-side use.
                return JsonConvert.SerializeObject(new { markup = template.TransformText(), success = true, positionModels });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { success = false });
            }
        }

        public string GetHighlightsById(string highlightId)
        {
            try
            {
                var highlightGuid = new Guid(highlightId);
                int userId = App.CurrentUser.UserInfo.ID;
                using var db = new CALREVIODbContext();
                var model = db.Markings.FirstOrDefault(x => x.SyncGuid == highlightGuid && x.AccountId == userId);
                var positionModel = autoMapper.Map<Marking, position>(model);
                return JsonConvert.SerializeObject(new { itemValue = positionModel, success = true });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { success = false });
            }
        }

        /// <summary>
        /// Returns the chapter's live markings of the five listed types as JSON. It has no try
        /// block, so errors propagate to the caller.
        /// </summary>
        public string GetMarkings(string chapterId)
        {
            using var db = new CALREVIODbContext();
            //Each user has own highlights and underlines
            var model = db.Markings.Where(x => x.BookId == App.ActiveBookId && x.AccountId == App.CurrentUser.UserInfo.ID && x.ChapterId == chapterId && !x.SyncIsRemoved).ToList();
            // The type filter runs in memory after all of the chapter's rows for this user are
            // loaded.
            var markingTypes = new List<int> { (int)UserActivityType.Bookmark, (int)UserActivityType.Underline, (int)UserActivityType.Highlight, (int)UserActivityType.Note, (int)UserActivityType.AnnotateWithHighlight };
            return JsonConvert.SerializeObject(new
            {
                markupsJSON = model.Where(x => markingTypes.Contains(x.Type)).ToList().Select(x => autoMapper.Map<Marking, position>(x)).ToList(),
                success = true
            });
        }

        public string GetNotes()
        {
            try
            {
                GetSpineElements(App.ActiveBookId);
                using var db = new CALREVIODbContext();
                // ToList comes before OrderBy, so sorting happens in memory.
                var models = db.Markings.Where(x => x.BookId == App.ActiveBookId && x.Type == (int)UserActivityType.Note && x.AccountId == App.CurrentUser.UserInfo.ID && !x.SyncIsRemoved).ToList().OrderBy(x => x.ChapterId).ThenBy(x => x.CharIndexStart);
                var positionModels = models.Select(autoMapper.Map<Marking, position>).ToList();
                var template = new ASP._RazorTemplates_Notes_cshtml { Model = positionModels };
                return JsonConvert.SerializeObject(new { markup = template.TransformText(), success = true, positionModels });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { success = false });
            }
        }

        /// <summary>
        /// Turns the book's spine into a list of content paths in reading order. Each spine child's
        /// idref is looked up against the manifest item ids, and the item's href is URL-decoded.
        /// For example, idref "c1" with a manifest item id "c1" and href "Text/ch%201.xhtml" yields
        /// "Text/ch 1.xhtml".
        /// </summary>
        List<string> GetSpineElements(int bookId)
        {
            List<string> result = new List<string>();
            using var db = new CALREVIODbContext();
            // Single throws unless exactly one book row has this id.
            Book book = db.Books.Where<Book>(i => i.BookId == bookId).Single();
            XDocument OPFManifest = XDocument.Parse(book.ManifestElementContent);
            XDocument spine = XDocument.Parse(book.SpineContent);
            // The namespace is read from the spine root's xmlns attribute and is also used to find
            // the manifest elements.
            XNamespace ns = spine.Elements().First().Attribute("xmlns") != null ?
           spine.Elements().First().Attribute("xmlns").Value : XNamespace.None;
            foreach (var spineElement in spine.Elements(ns + "spine").Elements())
            {
                // A manifest child without an id attribute, or a spine child without idref, throws
                // here.
                XElement manifestItem = OPFManifest.Elements(ns + "manifest").Elements().FirstOrDefault(e => e.Attribute("id").Value == spineElement.Attribute("idref").Value);
                // Spine entries with no matching manifest item are skipped.
                if (manifestItem != null)
                {
                    string value = HttpUtility.UrlDecode(manifestItem.Attribute("href").Value);
                    result.Add(value);
                }

            }
            return result;
        }

        /// <summary>
        /// Reconciles the chapter's bookmark, note and annotate-with-highlight rows against a JSON
        /// array of SyncGuids to keep. Highlights and underlines are untouched, no result is
        /// returned, and exceptions are not caught.
        /// </summary>
        public void MarkNotesAndBookmarkForDeletion(string chapterId, string list)
        {
            // If the JSON is null, the Contains calls below throw as soon as any row matches the
            // query.
            var syncGuidsToKeep = JsonConvert.DeserializeObject<List<Guid>>(list);
            using (var db = new CALREVIODbContext())
            {
                foreach (var item in db.Markings.Where(i => i.AccountId == App.CurrentUser.UserInfo.ID && i.BookId == App.ActiveBookId && i.ChapterId == chapterId
                 && (i.Type == (int)UserActivityType.Bookmark || i.Type == (int)UserActivityType.Note || i.Type == (int)UserActivityType.AnnotateWithHighlight)).ToList())
                {
                    // Every bookmark, note or annotate-with-highlight marking in this chapter whose SyncGuid is
                    // absent from the list gets flagged and soft-deleted. Markings whose Guid is
                    // in the list are set back to not removed.
                    item.IsMarkedForDeletion = !syncGuidsToKeep.Contains(item.SyncGuid);
                    item.SyncIsRemoved = !syncGuidsToKeep.Contains(item.SyncGuid);
                    // Every row of these types in the chapter gets a new timestamp, whether it is
                    // kept or removed.
                    item.Timestamp = DateTime.UtcNow;
                }
                db.SaveChanges();
            }
        }
    }
}
