/*
 * Names two read modes: through an attribute or directly through a PI point.
 */
namespace PIAF.Adapter
{
    public enum PIPointAttributeControl
    {
        ReadUsingAttribute,
        ReadUsingPIPoint
    }
}
