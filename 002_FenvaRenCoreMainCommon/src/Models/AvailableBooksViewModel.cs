/*
 * A page of books with its categories, a featured entry and the last book, plus paging numbers.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using System.Collections.Generic;

namespace FenvaRen.Core.MainCommon.Models
{
    public class AvailableBooksViewModel
    {
        public List<book> Books { get; set; }

        public List<category> Categories { get; set; }

        public FeaturedBook Featured { get; set; }

        public book LastBook { get; set; }

        public int TotalCount { get; set; }

        /// <summary>
        /// TotalCount, PageIndex and PageSize are set by the code that fills the model.
        /// </summary>
        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
