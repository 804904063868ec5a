/*
 * Reads and writes PI archive data for a list of tags, where each tag is paired with a column
 * index into caller-supplied row arrays. Every operation first turns the tag list into a
 * PIPointList in the same order, so the j-th point belongs to tags[j], and that tag's index picks
 * the slot in each row. Reads hand the returned AF values to AFValueHelper, which converts them
 * and places them. Current and batch reads fill one row; historical reads fill one row per
 * timestamp. Writes go the other way: each cell is converted to an AFValue by point type, cells
 * that can't be converted are dropped, and the rest replace archive values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;
using PIAF.Base;

namespace PIAF.Adapter
{
    /// <summary>
    /// Has no fields, so the single shared Instance can serve every caller.
    /// </summary>
    public class PIPointTagIO : ITagIO
    {
        public static PIPointTagIO Instance { get; } = new PIPointTagIO();

        public void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, object[] data, ILogger logger)
        {
            // The message is built only when debug logging is on, which spares the string joining
            // on normal reads.
            if (logger.ShouldLog(LogLevel.Debug))
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                logger.LogMessage(nameof(PIPointTagIO)+ "." +nameof(ReadCurrentData), stringBuilder.ToString(), LogLevel.Debug);
            }

            // Every key must be a PIPointTag, because ToPIPointList casts each one and any other
            // ITag throws InvalidCastException.
            var piPointList = ToPIPointList(tags);
            var valueHelper = new AFValueHelper(logger);
            valueHelper.ToSimApiObjectArray(piPointList.CurrentValue(), tags, data);
        }


        /// <summary>
        /// Read Historical data for the given tags list, begin timestamp
        /// and interval. The outer length is the number of timestamps in 
        /// the given time range and the size of each data row is the 
        /// number of given tags
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="data"></param>
        /// <param name="begin"></param>
        /// <param name="interval"></param>
        /// <param name="logger">Logger instance</param>
        public void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data,
            DateTime begin, TimeSpan interval, ILogger logger)
        {
            if (logger.ShouldLog(LogLevel.Debug))
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                stringBuilder.Append(string.Format("begin: {0}\n", begin));
                stringBuilder.Append(string.Format("interval: {0}\n", interval));
                stringBuilder.Append(string.Format("count: {0}\n", data.Length));
                logger.LogMessage(nameof(PIPointTagIO) + "." + nameof(ReadHistoricalData), stringBuilder.ToString(), LogLevel.Debug);
            }

            var piPointList = ToPIPointList(tags);
            var valueHelper = new AFValueHelper(logger);

            // With one row there is no span to divide, so a single interpolated value at begin is
            // read for all points in one bulk call.
            if (data.Length == 1)
            {
                valueHelper.ToSimApiObjectArray(piPointList.InterpolatedValue(begin), tags, data[0]);
            }
            else
            {
                // The last row's time is reached by stepping the interval once per gap. For
                // example, begin 10:00, interval 5 min and 4 rows give end 10:15, with rows at
                // 10:00, 10:05, 10:10 and 10:15.
                var end = begin + TimeSpan.FromTicks(interval.Ticks * (data.Length - 1));
                // j follows the tag list, and the point list is in the same order, so tags[j] is
                // the tag for the current point.
                var j = 0;
                foreach (var point in piPointList)
                {
                    // Asking for data.Length evenly spaced values over the range, with both ends
                    // included, lines each value up with one row. The empty filter expression
                    // applies no filter.
                    var histValues = point.InterpolatedValuesByCount(new AFTimeRange(begin, end), data.Length, "", false);

                    var i = 0;
                    foreach (var value in histValues)
                    {
                        // The i-th returned value goes to row i, in the column that this tag owns.
                        data[i++][tags[j].Value] = valueHelper.ToSimApiObject(value);
                    }

                    j++;
                }
            }

        }

        /// <summary>
        /// Read interpolated values at hint for the given tags
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="data"></param>
        /// <param name="batchId"></param>
        /// <param name="hint"></param>
        public void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
            // batchId is only logged; the read depends only on the hint time.
            if (logger.ShouldLog(LogLevel.Debug))
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                stringBuilder.Append("batchId: " + batchId + "\n");
                stringBuilder.Append(string.Format("hint: {0}\n", hint));
                logger.LogMessage(nameof(PIPointTagIO) + "." + nameof(ReadBatchData), stringBuilder.ToString(), LogLevel.Debug);
            }
            
            var piPointList = ToPIPointList(tags);
            var valueHelper = new AFValueHelper(logger);
            valueHelper.ToSimApiObjectArray(piPointList.InterpolatedValue(hint), tags, data);
        }


        /// <summary>
        /// Logs the request for the given tags and batchid; no data is read
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="data"></param>
        /// <param name="batchId"></param>
        /// <param name="hint"></param>
        public void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger)
        {
            if (logger.ShouldLog(LogLevel.Debug))
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                stringBuilder.Append("batchId: " + batchId + "\n");
                stringBuilder.Append(string.Format("hint: {0}\n", hint));
                logger.LogMessage(nameof(PIPointTagIO) + "." + nameof(ReadDiscreteData), stringBuilder.ToString(), LogLevel.Debug);
            }
        }

        /// <summary>
        /// Transposes the rows: for each point, its column is copied into a one-dimensional buffer
        /// and then written as a time series starting at begin, one interval apart. No debug
        /// logging is done here.
        /// </summary>
        public void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
            var piPointList = ToPIPointList(tags);
            var time = new AFTime(begin);
            var span = new AFTimeSpan(interval);
            // The buffer is shared by all points; each pass overwrites every slot, so nothing
            // carries over from the previous point.
            var dataBuffer = new object[data.Length];
            var j = 0;

            foreach (var point in piPointList)
            {
                for (var i = 0; i < data.Length; ++i)
                {
                    dataBuffer[i] = data[i][tags[j].Value];
                }

                var values = ToAFValues(dataBuffer, time, span, point);
                // A null result means no cell converted, so that point is skipped. Replace
                // overwrites archive values that already exist at the same timestamps.
                if (values != null)
                {
                    point.UpdateValues(values, AFUpdateOption.Replace);
                }
                j++;
            }
        }
        /// <summary>
        /// Writes one value per tag, all stamped at hint; batchId is not used.
        /// </summary>
        public void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
            var piPointList = ToPIPointList(tags);
            var time = new AFTime(hint);
            var j = 0;

            foreach (var point in piPointList)
            {
                var value = ToAFValue(data[tags[j].Value], time, point);
                if (value != null)
                {
                    point.UpdateValue(value, AFUpdateOption.Replace);
                }
                j++;
            }
        }

        /// <summary>
        /// Keeps the order of tags, which the callers' j counters rely on.
        /// </summary>
        private static PIPointList ToPIPointList(IList<KeyValuePair<ITag, int>> tags)
        {
            var piPointList = new PIPointList();
            foreach (var tag in tags)
            {
                piPointList.Add(((PIPointTag)tag.Key).Point);
            }

            return piPointList;
        }

        /// <summary>
        /// Converts by the point's type. Numeric points take a string that double.TryParse accepts,
        /// or a boxed float or double; any other value, including an int or text such as "abc",
        /// gives null. String points store o.ToString(). Digital points look up the state whose
        /// name matches o.ToString() in the point's state set. Point types not listed give null.
        /// </summary>
        private static AFValue ToAFValue(object o, AFTime time, PIPoint point)
        {
            switch (point.PointType)
            {
                // float sim data type
                case PIPointType.Float16:
                case PIPointType.Float64:
                case PIPointType.Int16:
                case PIPointType.Float32:
                case PIPointType.Int32:
                    {
                        if (o is string)
                        {
                            double val;
                            if (double.TryParse((string)o, out val))
                            {
                                return new AFValue(val, time);
                            }
                        }
                        else if (o is float)
                        {
                            return new AFValue(o, time);
                        }
                        else if (o is double)
                        {
                            return new AFValue(o, time);
                        }
                        return null;
                    }

                // string sim data type
                case PIPointType.String:
                    return new AFValue(o.ToString(), time);

                // state based sim data type
                case PIPointType.Digital:
                    return new AFValue(point.GetStateSet()[o.ToString()], time);
            }
            return null;
        }

        /// <summary>
        /// The timestamp advances for every cell, even skipped ones, so each kept value keeps its
        /// own row's time. For example, begin 10:00, interval 1 min and cells [1.0, "x", 2.0] give
        /// values at 10:00 and 10:02. An empty result comes back as null, so callers skip the
        /// update.
        /// </summary>
        private static AFValues ToAFValues(object[] data, AFTime begin, AFTimeSpan interval, PIPoint point)
        {
            var values = new AFValues();
            for (var i = 0; i < data.Length; ++i)
            {
                var value = ToAFValue(data[i], begin, point);
                if (value != null)
                {
                    values.Add(value);
                }

                begin += interval;
            }
            return values.Count <= 0 ? null : values;
        }
    }
}
