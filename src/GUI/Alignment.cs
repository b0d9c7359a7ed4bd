namespace thaums.GUI
{
    internal enum Alignment
    {
        /// <summary>
        /// Start, Center and End place an item along an axis.
        /// </summary>
        Start,
        Center,
        End
    }
}
