/*
 * Orders tags by name, and one shared instance serves all callers.
 */
using System;
using System.Collections.Generic;
using PIAF.Base;
namespace PIAF.Adapter
{
    internal sealed class TagNameComparer : IComparer<ITag>
    {
        public static TagNameComparer Instance { get; } = new TagNameComparer();

        public int Compare(ITag lhs, ITag rhs)
        {
            // Uses a case-sensitive, culture-invariant comparison; a null name sorts before any
            // non-null name.
            return string.Compare(lhs.Name, rhs.Name, StringComparison.InvariantCulture);
        }
        
    }
}
