/*
 * Five install states; NotInstalled is 0, the default of an unset value.
 */
namespace lordeBex.Core
{
    public enum InstallState
    {
        NotInstalled,
        Installed,
        UpdateAvailable,
        UnsupportedGame,
        NoGame
    }
}
