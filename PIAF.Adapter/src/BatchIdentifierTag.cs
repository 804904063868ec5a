/*
 * A tag whose value is the name of the batch active at the requested time, or null when that name
 * is null or empty.
 */
using System;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class BatchIdentifierTag : BatchInfoTag
    {
        public BatchIdentifierTag(EventFrameNode node) : base(node)
        {
        }

        public override string Name => "<EventFrameName>";

        public override object SelectValue(BatchInfo batchInfo, DateTime time)
        {
            if (!string.IsNullOrEmpty(batchInfo.name))
                return batchInfo.name;
            return null;
        }
    }
}
