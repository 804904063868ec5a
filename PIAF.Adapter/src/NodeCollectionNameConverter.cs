/*
 * Type converter that shows a list in a property grid as the ToString values of its items, joined
 * with ", ".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace PIAF.Adapter
{
    public class NodeCollectionNameConverter<T>: TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var collection = value as List<T>;
            if (destinationType == typeof(string))
            {
                // Two default Attribute entries, for example, display as: Attribute Equal "",
                // Attribute Equal "".
                return String.Join(", ", collection);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
