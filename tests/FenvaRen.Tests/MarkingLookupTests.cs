/*
 * Stores two markings for the same book and account, then finds one of them again by its SyncGuid
 * in a new context.
 */
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using System;
using System.Linq;
using Xunit;

namespace FenvaRen.Tests
{
    /// <summary>
    /// The sync and the reader find a marking again by its SyncGuid.
    /// </summary>
    public class MarkingLookupTests
    {
        [DatabaseFact]
        public void MarkingIsFoundBySyncGuid()
        {
            TestDatabase.Create();
            var syncGuid = Guid.NewGuid();
            using (var context = new CALREVIODbContext())
            {
                context.Markings.Add(new Marking { BookId = 1, AccountId = 1, SyncGuid = syncGuid, Chapter = "Text/Section0001.xhtml", Timestamp = DateTime.UtcNow });
                // This marking shares BookId and AccountId with the first, so only SyncGuid tells
                // the two apart.
                context.Markings.Add(new Marking { BookId = 1, AccountId = 1, SyncGuid = Guid.NewGuid(), Timestamp = DateTime.UtcNow });
                context.SaveChanges();
            }

            // A second context reads from the database instead of from entities the first one
            // still tracks.
            using (var context = new CALREVIODbContext())
            {
                // SingleOrDefault throws if more than one row matches, so this also checks that
                // the guid picks out one marking.
                var marking = context.Markings.SingleOrDefault(m => m.SyncGuid == syncGuid);

                Assert.NotNull(marking);
                Assert.Equal("Text/Section0001.xhtml", marking.Chapter);
            }
        }
    }
}
