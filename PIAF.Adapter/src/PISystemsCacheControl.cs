/*
 * Names two cache modes: one shared cache or an independent one each.
 */
namespace PIAF.Adapter
{
    public enum PISystemsCacheControl
    {
        SharedCache,
        IndependentCache
    }
}
