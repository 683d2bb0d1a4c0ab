/*
 * Picks the button Style for a book message type from named styles in the application resources,
 * so a book's button color follows its status.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Data;

namespace FenvaRen.DA.Converters
{
    public class ColorBookButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bookMessageTypesId; the cast throws for anything else.
            var status = (FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId)value; 
            switch (status)
            {
                // Returning and returning in advance share the green style, while Free and already
                // downloaded share the dark green one.
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.toReturn:
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.returnedInAdvance:
                    return Application.Current.FindResource("GreenButton") as Style;
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.suspensionEnd:
                    return Application.Current.FindResource("YellowButton") as Style;
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.expirationDate:
                    return Application.Current.FindResource("LightBlueButton") as Style;
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.Free:
                case FenvaRen.Core.MainCommon.API.Objects.BookMessage.bookMessageTypesId.alreadyDownloaded:
                    return Application.Current.FindResource("DarkGreenButton") as Style;
                // Every other type falls back to the red style. FindResource throws if a key is
                // missing, and the as-cast gives null if the resource is not a Style.
                default:
                    return Application.Current.FindResource("RedButton") as Style;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
