/*
 * Base for nodes whose batches are AF event frames. It adds the batch id and duration tags that
 * every such node shares. It also supplies helpers that turn search results into BatchInfo values
 * and normalize "*" filter settings.
 */
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using PIAF.Base;
using System;
using System.Collections.Generic;
using OSIsoft.AF;

namespace PIAF.Adapter
{
    public class EventFrameNode: Node
    {
        /// <summary>
        /// Upper bound on event frames per search. Subclasses pass it as the page size and log a
        /// warning when a result reaches it.
        /// </summary>
        public readonly int MaxQueryEventFrames;

        public EventFrameNode(Connection connection, string name, int maxQueryEventFrames)
            : base(connection, name)
        {
            MaxQueryEventFrames = maxQueryEventFrames;
            AddTag(new BatchIdentifierTag(this));
            // The last argument is the reciprocal of the seconds per unit: 1, 1/60, 1/3600 and
            // 1/86400 for the s, min, h and d tags.
            AddTag(new BatchDurationTag(this, "<EventFrameDuration(s)>", 1));
            AddTag(new BatchDurationTag(this, "<EventFrameDuration(min)>", 1 / 60.0));
            AddTag(new BatchDurationTag(this, "<EventFrameDuration(h)>", 1 / 3600.0));
            AddTag(new BatchDurationTag(this, "<EventFrameDuration(d)>", 1 / 86400.0));
        }

        protected static BatchInfo EventFrameToBatchInfo(AFEventFrame eventFrame)
        {
            // An end time of AFTime.MaxValue marks a frame that has not ended, so its batch is
            // built without an end time.
            return eventFrame.EndTime == AFTime.MaxValue ?
                new BatchInfo(eventFrame.Name, eventFrame.StartTime.UtcTime) :
                new BatchInfo(eventFrame.Name, eventFrame.StartTime.UtcTime, eventFrame.EndTime.UtcTime);
        }

        protected static IList<BatchInfo> EventFramesToBatchInfos(AFNamedCollectionList<AFEventFrame> eventFrames)
        {
            List<BatchInfo> infos = new List<BatchInfo>(eventFrames == null ? 0 : eventFrames.Count);
            if (eventFrames != null)
            {
                foreach (AFEventFrame eventFrame in eventFrames)
                {
                    infos.Add(EventFrameToBatchInfo(eventFrame));
                }
            }
            return infos;
        }

        protected static BatchInfo EventFramesToBatchInfo(AFCollection<AFEventFrame> eventFrames)
        {
            // Only the first frame is used. Callers sort by ascending end time, so this is the
            // earliest-ending match.
            return eventFrames == null || eventFrames.Count < 1 ? BatchInfo.Empty : EventFrameToBatchInfo(eventFrames[0]);
        }

        /// <summary>
        /// Null, empty or "*" return "", and any other text is returned unchanged. Callers treat ""
        /// as no filter.
        /// </summary>
        protected static string GetInterpretedString(string name)
        {
            return string.IsNullOrEmpty(name) || name == "*" ? "" : name;
        }
    }
}
