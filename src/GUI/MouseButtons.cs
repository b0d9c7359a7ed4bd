/*
 * Names the left and right mouse buttons for GUI input.
 */
namespace thaums.GUI
{
    internal enum MouseButtons
    {
        Left,
        Right
    }
}
