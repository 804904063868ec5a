using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;

using PIAF.Base;

namespace PIAF.Adapter
{
    /// <summary>
    /// Represents an element attribute mapped to a PI Point tag.
    /// </summary>
    public class ElementAttributePIPointTag : PIPointTag
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="point">The PI Point.</param>
        /// <param name="attribute">The AF Element Attribute.</param>
        public ElementAttributePIPointTag(PIPoint point, AFAttribute attribute)
            : base(point)
        {
            Attribute = attribute;
        }

        /// <summary>
        /// Gets the tag name.
        /// </summary>
        public override string Name => Attribute.GetPath(Attribute.Element);

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        public AFAttribute Attribute { get; }
    }
}
