/*
 * Builds a book's table of contents from its EPUB 3 navigation page and caches it.
 * GetActiveBookTOCList reads the book row; when no cached JSON is stored, it calls
 * ExtractTableOfContentList, which parses the stored page, finds the toc list, turns nested
 * li/a/ol markup into TableOfContentTreeItem trees through ExtractTocTreeFromList and
 * ExtractTocTree, and flattens them depth-first with FlattenHierarchy. The flat list is serialized
 * with reference preservation and saved, and later calls only deserialize it.
 */
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Xml.Linq;

namespace FenvaRen.DA.Helpers
{
    /// <summary>
    /// One toc entry; Parent and Children link both ways, which is why the JSON calls preserve
    /// references.
    /// </summary>
    public class TableOfContentTreeItem
    {
        public string Title { get; set; }

        public List<TableOfContentTreeItem> Children { get; set; }

        public TableOfContentTreeItem Parent { get; set; }

        /// <summary>
        /// 0 for top-level entries and one more for each nested ol; the synthetic root uses -1.
        /// </summary>
        public int Depth { get; set; }

        public int Order { get; set; }

        public string HrefValue { get; set; }

        public bool HasChildren { get; set; } = false;

        public override string ToString()
        {
            // Top-level items return only the title; nested items append as many spaces as the
            // parent's Order.
            if (Parent == null)
                return Title;

            return Title + new string(' ', Parent.Order);
        }
    }

    /// <summary>
    /// All database reads use the book id given at construction.
    /// </summary>
    public class TableOfContentExtractor
    {
        private readonly int _activeBookId;

        public TableOfContentExtractor(int activeBookId)
        {
            _activeBookId = activeBookId;
        }

        /// <summary>
        /// Concatenates the trees of several sibling ol elements; each starts at depth 0 with no
        /// parent.
        /// </summary>
        public List<TableOfContentTreeItem> ExtractTocTreeFromList(List<XElement> tocElements, XNamespace xhtmlNamespace)
        {
            var result = new List<TableOfContentTreeItem>();
            foreach (var tocElement in tocElements)
            {
                result.AddRange(ExtractTocTree(tocElement, xhtmlNamespace, 0));
            }

            return result;
        }

        /// <summary>
        /// Reads only the direct li children of one ol. Children are read only when the nested ol
        /// has no hidden attribute; otherwise HasChildren is false and Children stays empty.
        /// Example: ol &gt; li(a "Ch1", ol &gt; li(a "Sec1")) gives Ch1 at depth 0 with child Sec1
        /// at depth 1, whose Parent is Ch1.
        /// </summary>
        public List<TableOfContentTreeItem> ExtractTocTree(XElement topOLElement, XNamespace xhtmlNamespace, int depth = 0, TableOfContentTreeItem parent = null)
        {
            var result = new List<TableOfContentTreeItem>();

            var listItemElements = topOLElement.Elements().Where(e => e.Name == xhtmlNamespace + "li"); //items that are to be read
            foreach (var listItemElement in listItemElements)
            {
                bool isHidden = false;

                // SingleOrDefault throws if an li holds more than one direct a element.
                var aElement = listItemElement.Elements().SingleOrDefault(e => e.Name == xhtmlNamespace + "a");

                var listItemHasChildren = listItemElement.Element(xhtmlNamespace + "ol") != null;

                if (listItemHasChildren)
                {
                    // Only the first nested ol is checked, and the attribute's presence counts
                    // whatever its value.
                    isHidden = listItemElement.Element(xhtmlNamespace + "ol").Attribute("hidden") != null;
                }

                // An li without a direct a is dropped together with its nested list. An a without
                // href throws NullReferenceException; Title is the a's whole text content,
                // including nested elements.
                if (aElement != null)
                {
                    //list item is to be read
                    TableOfContentTreeItem tocTreeItem = new TableOfContentTreeItem
                    {
                        HrefValue = aElement.Attribute("href").Value,
                        Title = aElement.Value,
                        HasChildren = listItemHasChildren && !isHidden,
                        Depth = depth,
                        Children = new List<TableOfContentTreeItem>(),
                        Parent = parent,
                    };

                    if (tocTreeItem.HasChildren)
                    {
                        // Passes this item as parent, so each child links back up.
                        tocTreeItem.Children = ExtractTocTree(listItemElement.Element(xhtmlNamespace + "ol"), xhtmlNamespace, depth + 1, tocTreeItem);
                    }

                    result.Add(tocTreeItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Lazy pre-order walk: the node itself unless returnNode is false, then each child's
        /// subtree in order. Example: root{A{A1}, B} with false yields A, A1, B.
        /// </summary>
        public IEnumerable<TableOfContentTreeItem> FlattenHierarchy(TableOfContentTreeItem node, bool returnNode = true)
        {
            if (returnNode) yield return node;

            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    foreach (var c in (FlattenHierarchy(child, true)))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Single throws if no book has this id. An empty result serializes to "[]", which is not
        /// empty, so it is cached and not extracted again.
        /// </summary>
        public List<TableOfContentTreeItem> GetActiveBookTOCList()
        {
            List<TableOfContentTreeItem> tableOfContentListResult;
            using (var daDbContext = new CALREVIODbContext())
            {
                var activeBook = daDbContext.Books.Single(i => i.BookId == _activeBookId);

                if (string.IsNullOrEmpty(activeBook.TableOfContentListJson))
                {
                    tableOfContentListResult = ExtractTableOfContentList(activeBook.TableOfContentEpub30File);
                    // PreserveReferencesHandling.Objects writes $id and $ref markers, so Parent
                    // links back into the list are written once and can't loop.
                    activeBook.TableOfContentListJson = JsonConvert.SerializeObject(tableOfContentListResult, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                    daDbContext.SaveChanges();
                }
                else
                {
                    // The same settings are needed to rebuild the shared Parent and Children
                    // references.
                    tableOfContentListResult = JsonConvert.DeserializeObject<List<TableOfContentTreeItem>>(activeBook.TableOfContentListJson, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                }
            }

            return tableOfContentListResult;
        }

        /// <summary>
        /// Opens its own context, separate from the caller's. Returns an empty list when the file
        /// name is empty, no page matches, or no ol exists.
        /// </summary>
        private List<TableOfContentTreeItem> ExtractTableOfContentList(string bookTableOfContentEpub30File)
        {
            List<TableOfContentTreeItem> tableOfContentListResult = new List<TableOfContentTreeItem>();
            using (var daDbContext = new CALREVIODbContext())
            {
                if (!string.IsNullOrEmpty(bookTableOfContentEpub30File))
                {
                    // SingleOrDefault throws if two pages share this book id and file name.
                    var bookHtmlPage = daDbContext.BookHtmlPages.SingleOrDefault(i => i.BookId == _activeBookId && i.FileName == bookTableOfContentEpub30File);
                    if (bookHtmlPage != null)
                    {
                        XDocument tocDoc = XDocument.Parse(bookHtmlPage.Content);
                        // Both the epub prefix declaration and a default xmlns attribute must be
                        // on the root; if either is missing, .Value on null throws.
                        var epubNamespace = (XNamespace)tocDoc.Root.Attribute(XNamespace.Xmlns + "epub").Value;
                        var xhtmlNamespace = (XNamespace)tocDoc.Root.Attribute("xmlns").Value;

                        // Matches only an epub:type that is exactly "toc"; a space-separated list
                        // of types would not match.
                        var toc = tocDoc.Descendants().FirstOrDefault(e => e.Attribute(epubNamespace + "type") != null && e.Attribute(epubNamespace + "type").Value == "toc");

                        XElement tocElement;
                        if (toc != null)
                        {
                            // Changes only the parsed in-memory document; the stored page content
                            // is untouched.
                            var attr = toc.Attribute("hidden");
                            if (attr != null) attr.Remove();
                        }

                        // Without a toc-typed element, the document's first ol is used.
                        if (toc != null)
                            tocElement = toc.Descendants(xhtmlNamespace + "ol").FirstOrDefault();
                        else
                            tocElement = tocDoc.Descendants(xhtmlNamespace + "ol").FirstOrDefault();

                        if (tocElement != null)
                        {
                            // Goes back to the ol's parent to collect every sibling ol, so a nav
                            // with several top-level lists yields all of them.
                            var topOLElements = tocElement.Parent.Elements(xhtmlNamespace + "ol").ToList();
                            var tocTree = ExtractTocTreeFromList(topOLElements, xhtmlNamespace);
                            // A synthetic root at depth -1 groups the top-level trees; flattening
                            // with false leaves it out, and top-level items keep a null Parent.
                            var rootItem = new TableOfContentTreeItem { Depth = -1, Children = tocTree, HasChildren = true };
                            tableOfContentListResult = FlattenHierarchy(rootItem, false).ToList();
                        }
                    }
                }
            }

            return tableOfContentListResult;
        }
    }
}
