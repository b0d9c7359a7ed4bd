/*
 * Identifies the start menu, the join menu and the in-game menu.
 */
namespace thaums.GUI
{
    internal enum Menus
    {
        StartMenu,
        JoinMenu,
        InGameMenu
    }
}
