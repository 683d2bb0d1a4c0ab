/*
 * A language menu entry; ChangeCulture publishes a culture-change event on the current thread with
 * the Culture of the item passed as sender.
 */
using Caliburn.Micro;
using FenvaRen.DA.Events;

namespace FenvaRen.DA.Helpers
{
    public class CultureMenuItem
    {
        public string Culture { get; set; }
        public string Language { get; set; }
        public bool IsSelected { get; set; }
        public void ChangeCulture(CultureMenuItem sender)
        {
            App.EventAggregator.PublishOnCurrentThread(new CultureMenuItem_ChangeCulture_Event { Culture = sender.Culture });
        }
    }
}
