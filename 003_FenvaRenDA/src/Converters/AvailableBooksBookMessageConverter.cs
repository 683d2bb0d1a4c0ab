/*
 * Turns a book into a short localized status line for the list of available books, using texts
 * from LanguageResourcesManager.
 */
using FenvaRen.DA.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace FenvaRen.DA.Converters
{
    public class AvailableBooksBookMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a book; the cast throws for any other type.
            FenvaRen.Core.MainCommon.API.Objects.book book = (FenvaRen.Core.MainCommon.API.Objects.book) value;
            string result = "";

            // A future start date takes precedence over any end date. Dates use the invariant
            // culture's short date pattern whatever culture is passed in.
            if (book.IsStartDateInTheFuture())
            {
                result = LanguageResourcesManager.Instance.Starts + ": " + book.accountCodeStartDate.Value.ToString("d", CultureInfo.InvariantCulture);
            }
            else if(book.accountCodeEndDate.HasValue)
            {
                // An expired book shows its end date, one remaining day has its own text, and any
                // other count is passed to string.Format with _DaysRemaining.
                if (book.IsExpired())
                    result = LanguageResourcesManager.Instance.DateExpired + ": " + book.accountCodeEndDate.Value.ToString("d", CultureInfo.InvariantCulture);
                else if(book.DaysRemaining() == 1)
                    result = LanguageResourcesManager.Instance._1DayRemaining;
                else
                    result = string.Format(LanguageResourcesManager.Instance._DaysRemaining, book.DaysRemaining());
            }
 
            // With no future start and no end date, the result stays empty.
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
