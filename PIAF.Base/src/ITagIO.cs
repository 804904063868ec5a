using System;
using System.Collections.Generic;

namespace PIAF.Base
{
    /// <summary>
    /// Interface tags must implement to allow for data caching parallelization.
    /// </summary>
    public interface ITagIO
    {
        /// <summary>
        /// Read current data into the cache.
        ///
        /// This method must copy the values of the tags at the current time into the
        /// array element data[element] (i.e. element will be the second value of the
        /// KeyValuePair used).
        ///
        /// For example, assume this method gets tags = { (header_x.1_s, 0), (header_x.2_s, 0) }, then this
        /// method must copy the value of header_x.1_s into data[0], and header_x.2_s[j.1_s] into
        /// data[0].
        /// </summary>
        /// <param name="tags">List of tags to read from.</param>
        /// <param name="data">Data array to read the data to.</param>
        /// <param name="logger">Logger object.</param>
        void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, Object[] data, ILogger logger);

        /// <summary>
        /// Read historical data (continuous signals).
        ///
        /// This method must read data at the specified dates into the location of the
        /// data table preserving indexing, e.g.
        ///
        /// data[timeIndex][tagIndex] = tags[tagIndex](begin + timeIndex*interval) ,
        ///
        /// for timeIndex = [0, 1, ..., (end-begin) / interval].
        /// </summary>
        /// <param name="tags">Tags to read.</param>
        /// <param name="data">Location to write data to (dimensions data[TOTAL_SAMPLES][TOTAL_TAGS]).</param>
        /// <param name="begin">Begin sample.</param>
        /// <param name="interval">Time difference between two samples.</param>
        /// <param name="logger">Logger object.</param>
        void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger);

        /// <summary>
        /// Read batch data.
        /// </summary>
        /// <param name="tags">List of tags to read from.</param>
        /// <param name="data">Data array to read the data to.</param>
        /// <param name="batchId">Identifier string of the batch being read.</param>
        /// <param name="hint">Date/time hint for the batch, must be within +-5 minutes of actual date/time.</param>
        /// <param name="logger">Logger object.</param>
        void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, Object[] data, string batchId, DateTime hint, ILogger logger);

        /// <summary>
        ///  Read discrete batch data.
        /// </summary>
        /// <param name="tags">List of tags to read from.</param>
        /// <param name="data">Data array to read the data to.</param>
        /// <param name="batchId">Identifier string of the batch being read.</param>
        /// <param name="hint">Date/time hint for the batch, must be within +-5 minutes of actual date/time.</param>
        /// <param name="logger">Logger object.</param>
        void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger);

        /// <summary>
        /// Write historical (continuous) data.
        ///
        /// This method must write data from the specified dates from the location of the
        /// data table preserving indexing, e.g.
        ///
        /// tags[tagIndex](begin + timeIndex*interval) = data[timeIndex][tagIndex],
        ///
        /// for timeIndex = [0, 1, ..., (end-begin) / interval].
        /// </summary>
        /// <param name="tags">Tags to write to.</param>
        /// <param name="data">Location to read data from (dimensions data[TOTAL_SAMPLES][TOTAL_TAGS]).</param>
        /// <param name="begin">Date-time at which to start writing values to tags at.</param>
        /// <param name="interval">Interval with which to write (begin+interval, begin+interval*2, ...).</param>
        /// <param name="logger">Logger object.</param>
        void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger);

        /// <summary>
        /// Write batch data.
        /// </summary>
        /// <param name="tags">List of tags to write to.</param>
        /// <param name="data">Data containing values to write to tags.</param>
        /// <param name="batchId">Identifier string of the batch being written.</param>
        /// <param name="hint">Date/time hint for the batch, must be within +-5 minutes of actual date/time.</param>
        /// <param name="logger">Logger object.</param>
        void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger);
    }
}
