/*
 * Entity for one account row. It holds credentials and a token, reading preferences such as font
 * and pane widths, and login and sync timestamps. It also holds the one-to-many links to the
 * account's books, activity history, popup settings and markings. The caller supplies the key; the
 * database does not generate it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenvaRen.DA.Core.DAL.Models
{
    public class Account
    {
        /// <summary>
        /// Collections start empty so code can add children to a new account before it is saved,
        /// instead of finding null.
        /// </summary>
        public Account()
        {
            AccountBooks = new List<AccountBook>();
            EPubActivityHistories = new List<EPubActivityHistory>();
            EPubPopupSettings = new List<EPubPopupSetting>();
            Markings = new List<Marking>();
        }

        /// <summary>
        /// With None, EF inserts whatever AccountId is set, so an id left at 0 on two new accounts
        /// would collide on key 0.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public int AccountId { get; set; }

        public int AccountApplicationId { set; get; }
        public string AccessToken { set; get; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int FontSize { get; set; }
        public string FontColor { get; set; }
        public string BackgroundColor { get; set; }
        public byte? PageView { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime LastLoginTimestamp { get; set; }
        public DateTime LastSync { get; set; }
        public bool RememberMe { get; set; }
        public bool IsLogged { get; set; }
        public float? ReferenceMapWidth { get; set; }
        public float? TableOfContentWidth { get; set; }
        public float? SearchResultWidth { get; set; }
        public int ActiveGetTypeEnum { get; set; }
        public DateTime? MyBooksExpiredButton_LastUpdateText_DateTime { get; set; }
        public DateTime? MyBooksExpiredButton_LastClick_DateTime { get; set; }

        /// <summary>
        /// These are virtual so EF6 proxies can lazy-load each collection on first access while the
        /// context is still open.
        /// </summary>
        public virtual ICollection<AccountBook> AccountBooks { get; set; }
        public virtual ICollection<EPubActivityHistory> EPubActivityHistories { get; set; }
        public virtual ICollection<EPubPopupSetting> EPubPopupSettings { get; set; }
        public virtual ICollection<Marking> Markings { get; set; }
    }
}
