/*
 * Four host check outcomes; Reachable is 0, the default of an unset value.
 */
namespace lordeBex.Core
{
    public enum HostCheckStatus
    {
        Reachable,
        NoHost,
        Unreachable,
        PcOnly
    }
}
