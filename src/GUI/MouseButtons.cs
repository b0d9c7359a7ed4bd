namespace thaums.GUI
{
    internal enum MouseButtons
    {
        /// <summary>
        /// The mouse buttons the GUI tells apart.
        /// </summary>
        Left,
        Right
    }
}
