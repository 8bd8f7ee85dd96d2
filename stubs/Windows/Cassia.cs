// Stand-in for Cassia (not served here): the local terminal server holds the one console session
// of the session file.
using Velnotec.Stubs.Windows;

namespace Cassia;

/// <summary>
/// GetSessions here always gives one console session read from the session file, whereas Cassia
/// lists every session on the server.
/// </summary>
public enum ConnectionState
{
    Active,
    Disconnected
}

public interface ITerminalServicesManager
{
    ITerminalServer GetLocalServer();
}

public interface ITerminalServer
{
    void Open();
    IList<TerminalServicesSession> GetSessions();
}

public class TerminalServicesManager : ITerminalServicesManager
{
    public ITerminalServer GetLocalServer() => new LocalServer();

    class LocalServer : ITerminalServer
    {
        public void Open() { }

        public IList<TerminalServicesSession> GetSessions() => [new TerminalServicesSession(SessionFile.Read())];
    }
}

public class TerminalServicesSession(SessionFile state)
{
    public string WindowStationName => "Console";
    public ConnectionState ConnectionState => state.ConnectionState;
    public bool IsLocked => state.Locked;
    public DateTime? LastInputTime => (state.LastInputTime ?? DateTimeOffset.Now).LocalDateTime;

    public void Disconnect() => SessionFile.Update(s => s.ConnectionState = ConnectionState.Disconnected);
}
