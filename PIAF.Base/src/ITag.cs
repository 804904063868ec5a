using System;

namespace PIAF.Base
{
    /// <summary>
    /// Interface tags must implement to allow for data cachine parallelization.
    /// </summary>
    public interface ITag
    {
        /// <summary>
        /// Get the tag's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Return time of latest update to this tag.
        /// </summary>
        DateTime UpdateTime { get; }

        /// <summary>
        /// Get the tag's IO-handling class.
        /// </summary>
        ITagIO TagIO { get; }
    }
}
