/*
 * A XAML value converter that picks an entry from its Items list by an index computed from the
 * bound value, wrapping the index with a modulo. Because Items is the content property, entries
 * can be written as child elements. AlternatingConverter changes only the index mapping, turning a
 * bool into 0 or 1.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;

namespace Cytedex.Utils
{
    [ContentProperty("Items")]
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? index = valueToIndex(value);
            
            if (index != null)
            {
                // With 3 items, index 5 gives Items[2]. An empty Items list throws
                // DivideByZeroException, and a negative index gives a negative remainder, which is
                // out of range.
                return Items[(int)index % Items.Count];
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        List<object> items = new List<object>();
        public List<object> Items
        {
            get
            {
                return items;
            }
            set
            {
                // Copies into the existing list instead of replacing it, so the same list instance
                // is kept.
                items.Clear();
                foreach (object obj in value)
                {
                    items.Add(obj);
                }
            }
        }

        protected virtual int? valueToIndex(object value)
        {
            // Any non-int value yields null, so Convert returns null.
            return value as int?;
        }
    }

    public class AlternatingConverter : IndexConverter
    {
        protected override int? valueToIndex(object value)
        {
            // false maps to 0 and true maps to 1; a value that is not a bool throws on the cast.
            return (bool)value ? 1 : 0;
        }
    }
}
