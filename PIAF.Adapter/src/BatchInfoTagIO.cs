/*
 * Reads batch-derived tag values. It first loads the batches active over the requested span, once
 * per event-frame node, and sorts them by begin time. It then finds the batch covering each
 * requested instant. Current reads use a single instant, and historical reads fill one row per
 * interval step. Each tag's SelectValue turns the found batch into a value, and instants outside
 * any batch give null. Every tag passed in must be a BatchInfoTag, since PreparedData casts each
 * one.
 */
using System;
using System.Collections.Generic;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class BatchInfoTagIO : ITagIO
    {
        public static BatchInfoTagIO Instance { get; } = new BatchInfoTagIO();

        public void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, object[] data, ILogger logger)
        {
            // Begin and end are the same instant, so only batches active right now are loaded.
            var time = DateTime.UtcNow;
            var preparedData = new PreparedData(tags, time, time);
            foreach (var tag in tags)
                data[tag.Value] = preparedData.GetValue(tag.Key, time);
        }

        public void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
            // This is the last row's time: with 5 rows and a one-minute interval, end is begin
            // plus 4 minutes.
            var endTime = begin + TimeSpan.FromTicks(interval.Ticks * (data.Length - 1));
            var preparedData = new PreparedData(tags, begin, endTime);
            foreach (var tag in tags)
            {
                var time = begin;
                var index = 0;
                while (index < data.Length)
                {
                    data[index][tag.Value] = preparedData.GetValue(tag.Key, time);
                    index++;
                    time += interval;
                }
            }
        }

        public void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
        }

        public void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger)
        {
        }

        public void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
        }

        public void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
        }

        private class PreparedData
        {
            private readonly Dictionary<EventFrameNode, List<BatchInfo>> nodeDict = new Dictionary<EventFrameNode, List<BatchInfo>>();

            /// <summary>
            /// Tags sharing a node reuse one sorted list, so each node is queried once per read;
            /// tags with no node are skipped and later read as null.
            /// </summary>
            public PreparedData(IList<KeyValuePair<ITag, int>> tags, DateTime begin, DateTime end)
            {
                foreach (var tag in tags)
                {
                    var batchInfoTag = (BatchInfoTag)tag.Key;
                    var node = batchInfoTag.Node;
                    if (node == null)
                        continue;
                    if (!nodeDict.ContainsKey(node))
                    {
                        var list = new List<BatchInfo>(node.GetActiveBatches(begin, end));
                        if (list.Count > 0)
                            list.Sort(comparer);
                        nodeDict.Add(node, list);
                    }
                }
            }

            public object GetValue(ITag tag, DateTime time)
            {
                var batchInfoTag = (BatchInfoTag)tag;
                EventFrameNode node = batchInfoTag.Node;
                List<BatchInfo> batchInfos;
                if (node != null && nodeDict.TryGetValue(node, out batchInfos) && batchInfos?.Count > 0)
                {
                    // Finds the last batch beginning at or before time. With batches beginning at
                    // 08:00 and 10:00, a time of 09:00 gives ~1, so index 0 is used. A time of
                    // 07:00 gives ~0, which leaves no candidate, so the result is null.
                    var index = batchInfos.BinarySearch(new BatchInfo(string.Empty, time), comparer);
                    if (index >= 0 || ~index - 1 >= 0)
                    {
                        BatchInfo batchInfo = batchInfos[index >= 0 ? index : ~index - 1];
                        // A default or maximum end marks a batch that is still running; otherwise
                        // a time past the end gives null.
                        if (batchInfo.end.Ticks <= 0 || batchInfo.end == DateTime.MaxValue || time <= batchInfo.end)
                            return batchInfoTag.SelectValue(batchInfo, time);
                    }
                }

                return null;
            }

            private class BatchInfoComparer : IComparer<BatchInfo>
            {
                public int Compare(BatchInfo lhs, BatchInfo rhs)
                {
                    return lhs.begin.CompareTo(rhs.begin);
                }
            }
            
            private readonly BatchInfoComparer comparer = new BatchInfoComparer();
        }
    }
}
