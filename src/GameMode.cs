/*
 * Program phases; ActionSystem moves RunStartScreen to BeginStartScreen and RunGame to EndGame.
 */
namespace thaums
{
    internal enum GameMode
    {
        BeginStartScreen,
        RunStartScreen,
        BeginGame,
        RunGame,
        EndGame,
        ExitApplication
    }
}
