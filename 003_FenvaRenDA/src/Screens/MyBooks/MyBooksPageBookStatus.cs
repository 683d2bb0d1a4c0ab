/*
 * Four book statuses numbered one to four, so the default zero names none.
 */
using FenvaRen.Core.MainCommon.Models;
using System.Net.Http.Headers;

namespace FenvaRen.DA.Screens.MyBooks
{
    public enum MyBooksPageBookStatus
    {
        New = 1,
        Open = 2,
        Expired = 3,
        Renewed = 4
    }
}
