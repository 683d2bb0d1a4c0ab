/*
 * Downloads a purchased e-book as a zip archive, extracts it under the books directory, and merges
 * the book, its pages, style sheets, markings and reading history into the local Entity Framework
 * database. DownloadBook is the main path: it prepares the paths, fetches the archive, syncs the
 * book data, saves, converts media files with ffmpeg, then reports the outcome by logging and
 * publishing a BookDownloadedEvent. When a download neither succeeds nor is cancelled,
 * UndoAddToMyBooksAndDownload asks the server to release the redeemed code and removes local
 * files. DownloadBookFileDownloader is a second route that fetches the same archive in parallel
 * byte ranges and joins them before extracting.
 */
using AutoMapper;
using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.Core.MainCommon.Models;
using FenvaRen.Core.MainCommon.Utilities;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Events;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Book = FenvaRen.DA.Core.DAL.Models.Book;

namespace FenvaRen.DA.Helpers
{
    /// <summary>
    /// Mixes static members for the single-request download with instance members for the ranged
    /// download; both build paths from App.BooksUserDataDirectoryPath and the book id.
    /// </summary>
    public class DownloadBookHelper
    {
        /// <summary>
        /// Steps run in a fixed order: paths are cleared first, then the zip is fetched and
        /// extracted, then the database sync is saved, and the undo, log and event always come
        /// last. Cancellation is checked at several points, and a cancelled run stops before
        /// SaveChangesAsync, so nothing is written to the database.
        /// </summary>
        public static async Task DownloadBook(IEventAggregator eventAggregator, int userId, string accessToken, int productId, int bookId,
            bool addToMyBooks = true, string code = null, CancellationToken cancellationToken = new CancellationToken(), int parentId = 0)
        {
            var zippedfilePath = string.Empty;
            var extractedFileDirectoryPath = string.Empty;
            var isSuccessfullyDownloaded = false;
            var errorMessage = string.Empty;

            // Also deletes any zip or folder left from an earlier attempt. Without that,
            // extracting into an existing folder that already holds the same files would throw.
            GetDirectoriesAndFilePaths(bookId, out zippedfilePath, out extractedFileDirectoryPath);

            try
            {
                // A token cancelled before the request leaves isSuccessfullyDownloaded false, so
                // the check further down skips the undo.
                if (cancellationToken.IsCancellationRequested)
                {
                    errorMessage = "Canceled";
                }
                else
                {
                    // Requests the archive by product id, always with the en-US culture string,
                    // whatever the UI language is.
                    var getZip = await ZENRATORApi.Instance.GetAsync($"ePub/Download?id={productId}", LanguageResourcesManager.Culture.en_US.CultureString, accessToken);
                    if (getZip.IsSuccessStatusCode)
                    {
                        var content = getZip.Content as StreamContent;
                        // The zip was deleted while the paths were prepared, so OpenOrCreate
                        // writes a fresh file here.
                        using (var fs = new FileStream(zippedfilePath, FileMode.OpenOrCreate))
                            await content.CopyToAsync(fs);
                        // Extraction runs on a thread-pool thread so the caller's thread is not
                        // blocked.
                        await Task.Run(() => ZipFile.ExtractToDirectory(zippedfilePath, extractedFileDirectoryPath));

                        if (cancellationToken.IsCancellationRequested)
                        {
                            errorMessage = "Canceled";
                        }
                        else
                        {
                            using (var dbContext = new CALREVIODbContext())
                            {
                                // Decides whether the server must send the full book content.
                                var dbBook = dbContext.Books.SingleOrDefault(b => b.BookId == bookId);
                                bool bookExistsInDb = dbBook != null;

                                // includeBookContent is true when the row is missing or not yet
                                // complete. For example, a row with IsComplete false sends true,
                                // and a complete row sends false, so only user data comes back.
                                var getBookContent = await ApiHelpers.Instance.ProcessGetAsyncResult<ApiResult<SynchronizationModel>>(eventAggregator,
                                        $"synchronization/downloadBookContentAndUserData?" +
                                        $"accountApplicationId={App.CurrentUser.UserInfo.AccountApplicationId}" +
                                        $"&productId={productId}" +
                                        $"&lastSyncTimestamp={App.CurrentUser.UserInfo.LastSyncTimestamp.ToString(CultureInfo.InvariantCulture)}" +
                                        $"&includeBookContent={(!bookExistsInDb || !dbBook.IsComplete)}", accessToken);

                                if (getBookContent.IsSuccess && getBookContent.Result != null)
                                {
                                    var book = getBookContent.Result.Book;
                                    if (!bookExistsInDb)
                                    {
                                        // Queries again after the sync request, so a row that
                                        // exists by now is updated instead of being added a second
                                        // time.
                                        dbBook = dbContext.Books.SingleOrDefault(b => b.BookId == bookId);
                                    }
                                    bookExistsInDb = dbBook != null;

                                    if (!bookExistsInDb || !dbBook.IsComplete)
                                    {
                                        // Either maps a new Book or refreshes an incomplete one.
                                        // The lambda assigns dbBook, which is why the new entity
                                        // is visible to the Add below.
                                        await Task.Run(() => dbBook = UpdateDbBookData(bookExistsInDb, dbBook, book, getBookContent));
                                    }

                                    if (!bookExistsInDb)
                                    {
                                        // Only a newly mapped book is added; an existing tracked
                                        // row is saved through change tracking.
                                        dbContext.Books.Add(dbBook);
                                    }

                                    // AddOrUpdate matches on SyncGuid. Markings and history
                                    // entries already stored with the same guid are updated, and
                                    // the others are inserted.
                                    await Task.Run(() =>
                                    {
                                        var dbMarkings = Mapper.Map<List<position>, List<Marking>>(getBookContent.Result.Markings);
                                        dbContext.Markings.AddOrUpdate(m => m.SyncGuid, dbMarkings.ToArray());

                                        var dbEPubHistoryActivities = Mapper.Map<List<position>, List<EPubActivityHistory>>(getBookContent.Result.EPubHistoryActivities);
                                        dbContext.EPubActivityHistories.AddOrUpdate(h => h.SyncGuid, dbEPubHistoryActivities.ToArray());
                                    });

                                    //1. ----------      account
                                    var accountBook = dbContext.AccountBooks.SingleOrDefault(ab =>
                                        ab.AccountBookId == (int)book.accountCodeId);
                                    // The lookup uses the account code id as the AccountBookId
                                    // key. accountCodeId, bookId and datePurchased are read with
                                    // .Value, so a null from the server throws, and the outer
                                    // catch reports it.
                                    if (accountBook == null)
                                    {
                                        //1. ---------- create
                                        dbContext.AccountBooks.Add(new AccountBook()
                                        {
                                            AccountBookId = book.accountCodeId.Value,
                                            AccountId = userId,
                                            BookId = book.bookId.Value,
                                            DateAddedToMyBooks = book.datePurchased.Value,
                                            IsDownloaded = true,
                                            StartDate = book.accountCodeStartDate,
                                            EndDate = book.accountCodeEndDate
                                        });
                                    }
                                    else
                                    {
                                        //1. ---------- update
                                        accountBook.IsDownloaded = true;
                                    }

                                    //------------ delete any crap from parent
                                    if (parentId != 0)
                                    {
                                        // Removes a replaced parent book together with its account
                                        // link, style sheets, pages, history and markings. All of
                                        // these removals go into the same SaveChangesAsync as the
                                        // new book, so a cancellation before saving keeps all of
                                        // them.
                                        var parentBook = dbContext.Books.SingleOrDefault(x => x.BookId == parentId);
                                        if (parentBook != null)
                                        {
                                            // The parent's account link may already be gone while its book row stays.
                                            var parentAccountBook = dbContext.AccountBooks.FirstOrDefault(x => x.BookId == parentId);
                                            if (parentAccountBook != null)
                                            {
                                                dbContext.AccountBooks.Remove(parentAccountBook);
                                            }

                                            var parentStyles = dbContext.BookStyleSheets.Where(x => x.BookId == parentId);
                                            dbContext.BookStyleSheets.RemoveRange(parentStyles);

                                            var parentPages = dbContext.BookHtmlPages.Where(x => x.BookId == parentId);
                                            dbContext.BookHtmlPages.RemoveRange(parentPages);


                                            var parentHistories = dbContext.EPubActivityHistories.Where(x => x.BookId == parentId);
                                            dbContext.EPubActivityHistories.RemoveRange(parentHistories);

                                            var parentMarkings = dbContext.Markings.Where(x => x.BookId == parentId);
                                            dbContext.Markings.RemoveRange(parentMarkings);

                                            dbContext.Books.Remove(parentBook);
                                        }
                                    }

                                    // This is the last cancellation point. Once SaveChangesAsync
                                    // runs, the database holds the book even though videos are
                                    // still converted afterwards.
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        errorMessage = "Canceled";
                                    }
                                    else
                                    {
                                        await dbContext.SaveChangesAsync();
                                        isSuccessfullyDownloaded = true;
                                    }
                                    //Process any video files
                                    await ConvertVideos(extractedFileDirectoryPath);
                                }
                                else
                                {
                                    // The book data request failed or returned no result. The
                                    // server's messages become the logged error, and the undo
                                    // below runs.
                                    errorMessage = getBookContent.Errors.MessagesString;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The HTTP status name, such as NotFound, is used as the error message.
                        errorMessage = getZip.StatusCode.ToString();
                    }
                }

                // Only the zip is removed on success; the extracted folder stays as the readable
                // book.
                if (isSuccessfullyDownloaded && !cancellationToken.IsCancellationRequested)
                {
                    DeleteZip(zippedfilePath);
                }
            }
            catch (Exception e)
            {
                isSuccessfullyDownloaded = false;
                // Any failure, including file, network or database errors inside the try, ends
                // here as a failed download with the message and inner exception kept for the log.
                errorMessage = "Exception mesage: " + e.Message + "   ----   InnerException: " + e.InnerException;
            }

            // The undo runs when success and cancellation are equal. Not succeeded and not
            // cancelled gives !(false && true), which is true, so the undo runs. Not succeeded but
            // cancelled gives !(true && true), which is false, so no undo. Succeeded and not
            // cancelled also gives false. Succeeded and cancelled after saving gives !(true &&
            // false), which is true, so the undo runs.
            if (!((isSuccessfullyDownloaded || cancellationToken.IsCancellationRequested) && (!isSuccessfullyDownloaded || !cancellationToken.IsCancellationRequested)))
            {
                await UndoAddToMyBooksAndDownload(eventAggregator, addToMyBooks, userId,
                    accessToken, productId, bookId, code,
                    zippedfilePath, extractedFileDirectoryPath);
            }

            // Logged after the undo, so the log entry reflects the final result.
            LogErrorMessage(bookId, isSuccessfullyDownloaded, errorMessage);

            // Published whether the download succeeded, failed or was cancelled; listeners read
            // the outcome from IsSuccessfullyDownloaded.
            eventAggregator.PublishOnCurrentThread(new BookDownloadedEvent(
                  new BookDownloadedEvent.BookDownloadedParameters()
                  {
                      AccountId = userId,
                      BookId = bookId,
                      IsSuccessfullyDownloaded = isSuccessfullyDownloaded
                  }));
        }

        /// <summary>
        /// Writes one log line, either the error text for a failed book or a success note.
        /// </summary>
        private static void LogErrorMessage(int bookId, bool isSuccessfull, string errorMessage)
        {
            LoggerDA.LogMessage(!isSuccessfull
                ? string.Format("Download book errors for book {0}: Message: {1}", bookId, errorMessage)
                : string.Format("Successfully downloaded book: {0}", bookId));
        }

        /// <summary>
        /// A missing book is mapped whole from the server model. An existing one keeps its other
        /// fields and only takes the five EPUB structure fields. In both cases IsComplete is set,
        /// and the style sheet and page collections are replaced with the mapped server lists.
        /// </summary>
        private static Book UpdateDbBookData(bool bookExistsInDb, Book dbBook, book book, ApiResult<SynchronizationModel> getBookContent)
        {
            if (!bookExistsInDb)
            {
                dbBook = Mapper.Map<book, Book>(book);
            }
            else
            {
                dbBook.ContentOpfPath = book.contentOpfPath;
                dbBook.ManifestElementContent = book.manifestElementContent;
                dbBook.SpineContent = book.spineContent;
                dbBook.TableOfContentEpub30File = book.tableOfContentEpub30File;
                dbBook.TableOfContentHTML = book.tableOfContentHTML;
            }

            dbBook.IsComplete = true;

            dbBook.BookStyleSheets = Mapper.Map<List<FenvaRen.Core.MainCommon.Db.BookStyleSheet>, List<DA.Core.DAL.Models.BookStyleSheet>>(
                getBookContent.Result.BookStyleSheets);

            dbBook.BookHtmlPages = Mapper.Map<List<FenvaRen.Core.MainCommon.Db.BookHtmlPage>, List<DA.Core.DAL.Models.BookHtmlPage>>(
                getBookContent.Result.BookHtmlPages);

            if (dbBook.Cover.Contains("http://"))
            {
                dbBook.Cover = new BookHelpers().GetCoverImage(dbBook.Cover, dbBook.BookId);
            }

            return dbBook;
        }

        /// <summary>
        /// Each configured extension becomes a wildcard, so ".mp4" becomes "*.mp4". Every match in
        /// the extracted tree, subfolders included, is converted one at a time.
        /// </summary>
        private static async Task ConvertVideos(string extractedFileDirectoryPath)
        {
            var extensions = App.AudioVideoFileExtensionsToConvert
                    .Select(i => ("*" + i)).ToList();

            var videoFilesPath = DirectoryGetFilesMultySearchPattern(extractedFileDirectoryPath, extensions, SearchOption.AllDirectories);
            foreach (var path in videoFilesPath)
            {
                await ConvertVideoFromPath(path);
            }
        }

        /// <summary>
        /// Runs one Directory.GetFiles call per pattern and concatenates the results. A file
        /// matching two patterns therefore appears twice.
        /// </summary>
        private static IEnumerable<string> DirectoryGetFilesMultySearchPattern(string directoryPath, IEnumerable<string> searchPatternList, SearchOption searchOption)
        {
            var filesFound = new List<string>();
            foreach (var searchPattern in searchPatternList)
            {
                filesFound.AddRange(Directory.GetFiles(directoryPath, searchPattern, searchOption));
            }
            return filesFound;
        }

        /// <summary>
        /// Builds the output by swapping the file name for the same name with .ogg, so
        /// C:\books\42\clip.mp4 becomes C:\books\42\clip.ogg. The ffmpeg executable is expected
        /// under the screens path's Resources folder.
        /// </summary>
        private static async Task ConvertVideoFromPath(string inputVideoPath)
        {
            var fileName = Path.GetFileName(inputVideoPath);
            var fileNameWithoutExtesion = Path.GetFileNameWithoutExtension(inputVideoPath);
            var outputVideoPath = inputVideoPath.Replace(fileName, fileNameWithoutExtesion + ".ogg");


            var ffmpegExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        App.ScreensRelativePath, "Resources\\ffmpeg.exe");

            try
            {
                await Task.Run(() =>
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = ffmpegExePath;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        // Passes the input and output paths in quotes so spaces in them survive.
                        // "-q:v 10" sets ffmpeg's video quality scale.
                        process.StartInfo.Arguments = $"-i \"{inputVideoPath}\" -q:v 10 \"{outputVideoPath}\"";
                        // Start launches ffmpeg, and Close then releases the handle without
                        // waiting for an exit, so the task completes while the conversion may
                        // still be running.
                        process.Start();
                        process.Close();
                        process.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                // Failures such as a missing executable are logged and not rethrown, so
                // ConvertVideos moves on to the next file.
                LoggerDA.LogMessage("ConvertVideoFromPath Exception: Message: "
                 + e.Message + "   ----   InnerException: " + e.InnerException
                  + " ffmpegExePath: " + ffmpegExePath + " inputVideoPath: " + inputVideoPath + " outputVideoPath: " + outputVideoPath
                 );
            }
        }

        /// <summary>
        /// Releases a redeemed code and cleans up after a failed download. When addToMyBooks is
        /// false, the files are simply deleted. When the server refuses or fails to remove the
        /// code, the files are kept. When the server succeeds, the account link is removed and the
        /// files are deleted only if the local book row is absent or incomplete.
        /// </summary>
        public static async Task UndoAddToMyBooksAndDownload(IEventAggregator eventAggregator,
            bool addToMyBooks, int userId, string accessToken, int productId, int bookId, string code,
            string zippedfilePath, string extractedFileDirectoryPath)
        {
            try
            {
                var deleteZipAndExtractedDirectory = true;
                if (addToMyBooks)
                {
                    // Sends the product id and redeemed code so the server can drop the code from
                    // the account.
                    var removeCodeResult = await ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<bool>, RemoveCodeRedeemedAppModel>(eventAggregator,
                    "codes/removeCodeRedeemedApp", new RemoveCodeRedeemedAppModel { ProductID = productId, Code = code }, accessToken);

                    if (!removeCodeResult.IsSuccess || !removeCodeResult.Result)
                    {
                        deleteZipAndExtractedDirectory = false;
                    }
                    else
                    {
                        using (var dbContext = new CALREVIODbContext())
                        {
                            // Uses SingleOrDefault, so two links for the same account and book
                            // throw, and the catch below logs the exception.
                            var accountBook = dbContext.AccountBooks.SingleOrDefault(ab => ab.AccountId == userId && ab.BookId == bookId);
                            if (accountBook != null)
                            {
                                dbContext.AccountBooks.Remove(accountBook);
                                dbContext.SaveChanges();
                            }
                            var book = dbContext.Books.SingleOrDefault(b => b.BookId == bookId);
                            if (book != null)
                            {
                                // A complete row means the book content is already stored locally,
                                // so its files stay on disk.
                                deleteZipAndExtractedDirectory = !book.IsComplete; //if it was locally created and not downloaded (IsComplete = true)
                            }
                        }
                    }
                }

                //the zip and extracted dir will be deleted when it was created but it was not added to myBooks
                //or the download was interrupted for some reason - ex: at a restart
                if (deleteZipAndExtractedDirectory)
                {
                    DeleteZipAndExtractedDirectory(zippedfilePath, extractedFileDirectoryPath);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so DownloadBook still logs its own result
                // and publishes its event.
                LogErrorMessage(bookId, false, "UndoAddToMyBooksAndDownload exception: " + e.Message
                    + " -------------- Inner Exception" + e.InnerException);
            }
        }

        /// <summary>
        /// The paths are the directory's FullName with the book id and ".zip" appended directly,
        /// with no separator added. The extracted folder is that path with ".zip" removed, so
        /// 42.zip maps to 42. Any existing zip and folder at those paths are deleted first.
        /// </summary>
        public static void GetDirectoriesAndFilePaths(int bookId,
            out string zippedfilePath, out string extractedFileDirectoryPath)
        {
            try
            {
                var bookFolder = new DirectoryInfo(App.BooksUserDataDirectoryPath);
                if (!bookFolder.Exists)
                {
                    bookFolder.Create();
                }
                zippedfilePath = bookFolder.FullName + bookId + ".zip";
                extractedFileDirectoryPath = zippedfilePath.Replace(".zip", "");

                DeleteZipAndExtractedDirectory(zippedfilePath, extractedFileDirectoryPath);
            }
            catch (Exception)
            {
                // On any failure both paths become empty, so the later file calls in DownloadBook
                // throw and the download is reported as failed.
                zippedfilePath = string.Empty;
                extractedFileDirectoryPath = string.Empty;
            }
        }

        /// <summary>
        /// Deletes the file only if it exists, so a missing zip is not an error.
        /// </summary>
        private static void DeleteZip(string zippedfilePath)
        {
            var fi = new FileInfo(zippedfilePath);
            if (fi.Exists)
            {
                fi.Delete();
            }
        }

        /// <summary>
        /// Deletes the folder recursively, with everything inside it, and only if it exists.
        /// </summary>
        private static void DeleteExtractedDirectory(string extractedFileDirectoryPath)
        {
            var di = new DirectoryInfo(extractedFileDirectoryPath);
            if (di.Exists)
            {
                di.Delete(true);
            }
        }

        private static void DeleteZipAndExtractedDirectory(string zippedfilePath, string extractedFileDirectoryPath)
        {
            DeleteZip(zippedfilePath);
            DeleteExtractedDirectory(extractedFileDirectoryPath);
        }

        /// <summary>
        /// Returns the exception message on failure and an empty string on success. A HEAD request
        /// first reads Content-Length to size the ranges; a missing header or a value above
        /// int.MaxValue throws and is returned as that message.
        /// </summary>
        public async Task<string> DownloadBookFileDownloader(IEventAggregator eventAggregator,
            string accessToken, int productId, int bookId, string url, string code = null)
        {
            bool undoAddToMyBooks = true;
            List<FileDownloader> fileDownloadersList = new List<FileDownloader>();
            try
            {
                WebRequest httpReq = WebRequest.Create(url);
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    httpReq.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
                }
                httpReq.Method = "HEAD";
                int ContentLength;
                using (WebResponse httpRes = httpReq.GetResponse())
                {
                    ContentLength = int.Parse(httpRes.Headers.Get("Content-Length"));
                }
                // The file is split into ranges of 10,240,000 bytes. A size of 25,000,000 gives
                // three ranges, starting at 0, 10,240,000 and 20,480,000; each range's last byte
                // is inclusive, so it ends one before the next range starts.
                for (int startPos = 0; startPos < ContentLength; startPos += 10240000)
                {
                    // The last range can end past the file size. For 25,000,000 bytes it ends at
                    // 30,719,999, while the file's last byte is 24,999,999.
                    fileDownloadersList.Add(new FileDownloader(url, startPos, startPos + 10240000 - 1));
                }
                await DownloadRangesAndExtract(fileDownloadersList, bookId);
                // Reached only after every range is joined and extracted without an exception.
                undoAddToMyBooks = false;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                // Runs on success and on failure, removing every range's temporary file once the
                // ranges have been joined or abandoned.
                foreach (var downloader in fileDownloadersList)
                {
                    FileInfo info = new FileInfo(downloader.TempPath);
                    info.Delete();
                }
            }
            if (undoAddToMyBooks)
            {
                await ApiHelpers.Instance.ProcessPostAsyncResult<ApiResult<bool>, RemoveCodeRedeemedAppModel>(eventAggregator,
                  "codes/removeCodeRedeemedApp", new RemoveCodeRedeemedAppModel { ProductID = productId, Code = code }, accessToken);
            }
            return string.Empty;
        }

        /// <summary>
        /// Downloads all ranges first, then rebuilds the archive from their temporary files and
        /// extracts it.
        /// </summary>
        public async Task DownloadRangesAndExtract(List<FileDownloader> fileDownloaders, int bookId)
        {
            List<Task> downloadTasks = new List<Task>();

            foreach (FileDownloader downloader in fileDownloaders)
            {
                // Each range gets its own task. The tasks are started together and then awaited.
                downloadTasks.Add(Task.Run(downloader.DoDownload));
            }
            // Waits until every range finishes; a range that failed throws here.
            await Task.WhenAll(downloadTasks);
            var extractedFileDirectoryPath = string.Empty;
            // Removes any earlier zip and folder for this book and gives back the zip path.
            // FileMode.Append below then creates the file on the first range.
            string zipFilePath = CreateZipFile(bookId, out extractedFileDirectoryPath);

            foreach (var entry in fileDownloaders)
            {
                // The ranges are appended in order to the zip, which CreateZipFile left empty.
                using (var rangeStream = new StreamReader(entry.TempPath).BaseStream)
                using (var fs = new FileStream(zipFilePath, FileMode.Append))
                    await rangeStream.CopyToAsync(fs);
            }
            // Extracts only after all ranges are appended; a missing or reordered range leaves an
            // archive that fails to open here.
            ZipFile.ExtractToDirectory(zipFilePath, extractedFileDirectoryPath);
        }

        /// <summary>
        /// Uses the same path scheme as GetDirectoriesAndFilePaths and deletes an existing zip and
        /// folder. It returns the zip's full path without creating the file.
        /// </summary>
        public string CreateZipFile(int bookId, out string extractedFileDirectoryPath)
        {
            var bookFolder = new DirectoryInfo(App.BooksUserDataDirectoryPath);
            if (!bookFolder.Exists)
            {
                bookFolder.Create();
            }
            var zippedfilePath = bookFolder.FullName + bookId + ".zip";
            extractedFileDirectoryPath = zippedfilePath.Replace(".zip", "");
            FileInfo fi = new FileInfo(zippedfilePath);
            DirectoryInfo di = new DirectoryInfo(extractedFileDirectoryPath);
            if (fi.Exists)
            {
                fi.Delete();
            }
            if (di.Exists)
            {
                di.Delete(true);
            }
            return fi.FullName;
        }
    }
}
