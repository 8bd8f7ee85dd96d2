// Stand-in for the cloud that the service talks to (the sign-in service's token endpoint, the REST
// API and the control hub /control) and for the phone app's part in it (storing pairing data for a
// new user, sending commands to the connected devices). It answers from what it holds: the users,
// tokens and pairing data it issued. Every call it receives is printed and listed in order at
// GET /log. Listens on http://localhost:5080 unless --urls says otherwise.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using SecurityDriven.Inferno;
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSingleton<Cloud>();
// Pings every 5 seconds: the service drops a hub that stays silent for 10.
builder.Services.AddSignalR(options => options.KeepAliveInterval = TimeSpan.FromSeconds(5));
var app = builder.Build();
app.UseWebSockets();

app.MapPost("/token", async (HttpRequest request, Cloud cloud) =>
{
    var form = await request.ReadFormAsync();
    cloud.Record($"POST /token {form["grant_type"]}");
    if (form["grant_type"] != "refresh_token" || !cloud.RefreshTokens.TryRemove(form["refresh_token"].ToString(), out var userId))
        return Results.BadRequest(new { error = "invalid_grant" });

    var header = Base64Url.EncodeToString("""{"alg":"none","typ":"JWT"}"""u8);
    var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { sub = userId, jti = Guid.NewGuid() }));
    var accessToken = $"{header}.{payload}.";
    cloud.AccessTokens[accessToken] = userId;
    return Results.Ok(new JwtToken { token_type = "Bearer", access_token = accessToken, expires_in = 3600, refresh_token = cloud.IssueRefreshToken(userId) });
});

app.MapGet("/users", (HttpContext http, Cloud cloud) =>
{
    cloud.Record("GET /users");
    return cloud.UserOf(http) is { } user ? Results.Ok(user) : Results.Unauthorized();
});

app.MapGet("/devices/pairing", (Guid pairingId, Cloud cloud) =>
{
    cloud.Record($"GET /devices/pairing {pairingId}");
    return cloud.Pairings.TryGetValue(pairingId, out var data) ? Results.Ok(new { data }) : Results.NotFound();
});

// The phone's part: a new user whose refresh token is encrypted with the key that the PC shows.
app.MapPost("/devices/pairing", (Guid pairingId, string key, string firstName, string lastName, Cloud cloud) =>
{
    cloud.Record($"POST /devices/pairing {pairingId} {firstName} {lastName}");
    var user = new User { Id = Guid.NewGuid(), FirstName = firstName, LastName = lastName };
    cloud.Users[user.Id] = user;
    var refreshToken = Encoding.UTF8.GetBytes(cloud.IssueRefreshToken(user.Id));
    cloud.Pairings[pairingId] = Convert.ToBase64String(SuiteB.Encrypt(Convert.FromBase64String(key), refreshToken));
    return Results.Ok(new { user.Id });
});

app.MapPost("/devicesLogs", (Guid deviceId, DeviceStatus status, HttpContext http, Cloud cloud) =>
{
    cloud.Record($"POST /devicesLogs {deviceId} {status}");
    return cloud.UserOf(http) is null ? Results.Unauthorized() : Results.Ok();
});

// The phone's part: a command for every connected device.
string[] commands = ["Lock", "Panic", "Reboot", "Shutdown", "ReInitialize", "Signout"];
app.MapPost("/control/{command}", async (string command, int? minutes, Cloud cloud, IHubContext<ControlHub> hub) =>
{
    cloud.Record($"POST /control/{command} {minutes}".TrimEnd());
    if (!commands.Contains(command))
        return Results.NotFound();
    if (command == "Panic")
    {
        if (minutes is null)
            return Results.BadRequest(new { error = "Panic takes minutes." });
        await hub.Clients.All.SendAsync(command, minutes);
    }
    else
    {
        await hub.Clients.All.SendAsync(command);
    }
    return Results.Ok();
});

app.MapGet("/log", (Cloud cloud) => string.Join('\n', cloud.Log) + "\n");
app.MapHub<ControlHub>("/control");

app.Run(app.Configuration["urls"] ?? "http://localhost:5080");

public class Cloud
{
    readonly List<string> log = [];

    public ConcurrentDictionary<Guid, User> Users { get; } = new();
    public ConcurrentDictionary<string, Guid> RefreshTokens { get; } = new();
    public ConcurrentDictionary<string, Guid> AccessTokens { get; } = new();
    public ConcurrentDictionary<Guid, string> Pairings { get; } = new();

    public string[] Log
    {
        get { lock (log) return [.. log]; }
    }

    public void Record(string entry)
    {
        lock (log) log.Add(entry);
        Console.WriteLine(entry);
    }

    public string IssueRefreshToken(Guid userId)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        RefreshTokens[token] = userId;
        return token;
    }

    /// <summary>
    /// The bearer token comes in the Authorization header, or as access_token in the query.
    /// </summary>
    public User? UserOf(HttpContext http)
    {
        var token = http.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
        if (token == "")
            token = http.Request.Query["access_token"].ToString();
        return AccessTokens.TryGetValue(token, out var userId) ? Users[userId] : null;
    }
}

public class ControlHub(Cloud cloud) : Hub
{
    /// <summary>
    /// The device's configuration: its id is the same for the same user and machine name.
    /// </summary>
    public Device RegisterDevice_v4(DeviceStatus status, string machineName, Capabilities capabilities, int buildNumber)
    {
        var user = cloud.UserOf(Context.GetHttpContext()!);
        var device = user is null ? null : new Device
        {
            Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{user.Id}/{machineName}"))),
            OwnerUserId = user.Id,
            Name = machineName,
            LastStatus = status,
            Capabilities = capabilities,
            IdleDetectionDuration = TimeSpan.FromMinutes(1),
            ConnectionId = Context.ConnectionId
        };
        cloud.Record($"hub RegisterDevice_v4 {status} {machineName} {(ulong)capabilities} {buildNumber} -> {device?.Id.ToString() ?? "refused"}");
        return device ?? throw new HubException("Unknown access token.");
    }

    public void LockedOnDemand() => cloud.Record("hub LockedOnDemand");
    public void PanickedOnDemand() => cloud.Record("hub PanickedOnDemand");
    public void RebootedOnDemand() => cloud.Record("hub RebootedOnDemand");
    public void ShutdownOnDemand() => cloud.Record("hub ShutdownOnDemand");
    public void Idle(Guid deviceId) => cloud.Record($"hub Idle {deviceId}");
    public void Idle_v2(Guid deviceId, long idleFor) => cloud.Record($"hub Idle_v2 {deviceId} {idleFor}");
}
