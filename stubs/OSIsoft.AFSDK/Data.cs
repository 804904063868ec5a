// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): OSIsoft.AF.Data.
namespace OSIsoft.AF.Data
{
    /// <summary>How a written value meets one already at its time: Replace overwrites it.</summary>
    public enum AFUpdateOption { Replace }
}
