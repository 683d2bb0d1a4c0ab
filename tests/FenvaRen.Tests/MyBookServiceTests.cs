/*
 * Drives MyBookService.UpdateBookPropertiesRelatedToStartAndEndDate with access windows placed
 * relative to today and checks the flags and counts it sets on a book. BookWithAccess builds each
 * window, and the facts cover an end day in the past, an end day of today, a start in the future
 * and no window at all.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Screens.MyBooks;
using System;
using Xunit;

namespace FenvaRen.Tests
{
    /// <summary>
    /// The access window of a book obtained through a code, as My Books and Available books show it.
    /// </summary>
    public class MyBookServiceTests
    {
        /// <summary>
        /// Offsets are whole days from today's UTC midnight, and null leaves that date unset. The
        /// end date gets ten hours added, so it falls inside its day rather than at its start.
        /// </summary>
        private static book BookWithAccess(int? startInDays, int? endInDays)
        {
            var today = DateTime.UtcNow.Date;
            var accountBook = new AccountBook
            {
                StartDate = startInDays.HasValue ? today.AddDays(startInDays.Value) : (DateTime?)null,
                EndDate = endInDays.HasValue ? today.AddDays(endInDays.Value).AddHours(10) : (DateTime?)null
            };
            var book = new book();
            using (var service = new MyBookService())
            {
                service.UpdateBookPropertiesRelatedToStartAndEndDate(book, accountBook);
            }
            return book;
        }

        [Fact]
        public void BookWhoseEndDayHasPassedIsExpiredAndCanBeRenewed()
        {
            var book = BookWithAccess(-30, -1);

            Assert.True(book.IsExpired);
            Assert.True(book.IsExpired_Or_IsStartDateInTheFuture);
            Assert.True(book.ShowRenewAccessButton);
            Assert.Equal(DateTime.UtcNow.Date.AddDays(-1), book.DateExpired.Date);
        }

        [Fact]
        public void BookIsReadableUpToAndIncludingItsEndDay()
        {
            var book = BookWithAccess(-30, 0);

            Assert.False(book.IsExpired);
            Assert.False(book.IsExpired_Or_IsStartDateInTheFuture);
            Assert.False(book.ShowRenewAccessButton);
            // An end day of today still counts as one day remaining.
            Assert.Equal(1, book.DaysRemaining);
        }

        [Fact]
        public void BookWhoseStartIsInTheFutureIsNotYetReadable()
        {
            var book = BookWithAccess(2, 40);

            Assert.False(book.IsExpired);
            Assert.True(book.IsExpired_Or_IsStartDateInTheFuture);
            Assert.False(book.ShowRenewAccessButton);
            // The end is 40 days ahead and the expected count is 41, so the future start does not
            // shorten the count.
            Assert.Equal(41, book.DaysRemaining);
        }

        [Fact]
        public void BookWithoutAnAccessWindowNeverExpires()
        {
            var book = BookWithAccess(null, null);

            Assert.False(book.IsExpired_Or_IsStartDateInTheFuture);
            Assert.Equal(default(DateTime), book.DateExpired);
        }
    }
}
