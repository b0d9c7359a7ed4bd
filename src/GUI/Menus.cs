namespace thaums.GUI
{
    internal enum Menus
    {
        /// <summary>
        /// Identifies which menu is shown.
        /// </summary>
        StartMenu,
        JoinMenu,
        InGameMenu
    }
}
