/*
 * Names the four screen states the game can be in.
 */
namespace Ixderen.WordTank
{
    internal enum ScreenMode
    {
        /// <summary>
        /// First member, so default(ScreenMode) is Menu.
        /// </summary>
        Menu,
        Playing,
        RoundComplete,
        Help
    }
}
