/*
 * Kinds of display command: draw an image, text or a box.
 */
namespace thaums.Render
{
    internal enum CommandType
    {
        DrawImage,
        DrawText,
        DrawBox
    }
}
