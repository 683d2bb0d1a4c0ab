/*
 * Request that names a book and a product, with account codes and an optional date range.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;


namespace FenvaRen.Core.MainCommon.Models
{
    public class DownloadBookModel
    {
        public int BookID { get; set; }

        public int ProductID { get; set; }

        public List<AccountCodeDto> AccountCodes { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
