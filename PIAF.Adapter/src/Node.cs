/*
 * Tree node holding child nodes and tags over a shared connection. The base batch queries return
 * nothing; event-frame subclasses override them.
 */
using System;
using System.Collections.Generic;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using PIAF.Base;

namespace PIAF.Adapter
{
    public class Node: INode
    {
        private readonly List<INode> nodes = new List<INode>();
        private readonly List<ITag> tags = new List<ITag>();
        private readonly Connection connection;

        public Configuration Configuration => connection.Configuration;

        public Node(Connection connection, string name)
        {
            this.connection = connection;
            Name = name;
        }

        public string Name { get; }

        public IEnumerable<INode> Nodes => nodes;

        public IEnumerable<ITag> Tags => tags;

        /// <summary>
        /// Default: no batches.
        /// </summary>
        public virtual IList<BatchInfo> GetActiveBatches(DateTime begin, DateTime end)
        {
            return new List<BatchInfo>();
        }

        public virtual BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            return BatchInfo.Empty;
        }

        public void AddNode(Node node)
        {
            // A child's tags are sorted only when it is attached, so tags added to it afterwards
            // stay in insertion order.
            node.tags.Sort(TagNameComparer.Instance);
            nodes.Add(node);
            // Children are re-sorted by name after each insertion.
            nodes.Sort(NodeNameComparer.Instance);
        }

        protected void AddTag(ITag tag)
        {
            tags.Add(tag);
        }
    }
}
