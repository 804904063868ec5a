/*
 * Base for tags computed from event-frame batches: each one reports the current UTC time as its
 * update time and is read through the one shared BatchInfoTagIO instance.
 */
using System;
using PIAF.Base;

namespace PIAF.Adapter
{
    public abstract class BatchInfoTag : ITag
    {
        public BatchInfoTag(EventFrameNode node)
        {
            Node = node;
        }

        public DateTime UpdateTime => DateTime.UtcNow;

        public ITagIO TagIO => BatchInfoTagIO.Instance;

        public abstract string Name { get; }

        public abstract object SelectValue(BatchInfo batchInfo, DateTime time);

        public EventFrameNode Node { get; }
    }
}
