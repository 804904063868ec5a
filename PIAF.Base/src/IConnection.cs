using System;
using System.Collections.Generic;

namespace PIAF.Base
{
    /// <summary>
    /// Interface background-cache modules should use to provide caching functionalities.
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// Get the current time (in UTC time base).
        /// </summary>
        DateTime CurrentTime { get; }

        /// <summary>
        /// List of nodes for this background-cache module.
        /// </summary>
        IEnumerable<INode> Nodes { get; }

        /// <summary>
        /// Read current data into the cache.
        ///
        /// This method must copy the value of the specified tags at the time of the call
        /// into data (one tag per element).
        ///
        /// For example, if the array 'TT23' is passed in, the method must copy the contents
        /// of TT23[CurrentTime] into data[0].
        /// </summary>
        /// <param name="tags">List of data tags to read.</param>
        /// <param name="data">Array of data to read the data into.</param>
        void ReadCurrentData(ITag[] tags, object[] data);

        /// <summary>
        /// Read historical data (signals) into the cache.
        ///
        /// This method must copy the values of each tag into the corresponding element of  data, i.e.
        /// data[timeIndex][tagIndex] = tag_tagIndex(beginDate + timeIndex*interval)
        ///
        /// For example, begin = Sunday, 01-Jan-2000 00:00:00,
        /// interval = 00:00:10   // ten seconds,
        /// then
        /// data[0] = tag x value at 01-Jan-2000 00:00:00,
        /// data[1] = tag x value at 01-Jan-2000 00:00:10,
        /// data[2] = tag x value at 01-Jan-2000 00:00:20, ...
        /// </summary>
        /// <param name="tags">Tags to read from.</param>
        /// <param name="data">Location to write data to (dimensions data[TOTAL_SAMPLES][TOTAL_TAGS]).</param>
        /// <param name="begin">Begin sample.</param>
        /// <param name="interval">Time difference between two samples.</param>
        void ReadHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval);

        /// <summary>
        /// Read batch data into the cache.
        ///
        /// This method must copy the values of each tag at the specified batch at the time of the call
        /// into the corresponding element of data, e.g.
        /// data[0] = value of tags[0] at batch identified by batchId, at the current time, etc.
        /// </summary>
        /// <param name="tags">List of data tags to read.</param>
        /// <param name="data">Array of data to read the data into.</param>
        /// <param name="batchId">Name of the batch to read data from.</param>
        /// <param name="hint">Time hint for the current batch execution (must be within a +-5 minute window
        /// of the true execution).</param>
        void ReadBatchData(ITag[] tags, object[] data, string batchId, DateTime hint);

        /// <summary>
        /// Read discrete batch data into the cache.
        ///
        /// This method must copy the values of the specified tags at the specified batch during its full
        /// lifetime into the corresponding element of data, e.g.
        /// data[0][0] = tags[0] at batch id 'batchId+0', data[0][1] = tags[1] at that batch, etc.,
        /// data[1][0] = tags[0] at batch id 'batchId+1', etc.
        /// </summary>
        /// <param name="tags">List of tags to read.</param>
        /// <param name="data">Data table (dimensions must be data[TOTAL_BATCH_INSTANCES][TOTAL_TAGS]).</param>
        /// <param name="batchId">Name of the batch to read data from.</param>
        /// <param name="hint">Time hint for the current batch execution (must be within a +-5 minute window
        /// of the true execution).</param>
        void ReadDiscreteData(ITag[] tags, object[][] data, string batchId, DateTime hint);

        /// <summary>
        /// Write historical data (signals) from the list of tags passed in into this cache.
        ///
        /// This method implements the opposite behaviour as ReadHistoricalData, i.e.:
        /// tag_tagIndex(beginDate + timeIndex*interval) = data[timeIndex][tagIndex].
        /// </summary>
        /// <param name="tags">Tags to write to.</param>
        /// <param name="data">Location to read data from (dimensions data[TOTAL_SAMPLES][TOTAL_TAGS]).</param>
        /// <param name="begin">Date-time at which to start writing values to tags at.</param>
        /// <param name="interval">Interval with which to write (begin+interval, begin+interval*2, ...).</param>
        void WriteHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval);

        /// <summary>
        /// Write batch data into this cache.
        ///
        /// This method implements the opposite behaviour as ReadBatchData, i.e.:
        /// tags[0] = data[0] on batch 'batchId', at the current time.
        /// </summary>
        /// <param name="tags">List of data tags to write.</param>
        /// <param name="data">Array of data to read the data from.</param>
        /// <param name="batchId">Name of the batch to write the data to.</param>
        /// <param name="hint">Time hint for the current batch execution (must be within a +-5 minute window
        /// of the true execution).</param>
        void WriteBatchData(ITag[] tags, object[] data, string batchId, DateTime hint);
    }
}
