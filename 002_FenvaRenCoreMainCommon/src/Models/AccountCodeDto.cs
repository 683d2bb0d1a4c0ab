/*
 * Links an account to a product and a book, with a date and an optional start and end date.
 */
using System;

namespace FenvaRen.Core.MainCommon.Models
{
    public class AccountCodeDto
    {
        public int Id { get; set; }

        public int AccountId { get; set; }

        public int ProductId { get; set; }

        public int BookId { get; set; }

        public DateTime Date { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
