/*
 * Event carrying a file name to show in a popup window, set by the constructor, plus search data
 * assigned afterwards.
 */
using FenvaRen.Core.MainCommon.API.Objects;
using FenvaRen.DA.DataClasses;

namespace FenvaRen.DA.Events
{
    public class ShowPopupWindowEvent
    {
        public string FileName { get; set; }

        public ShowPopupWindowEvent(string fileName)
        {
            this.FileName = fileName;
        }

        public SearchData SearchData { get; set; }
    }
}
