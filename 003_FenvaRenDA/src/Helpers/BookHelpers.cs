/*
 * Copies server book data into the local Entity Framework context for one account. AddUserBooks
 * adds missing Book rows mapped through AutoMapper, can download each new cover through
 * GetCoverImage, and can add AccountBook rows for account codes not yet stored. UpdateAccountBooks
 * refreshes the dates of known account codes and replaces a book's old AccountBook row when a new
 * code arrives for the same book. Neither method calls SaveChanges, so the caller owns the context
 * and must save it.
 */
using AutoMapper;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace FenvaRen.DA.Helpers
{
    public class BookHelpers
    {
        internal void AddUserBooks(CALREVIODbContext daDbContext, int accountId, List<FenvaRen.Core.MainCommon.API.Objects.book> userbooks, bool createAccountBookEntities, bool downloadCoverImages = false)
        {
            // A null list is a no-op; server books without a bookId are filtered out below.
            if (userbooks != null)
            {
                // New ids are appended inside the loop, so a bookId repeated in the same server
                // list gets only one Book row.
                var localBookIds = daDbContext.Books.Select(b => b.BookId).ToList();
                var currentAccountUsedAccountBookIds = daDbContext.AccountBooks.Where(ab => ab.AccountId == accountId).Select(ab => ab.AccountBookId).ToList();
                var userBooksWithBookId = userbooks.Where(ub => ub.bookId.HasValue).ToList();
                foreach (var serverBook in userBooksWithBookId)
                {
                    if (!localBookIds.Contains(serverBook.bookId.Value))
                    {
                        var newBook = AutoMapper.Mapper.Map<FenvaRen.Core.MainCommon.API.Objects.book, FenvaRen.DA.Core.DAL.Models.Book>(serverBook);
                        // New rows start with IsComplete false.
                        newBook.IsComplete = false;
                        if (downloadCoverImages)
                        {
                            // Cover becomes the local file path, or an empty string if the
                            // download failed.
                            newBook.Cover = GetCoverImage(newBook.Cover, newBook.BookId);
                        }
                        daDbContext.Books.Add(newBook);
                        localBookIds.Add(serverBook.bookId.Value);
                    }
                    if (createAccountBookEntities)
                    {
                        // accountCodeId, and below datePurchased, are read with .Value, so a
                        // server book lacking either throws InvalidOperationException.
                        if (!currentAccountUsedAccountBookIds.Contains(serverBook.accountCodeId.Value))
                        {
                            daDbContext.AccountBooks.Add(
                                new AccountBook
                                {
                                    AccountBookId = serverBook.accountCodeId.Value,
                                    AccountId = accountId,
                                    BookId = serverBook.bookId.Value,
                                    DateAddedToMyBooks = serverBook.datePurchased.Value,
                                    IsDownloaded = false,
                                    LastHistoryActivityDate = serverBook.lastHistoryActivityDate,
                                    StartDate = serverBook.accountCodeStartDate,
                                    EndDate = serverBook.accountCodeEndDate,
                                    DateRenewed = null,
                                    IsOpenedAfterDateRenewed = false,
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads a cover URL into Covers\&lt;bookId&gt; under the user data directory and
        /// returns the saved path. Example: a cover ending in "/img/c1.jpg" for book 7 is saved as
        /// Covers\7\c1.jpg. Any exception, including a null URL or a network failure, yields an
        /// empty string.
        /// </summary>
        internal string GetCoverImage(string bookCover, int bookId)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Takes the text after the last '/'; with no '/', LastIndexOf gives -1 and the
                    // whole string is used (Substring(0, length)).
                    var fileName = bookCover.Substring(bookCover.LastIndexOf("/") + 1, bookCover.Length - bookCover.LastIndexOf("/") - 1);

                    string bookCoverFolder = System.IO.Path.Combine(App.BooksUserDataDirectoryPath, @"Covers\", bookId.ToString());
                    if (!System.IO.Directory.Exists(bookCoverFolder))
                    {
                        System.IO.Directory.CreateDirectory(bookCoverFolder);
                    }
                    var coverFilePath = System.IO.Path.Combine(bookCoverFolder, fileName);
                    client.DownloadFile(bookCover, coverFilePath);
                    return coverFilePath;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// For each server account code, a row with the same AccountBookId only gets new start and
        /// end dates. Otherwise a new row is built; if the account already has a row for that
        /// BookId, the old row is removed and its download state and last activity carry over, with
        /// DateRenewed set to now. Example: stored code 10 for book 5, server sends code 12 for
        /// book 5, so row 10 is removed and row 12 is added as renewed.
        /// </summary>
        internal void UpdateAccountBooks(CALREVIODbContext daDbContext, int accountId, List<FenvaRen.Core.MainCommon.Models.AccountCodeDto> accountCodesFromServer)
        {
            // Loaded once: rows added in the loop are not in this list, and removed rows stay in
            // it.
            var accountsBooksFromDb = daDbContext.AccountBooks.Where(ab => ab.AccountId == accountId).ToList();
            foreach (var accountCodeFromServer in accountCodesFromServer)
            {
                // SingleOrDefault throws if the account holds two rows with the same
                // AccountBookId.
                var accountBookFromDb = accountsBooksFromDb.SingleOrDefault(ab => ab.AccountBookId == accountCodeFromServer.Id);
                if (accountBookFromDb != null)
                {
                    accountBookFromDb.StartDate = accountCodeFromServer.StartDate;
                    accountBookFromDb.EndDate = accountCodeFromServer.EndDate;
                }
                else
                {
                    var accountBookToAdd = new AccountBook
                    {
                        AccountBookId = accountCodeFromServer.Id,
                        AccountId = accountId,
                        BookId = accountCodeFromServer.BookId,
                        DateAddedToMyBooks = accountCodeFromServer.Date,
                        IsDownloaded = false,
                        LastHistoryActivityDate = null,
                        StartDate = accountCodeFromServer.StartDate,
                        EndDate = accountCodeFromServer.EndDate,
                        DateRenewed = null,
                        IsOpenedAfterDateRenewed = false,
                    };
                    // SingleOrDefault throws when the account holds more than one row for this
                    // book.
                    var existingAccountBooks = accountsBooksFromDb.SingleOrDefault(ab => ab.BookId == accountCodeFromServer.BookId);
                    if (existingAccountBooks != null)
                    {
                        accountBookToAdd.IsDownloaded = existingAccountBooks.IsDownloaded;
                        accountBookToAdd.LastHistoryActivityDate = existingAccountBooks.LastHistoryActivityDate;
                        // IsOpenedAfterDateRenewed stays false from the initializer, so the
                        // renewal counts as not yet opened.
                        accountBookToAdd.DateRenewed = DateTime.UtcNow;
                        // The removal and the add take effect together when the caller saves the
                        // context.
                        daDbContext.AccountBooks.Remove(existingAccountBooks);
                    }

                    daDbContext.AccountBooks.Add(accountBookToAdd);
                }
            }
        }
    }
}
