// Stand-in for Microsoft.Win32.SystemEvents, which throws off Windows: the session-switch event,
// raised when the Vanara stand-in locks the session.
namespace Microsoft.Win32;

public enum SessionSwitchReason
{
    SessionLock = 7
}

public class SessionSwitchEventArgs(SessionSwitchReason reason) : EventArgs
{
    public SessionSwitchReason Reason { get; } = reason;
}

public delegate void SessionSwitchEventHandler(object sender, SessionSwitchEventArgs e);

public static class SystemEvents
{
    public static event SessionSwitchEventHandler? SessionSwitch;

    internal static void OnSessionSwitch(SessionSwitchReason reason) => SessionSwitch?.Invoke(typeof(SystemEvents), new SessionSwitchEventArgs(reason));
}
