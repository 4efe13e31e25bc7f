/*
 * Internal names for four default setting categories, numbered 0 to 3.
 */
namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    internal enum DefaultCategory
    {
        DefaultOutputFileType,
        DefaultSuperElementKey,
        DefaultSuperElementNumber,
        DefaultTopSuperElementNumber
    }
}
