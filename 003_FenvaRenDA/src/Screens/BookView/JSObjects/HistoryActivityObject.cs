using Caliburn.Micro;
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.Core.DAL;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Events;
using FenvaRen.DA.Helpers;
using Newtonsoft.Json;
using System;

namespace FenvaRen.DA.Screens.BookView.JSObjects
{
    /// <summary>
    /// Records where the reader is in the book and passes the page's back and forward state to
    /// the history buttons.
    /// </summary>
    public class HistoryActivityObject
    {
        private readonly IEventAggregator _eventAggregator;

        public HistoryActivityObject(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Saves the position (a JSON position) as the account's last page read in the open book.
        /// </summary>
        public void AddLastPageRead(string positionModel)
        {
            var history = AutoMapper.Mapper.Map<position, EPubActivityHistory>(JsonConvert.DeserializeObject<position>(positionModel));
            history.AccountId = App.CurrentUser.UserInfo.ID;
            history.BookId = App.ActiveBookId;
            history.ActionType = (int)Enums.EPubHistoryActionTypes.LastPageRead;
            history.SyncGuid = Guid.NewGuid();
            history.Timestamp = DateTime.UtcNow;
            history.SyncIsRemoved = false;
            using (var db = new CALREVIODbContext())
            {
                db.EPubActivityHistories.Add(history);
                db.SaveChanges();
            }
        }

        public void SetPreviousNextButtons(bool historyPrevEnabled, bool historyNextEnabled)
        {
            _eventAggregator.PublishOnUIThread(new SetPreviousNextButtonEvent
            {
                HistoryPrevEnabled = historyPrevEnabled,
                HistoryNextEnabled = historyNextEnabled
            });
        }
    }
}
