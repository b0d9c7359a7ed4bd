namespace thaums.Render
{
    internal enum CommandType
    {
        /// <summary>
        /// The kind of draw that a display command performs.
        /// </summary>
        DrawImage,
        DrawText,
        DrawBox
    }
}
