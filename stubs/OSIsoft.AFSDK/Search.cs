// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): the attribute value
// queries of OSIsoft.AF.Search.
using System;
using System.Globalization;
using System.Linq;
using OSIsoft.AF.Asset;

namespace OSIsoft.AF.Search
{
    public enum AFSearchOperator
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        In
    }

    public class AFAttributeValueQuery
    {
        /// <summary>The value is a text, or for In a string[] of texts.</summary>
        public AFAttributeValueQuery(AFAttributeTemplate attributeTemplate, AFSearchOperator searchOperator, object value)
        {
            AttributeTemplate = attributeTemplate;
            Operator = searchOperator;
            Value = value;
        }

        internal AFAttributeTemplate AttributeTemplate { get; }

        internal AFSearchOperator Operator { get; }

        internal object Value { get; }

        /// <summary>Numbers compare as numbers, anything else as text without regard to case.</summary>
        internal bool IsMatch(object value)
        {
            if (value == null)
                return false;
            if (Operator == AFSearchOperator.In)
                return ((string[])Value).Any(item => Compare(value, item) == 0);
            var comparison = Compare(value, Value);
            switch (Operator)
            {
                case AFSearchOperator.Equal: return comparison == 0;
                case AFSearchOperator.NotEqual: return comparison != 0;
                case AFSearchOperator.LessThan: return comparison < 0;
                case AFSearchOperator.LessThanOrEqual: return comparison <= 0;
                case AFSearchOperator.GreaterThan: return comparison > 0;
                default: return comparison >= 0;
            }
        }

        private static int Compare(object value, object wanted)
        {
            var text = value is AFEnumerationValue state ? state.Name : Convert.ToString(value, CultureInfo.InvariantCulture);
            var wantedText = Convert.ToString(wanted, CultureInfo.InvariantCulture);
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) &&
                double.TryParse(wantedText, NumberStyles.Float, CultureInfo.InvariantCulture, out var wantedNumber))
                return number.CompareTo(wantedNumber);
            return string.Compare(text, wantedText, StringComparison.OrdinalIgnoreCase);
        }
    }
}
