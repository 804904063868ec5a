/*
 * Turns AF values read from PI into plain objects for the data array: numbers become float, text
 * stays string, enumeration states become their names, and anything bad, missing or of another
 * type becomes null. The array overloads place each converted value at the column index paired
 * with its tag, matching values to tags by position.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;
using System;
using System.Collections.Generic;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class AFValueHelper
    {
        public AFValueHelper(ILogger logger)
        {
            this.Logger = logger;
        }

        public ILogger Logger { get; }

        /// <summary>
        /// Bool and every numeric type, including Decimal and 64-bit integers, go through
        /// ValueAsSingle, so the result in that case is always a float.
        /// </summary>
        public object ToSimApiObject(AFValue value)
        {
            if (value == null || !value.IsGood || value.Value == null)
                return null;

            switch (value.ValueTypeCode)
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return value.ValueAsSingle();

                case TypeCode.Char:
                case TypeCode.String:
                    return value.Value.ToString();

                case TypeCode.Object:
                    if (value.Value is AFEnumerationValue enumVal)
                        return enumVal.Name;

                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The i-th value goes to data[tags[i].Value], so tags must have at least as many entries
        /// as values.
        /// </summary>
        public void ToSimApiObjectArray(IList<AFValue> values, IList<KeyValuePair<ITag, int>> tags, object[] data)
        {
            int i = 0;
            foreach (AFValue value in values)
                data[tags[i++].Value] = ToSimApiObject(value);
        }

        public void ToSimApiObjectArray(AFListResults<PIPoint, AFValue> results, IList<KeyValuePair<ITag, int>> tags, object[] data)
        {
            ToSimApiObjectArray(results.Results, tags, data);
        }
    }
}
