using System;
using System.Collections.Generic;

namespace PIAF.Base
{
    /// <summary>
    /// Interface node must implement to allow for data cachine parallelization.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// Get the node's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get the (sub-)nodes residing in this node.
        /// </summary>
        IEnumerable<INode> Nodes { get; }

        /// <summary>
        /// Get the data tags residing in this node.
        /// </summary>
        IEnumerable<ITag> Tags { get; }

        /// <summary>
        /// Get a list of active batches, including their starting dates.
        /// </summary>
        /// <param name="begin">Date/time at which to start searching the batch execution search.</param>
        /// <param name="end">Oldest date/time to stop searching the batch execution.</param>
        IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end);

        /// <summary>
        /// Find the given batch with the associated hint, returning information about starting
        /// and ending dates.
        /// </summary>
        /// <param name="batchId">Connection-specific unique batch-execution ID.</param>
        /// <param name="hint">Date/time hint, must match within +-5 minutes of the actual batch start.</param>
        BatchInfo GetBatchInfo(string batchId, DateTime hint);
    }
}
