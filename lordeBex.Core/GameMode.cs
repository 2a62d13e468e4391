/*
 * Same two cases as GameExeKind in reverse order, so numeric values differ between them.
 */
namespace lordeBex.Core
{
    public enum GameMode
    {
        SinglePlayer,
        Multiplayer
    }
}
