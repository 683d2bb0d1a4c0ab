using FenvaRen.Core.MainCommon.API.Objects;
using System;

namespace FenvaRen.DA.Common
{
    /// <summary>
    /// The access window of a book obtained through a code, counted in whole UTC days: access
    /// starts on the start day and ends after the end day.
    /// </summary>
    public static class BookExtensions
    {
        public static bool IsStartDateInTheFuture(this book book)
        {
            return book.accountCodeStartDate.HasValue && book.accountCodeStartDate.Value.Date > DateTime.UtcNow.Date;
        }

        public static bool IsExpired(this book book)
        {
            return book.accountCodeEndDate.HasValue && book.accountCodeEndDate.Value.Date < DateTime.UtcNow.Date;
        }

        /// <summary>
        /// Days left including today, so the end day itself counts as one day remaining.
        /// </summary>
        public static int DaysRemaining(this book book)
        {
            return book.accountCodeEndDate.HasValue ? (book.accountCodeEndDate.Value.Date - DateTime.UtcNow.Date).Days + 1 : 0;
        }
    }
}
