/*
 * A tag giving the time elapsed since the active batch began, in seconds multiplied by a scale.
 */
using System;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class BatchDurationTag : BatchInfoTag
    {
        private readonly double scale;
        
        public BatchDurationTag(EventFrameNode node, string name, double scale) : base(node)
        {
            Name = name;
            this.scale = scale;
        }

        public override string Name { get; }

        /// <summary>
        /// With scale 1/60, a time 90 seconds after begin yields 1.5; an unnamed batch yields null.
        /// </summary>
        public override object SelectValue(BatchInfo batchInfo, DateTime time)
        {
            return string.IsNullOrEmpty(batchInfo.name) 
                ? null
                : (object)(scale * (time - batchInfo.begin).TotalSeconds);
        }
    }
}
