/*
 * Placement along an axis: at the start, centred, or at the end.
 */
namespace thaums.GUI
{
    internal enum Alignment
    {
        Start,
        Center,
        End
    }
}
