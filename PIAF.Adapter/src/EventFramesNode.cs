/*
 * Batch node named "Event Frames" that lists every event frame in the database overlapping the
 * requested range, with no element, category or template filter. Both batch queries use
 * GetEventFrames. GetEventFrames sorts results by end time, returns at most MaxQueryEventFrames
 * frames, and logs and rethrows any search error.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using PIAF.Base;
using System;
using System.Collections.Generic;

namespace PIAF.Adapter
{
    public class EventFramesNode: EventFrameNode
    {
        private readonly ILogger logger;
        private readonly AFDatabase database;

        public EventFramesNode(ILogger logger, Connection connection, AFDatabase database, int maxQueryItems)
            : base(connection, "Event Frames", maxQueryItems)
        {
            this.logger = logger;
            this.database = database;
        }

        public override IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end)
        {
            // "*" matches every name, so each overlapping frame in the database becomes a batch.
            return EventFramesToBatchInfos(GetEventFrames("*", begin, end));
        }

        public override BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            // Searches from the hint with no upper bound for frames named batchId, and returns the
            // earliest-ending one.
            return EventFramesToBatchInfo(GetEventFrames(batchId, hint, DateTime.MaxValue));
        }

        private AFNamedCollectionList<AFEventFrame> GetEventFrames(string nameFilter, DateTime startTime, DateTime endTime)
        {
            try
            {
                // DateTime.MaxValue means open-ended; the configured placeholder is passed instead
                // of an AFTime.
                object searchEndTime = endTime == DateTime.MaxValue ? (object)Configuration.EventFrameSearchFutureEndTimePlaceholder : new AFTime(endTime);
                // The explicit casts select the overload in which the element, category, template
                // and duration filters are all left out.
                AFNamedCollectionList<AFEventFrame> eventFrames = AFEventFrame.FindEventFrames(database, null, AFSearchMode.Overlapped, new AFTime(startTime), searchEndTime, nameFilter, (string)null, (AFCategory)null, (AFElementTemplate)null, (AFDurationQuery[])null, false, AFSortField.EndTime, AFSortOrder.Ascending, 0, MaxQueryEventFrames);
                // Exactly reaching the cap is reported as possible truncation.
                if (eventFrames.Count == MaxQueryEventFrames)
                {
                    logger.LogMessage("EventFramesNode.GetEventFrames", $"The query returned the currently configured maximum items per query ({MaxQueryEventFrames}). Some event frames may be missing. Consider changing the setting.", LogLevel.Warning);
                }
                return eventFrames;
            }
            catch (Exception e)
            {
                logger.LogMessage("EventFramesNode.GetEventFrames", $"Error: {e.Message}", LogLevel.Error);
                throw;
            }
        }
    }
}
