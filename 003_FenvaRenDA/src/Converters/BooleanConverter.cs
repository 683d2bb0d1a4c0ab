/*
 * Base for converters that map a condition to one of two values of type T. M picks the test: for
 * bool the value must be true, and for string it must hold text that is not null or whitespace.
 * Subclasses fix the pair in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;


namespace FenvaRen.DA.Converters
{
    public class BooleanConverter<T, M> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (typeof(M) == typeof(bool))
                return value is bool && (bool)value ? True : False;
            if (typeof(M) == typeof(string))
                return value is string && !string.IsNullOrWhiteSpace(value.ToString()) ? True : False;
            // Any other M always gives False.
            return False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the value is a T equal to True; null or any other value gives
            // false.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }   
}
