/*
 * Two uninstall outcomes; Restored is 0, the default of an unset value.
 */
namespace lordeBex.Core
{
    public enum UninstallResult
    {
        Restored,
        NeedsSteamVerify
    }
}
