/*
 * Comparison outcomes: all the same, differing properties, or differing IDs.
 */
namespace GarroTra.Core.Model
{
    public enum CompareResultTypes
    {
        AllSame,
        PropertyDifferent,
        IDIsDifferent,
    }
}
