/*
 * Pairs a chapter fragment index with a table-of-contents tree item so the two can be passed
 * around as one mutable value.
 */
using FenvaRen.DA.Helpers;

namespace FenvaRen.DA.Screens.BookView.JSObjects.JSObjectsHelpers
{
    public class ChapterFragmentIndex_TreeItem_Pair
    {
        public int ChapterFragmentIndex { get; set; }
        public TableOfContentTreeItem TreeItem { get; set; }

        public ChapterFragmentIndex_TreeItem_Pair(int chapterFragmentIndex, TableOfContentTreeItem treeItem)
        {
            this.ChapterFragmentIndex = chapterFragmentIndex;
            this.TreeItem = treeItem;
        }
    }
}
