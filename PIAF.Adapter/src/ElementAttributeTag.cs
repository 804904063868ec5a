using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Time;

using PIAF.Base;

namespace PIAF.Adapter
{
    /// <summary>
    /// Represents an AF Element Attribute tag.
    /// </summary>
    public class ElementAttributeTag : ITag
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public ElementAttributeTag(AFAttribute attribute)
        {
            Attribute = attribute;
        }

        /// <summary>
        /// Gets the tag name.
        /// </summary>
        public string Name => Attribute.GetPath(Attribute.Element);

        /// <summary>
        /// Gets the last write timestamp.
        /// </summary>
        public DateTime UpdateTime => DateTime.UtcNow;

        /// <summary>
        /// Gets the <see cref="ElementAttributeTagIO"/> object.
        /// </summary>
        public ITagIO TagIO => ElementAttributeTagIO.Instance;

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        public AFAttribute Attribute { get; }
    }

    /// <summary>
    /// Represents an AF Element Attribute tag IO.
    /// </summary>
    public class ElementAttributeTagIO : ITagIO
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static ElementAttributeTagIO Instance { get; } = new ElementAttributeTagIO();

        /// <summary>
        /// Reads the tags current data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="logger">The logger.</param>
        public void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, object[] data, ILogger logger)
        {
            if (logger.ShouldLog(LogLevel.Debug))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                logger.LogMessage("ElementAttributeTagIO.ReadCurrentData", sb.ToString(), LogLevel.Debug);
            }

            // The attribute list follows the order of tags, and the index stored with each tag
            // selects the slot in data where its value goes.
            var attributeList = ToAttributeList(tags);
            AFValueHelper valueHelper = new AFValueHelper(logger);
            valueHelper.ToSimApiObjectArray(attributeList.GetValue(), tags, data);
        }

        /// <summary>
        /// Reads the tags historical data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="begin">The first timestamp.</param>
        /// <param name="interval">The interval between timestamps.</param>
        /// <param name="logger">The logger.</param>
        public void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
            var attributeList = ToAttributeList(tags);

            if (logger.ShouldLog(LogLevel.Debug))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                sb.Append(string.Format("begin: {0}\n", begin));
                sb.Append(string.Format("interval: {0}\n", interval));
                sb.Append(string.Format("count: {0}\n", data.Length));
                logger.LogMessage("ElementAttributeTagIO.ReadHistoricalData", sb.ToString(), LogLevel.Debug);
            }

            AFValueHelper valueHelper = new AFValueHelper(logger);
            // One GetValue call per row; row i is read at begin + i * interval. With begin 10:00,
            // interval 5 min and 3 rows, the times are 10:00, 10:05 and 10:10.
            DateTime time = begin;
            for (int i = 0; i < data.Length; ++i)
            {
                valueHelper.ToSimApiObjectArray(attributeList.GetValue(new AFTime(time)), tags, data[i]);

                time += interval;
            }
        }

        /// <summary>
        /// Reads the tags batch data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        /// <param name="logger">The logger.</param>
        public void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
            // Batch reads only log their arguments; data is left untouched.
            if (logger.ShouldLog(LogLevel.Debug))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                sb.Append("batchId: " + batchId + "\n");
                sb.Append(string.Format("hint: {0}\n", hint));
                logger.LogMessage("ElementAttributeTagIO.ReadBatchData", sb.ToString(), LogLevel.Debug);
            }
        }

        /// <summary>
        /// Reads the tags discrete data.
        /// </summary>
        /// <param name="tags">The tags to read.</param>
        /// <param name="data">The locations where the tag values should be stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        /// <param name="logger">The logger.</param>
        public void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger)
        {
            // Discrete reads only log their arguments; data is left untouched.
            if (logger.ShouldLog(LogLevel.Debug))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("tags: " + string.Join(", ", tags.Select(tag => tag.Key.Name)) + "\n");
                sb.Append("batchId: " + batchId + "\n");
                sb.Append(string.Format("hint: {0}\n", hint));
                logger.LogMessage("ElementAttributeTagIO.ReadDiscreteData", sb.ToString(), LogLevel.Debug);
            }
        }

        /// <summary>
        /// Writes the tags historical data.
        /// </summary>
        /// <param name="tags">The tags to write.</param>
        /// <param name="data">The location where the tag values are stored.</param>
        /// <param name="begin">The first timestamp.</param>
        /// <param name="interval">The interval between timestamps.</param>
        /// <param name="logger">The logger.</param>
        public void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
        }

        /// <summary>
        /// Writes the tags batch data.
        /// </summary>
        /// <param name="tags">The tags to write.</param>
        /// <param name="data">The locations where the tag values are stored.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="hint">The instant timestamp that defines the batch folder.</param>
        /// <param name="logger">The logger.</param>
        public void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
        }

        /// <summary>
        /// Converts the tags list to a <see cref="AFAttributeList"/> object.
        /// </summary>
        /// <param name="tags">The tags list.</param>
        /// <returns>The converted <see cref="AFAttributeList"/> object.</returns>
        private static AFAttributeList ToAttributeList(IList<KeyValuePair<ITag, int>> tags)
        {
            var attributeList = new AFAttributeList();

            foreach (var tag in tags)
            {
                attributeList.Add(((ElementAttributeTag)tag.Key).Attribute);
            }

            return attributeList;
        }
    }
}
