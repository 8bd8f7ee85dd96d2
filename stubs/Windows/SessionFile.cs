// Stand-in for the Windows host: this machine has no Windows, so the one console session that the
// service watches and commands lives in a small JSON file, read on every call. A person or a test
// unlocks the session or sets its last input by editing the file. A missing file means unlocked,
// last input now.
using System.Text.Json;
using System.Text.Json.Serialization;
using Cassia;

namespace Velnotec.Stubs.Windows;

public class SessionFile
{
    public bool Locked { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter<ConnectionState>))]
    public ConnectionState ConnectionState { get; set; } = ConnectionState.Active;

    public DateTimeOffset? LastInputTime { get; set; }

    public string? ExitRequest { get; set; }

    /// <summary>
    /// Beside the service's settings file, unless VELNOTEC_SESSION_FILE names another path.
    /// </summary>
    public static string FilePath =>
        Environment.GetEnvironmentVariable("VELNOTEC_SESSION_FILE")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Velnotec", "session.json");

    /// <summary>
    /// A file caught half written by a person's editor is read again.
    /// </summary>
    public static SessionFile Read()
    {
        for (var attempt = 1; ; attempt++)
        {
            if (!File.Exists(FilePath))
                return new SessionFile();
            try
            {
                return JsonSerializer.Deserialize<SessionFile>(File.ReadAllText(FilePath)) ?? new SessionFile();
            }
            catch (JsonException) when (attempt < 5)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Written to a temporary file and moved into place, so a reader never sees half a file.
    /// </summary>
    public static void Update(Action<SessionFile> change)
    {
        var session = Read();
        change(session);
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(session, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(FilePath + ".tmp", FilePath, true);
    }
}
