// Stand-in for the delegates of the Windows Media Player remote library (WMPRemote.dll).
using System;

namespace WMPRemote.Delegates
{
    /// <summary>
    /// Tells that the service needs the remote control (install) or is done with it (uninstall).
    /// </summary>
    public delegate void RemoteNotifier();

    public delegate void LogNotifier(string message);

    public delegate void ErrorNotifier(string message, Exception exc);
}
