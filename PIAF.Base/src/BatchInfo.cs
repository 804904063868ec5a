using System;

namespace PIAF.Base
{
    /// <summary>
    ///  Holds information about a batch - begin time, (optionally) end-time, name, etc.
    /// </summary>
    public struct BatchInfo
    {
        /// <summary>
        /// Create a batch-information structure.
        /// </summary>
        /// <param name="name">Name of the batch, in the PI-AF context.</param>
        /// <param name="begin">Date-time of start of batch.</param>
        /// <param name="end">Date-time of end of batch.</param>
        public BatchInfo(string name, DateTime begin, DateTime end)
        {
            // A struct constructor must assign every field before it returns, so all three are set
            // here.
            this.name = name;
            this.begin = begin;
            // The end may be Constants.EmptyDateTime, which means the batch has no known end yet.
            this.end = end;
        }

        /// <summary>
        /// Create a batch-information structure without an explicit end-time.
        /// </summary>
        /// <param name="name">Name of the batch, in the PI-AF context.</param>
        /// <param name="begin">Date-time of start of batch.</param>
        public BatchInfo(string name, DateTime begin) : this(name, begin, Constants.EmptyDateTime)
        {
        }

        /// <summary>
        /// Name of the batch, in the PI-AF context.
        /// </summary>
        public string name;

        /// <summary>
        /// Date-time of start of batch.
        /// </summary>
        public DateTime begin;

        /// <summary>
        /// Date-time of end of batch.
        /// </summary>
        public DateTime end;

        /// <summary>
        /// Special empty batch-information structure.
        ///
        /// This will be returned, for example, by functions searching for batch-information
        /// when no such batch has been found.
        /// </summary>
        public static readonly BatchInfo Empty = new BatchInfo("", Constants.EmptyDateTime);
    }
}
