/*
 * Tag backed directly by a PI point: its name comes from the point, and reads go through the
 * shared PIPointTagIO.
 */
using System;
using OSIsoft.AF.PI;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class PIPointTag: ITag
    {
        public PIPoint Point { get; }

        public PIPointTag(PIPoint point)
        {
            Point = point;
        }

        public virtual string Name => Point.Name;

        /// <summary>
        /// Queries the point's current value on every access and returns that value's timestamp in
        /// UTC.
        /// </summary>
        public DateTime UpdateTime => Point.CurrentValue().Timestamp.UtcTime;

        public ITagIO TagIO => PIPointTagIO.Instance;
    }
}
