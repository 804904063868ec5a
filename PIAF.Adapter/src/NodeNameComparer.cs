/*
 * Shared comparer that orders nodes by name with culture-invariant comparison; AddNode uses it to
 * keep child nodes sorted.
 */
using System;
using System.Collections.Generic;
using PIAF.Base;

namespace PIAF.Adapter
{
    internal sealed class NodeNameComparer: IComparer<INode>
    {
        public static NodeNameComparer Instance { get; } = new NodeNameComparer();
        public int Compare(INode lhs, INode rhs)
        {
            return string.Compare(lhs.Name, rhs.Name, StringComparison.InvariantCulture);
        }
    }
}
