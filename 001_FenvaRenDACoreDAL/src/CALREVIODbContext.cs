/*
 * Entity Framework 6 context with one DbSet per table of the data layer, each mapping a model
 * class. The base constructor's "name=" form makes EF read the connection string of that name from
 * the application configuration, and it fails if no such entry exists.
 */
using System.Data.Entity;
using FenvaRen.DA.Core.DAL.Models;

namespace FenvaRen.DA.Core.DAL
{
    public class CALREVIODbContext : DbContext
    {
        public CALREVIODbContext() : base("name=SQLiteDbConnectionString")
        {
        }

        public virtual DbSet<Account> Accounts { get; set; }
        public virtual DbSet<AccountBook> AccountBooks { get; set; }
        public virtual DbSet<Book> Books { get; set; }
        public virtual DbSet<BookHtmlPage> BookHtmlPages { get; set; }
        public virtual DbSet<BookStyleSheet> BookStyleSheets { get; set; }
        public virtual DbSet<EPubActivityHistory> EPubActivityHistories { get; set; }
        public virtual DbSet<EPubPopupSetting> EPubPopupSettings { get; set; }
        public virtual DbSet<Marking> Markings { get; set; }
        public virtual DbSet<AppSetting> AppSettings { get; set; }
        public virtual DbSet<ApplicationSetting> ApplicationSettings { get; set; }
    }
}
