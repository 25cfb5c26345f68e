/*
 * Lists the outcomes of a proxy connectivity test, stored as a byte, ranging from a proxy that is
 * unset or unresolvable to success or a failed command.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.Win32;
using CalviRio;

namespace NordaTor.Internal
{
    public enum ProxyTestResult : byte
    {
        Unknown,
        ProxyNameResolutionFailure,
        ProxyNotSet,
        ProxyUnableToConnect,
        ProxyConnectSuccess,
        CommandExecuteFailure
    }
}
