/*
 * Two-value enum; Multiplayer is declared first, so its numeric value is 0.
 */
namespace lordeBex.Core
{
    public enum GameExeKind
    {
        Multiplayer,
        SinglePlayer
    }
}
