/*
 * Names the launcher states that set the update button's label and input lock.
 */
namespace GameLauncher
{
    enum LauncherStatus
    {
        ready,
        failed,
        downloadingGame,
        downloadingUpdate,
        finishing,
        check, 
        GameDoesntDownload,
    }
}
