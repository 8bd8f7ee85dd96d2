using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Velnotec.Tests;

/// <summary>
/// Starts the cloud stand-in and the built service as processes, the service pointed at the
/// stand-in and at a session file of its own, and drives them as the phone and a user would.
/// </summary>
sealed class ServiceRig : IDisposable
{
    public const string Api = "http://localhost:5080";
    const string service = "http://localhost:52213";

    /// <summary>
    /// The tests treat this file's presence as "paired" and its absence as "signed out"; it is
    /// deleted at start and on dispose.
    /// </summary>
    public static readonly string DataFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Velnotec", "velnotec.dat");
    /// <summary>
    /// Four folders above the test output folder, which Launch joins with each project's own bin
    /// path.
    /// </summary>
    static readonly string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// The parent of the output folder names the build configuration, so the launched programs come
    /// from the same configuration as the tests.
    /// </summary>
    static readonly string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    /// <summary>
    /// A fresh name per rig, so each test's session state starts empty.
    /// </summary>
    readonly string sessionFile = Path.Combine(Path.GetTempPath(), $"velnotec-session-{Guid.NewGuid():N}.json");
    readonly HttpClient http = new();
    /// <summary>
    /// Appended to from the processes' output event threads, so every read and write takes a lock
    /// on it.
    /// </summary>
    readonly StringBuilder output = new();
    Process? api, serviceProcess;

    public static async Task<ServiceRig> StartAsync()
    {
        // Each rig starts unpaired.
        if (File.Exists(DataFile))
            File.Delete(DataFile);
        var rig = new ServiceRig();
        await rig.StartApiAsync();
        await rig.StartServiceAsync();
        return rig;
    }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    public async Task StartApiAsync()
    {
        api = Launch("stubs/VelnotecApi", "VelnotecApi");
        await WaitUntil(async () => (await http.GetAsync(Api + "/log").ContinueWith(t => t.IsCompletedSuccessfully)), "the stand-in");
    }

    public async Task StartServiceAsync()
    {
        // The buffer keeps lines from earlier service processes, so a restart waits for one more
        // listening line than this baseline.
        var started = Count("Now listening on: " + service);
        serviceProcess = Launch("src/Velnotec.Windows.Service", "Velnotec.Windows.Service");
        await WaitUntil(() => Task.FromResult(Count("Now listening on: " + service) > started), "the service");
    }

    public void StopApi() => Stop(api);

    public void StopService() => Stop(serviceProcess);

    /// <summary>
    /// The service's helper mode; its exit code is the seconds since the session's last input.
    /// </summary>
    public int RunIdleHelper()
    {
        // Launch gives the helper the same environment, so it reads this rig's session file.
        using var helper = Launch("src/Velnotec.Windows.Service", "Velnotec.Windows.Service", "idle");
        helper.WaitForExit();
        return helper.ExitCode;
    }

    public Task<HttpResponseMessage> GetServiceAsync(string path) => http.GetAsync(service + path);

    public async Task<(HttpStatusCode Code, JsonElement Body)> StatusAsync()
    {
        var response = await GetServiceAsync("/Service/connectionStatus");
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    /// <summary>
    /// The phone's part: stores the pairing data for the id that the service shows.
    /// </summary>
    public async Task StorePairingAsync(string pairingId, string key)
    {
        var query = $"pairingId={pairingId}&key={Uri.EscapeDataString(key)}&firstName=Ada&lastName=Lovelace";
        (await http.PostAsync($"{Api}/devices/pairing?{query}", null)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Pairs with the key shown, then waits for sign-in, registration and monitoring.
    /// </summary>
    public async Task PairAsync()
    {
        // A baseline, as in StartServiceAsync, so only a ready line logged after this pairing
        // counts.
        var ready = Count("ApiService_ApiReady");
        // Before pairing, the status body carries the pairing id and key that are shown to the
        // user.
        var (_, shown) = await StatusAsync();
        await StorePairingAsync(shown.GetProperty("pairingId").GetString()!, shown.GetProperty("key").GetString()!);
        await WaitUntil(async () => (await StatusAsync()).Code == HttpStatusCode.OK, "sign-in");
        await WaitUntil(() => Task.FromResult(Count("ApiService_ApiReady") > ready), "monitoring");
    }

    public async Task CommandAsync(string command)
        => (await http.PostAsync($"{Api}/control/{command}", null)).EnsureSuccessStatusCode();

    /// <summary>
    /// Regex.Escape makes the text match literally; every process this rig has launched counts,
    /// including stopped ones.
    /// </summary>
    public int Count(string text) => Regex.Count(Output, Regex.Escape(text));

    public Task<string> LogAsync() => http.GetStringAsync(Api + "/log");

    /// <summary>
    /// The pattern runs over the whole log, so a "\n" in it matches two entries in a row.
    /// </summary>
    public async Task WaitForLogAsync(string pattern, int count = 1)
        => await WaitUntil(async () => Regex.Matches(await LogAsync(), pattern).Count >= count, pattern);

    public async Task<string> DeviceIdAsync()
        => Regex.Match(await LogAsync(), "RegisterDevice_v4 .* -> ([0-9a-f-]{36})").Groups[1].Value;

    public JsonObject Session
        => File.Exists(sessionFile) ? JsonNode.Parse(File.ReadAllText(sessionFile))!.AsObject() : [];

    public void EditSession(Action<JsonObject> change)
    {
        var session = Session;
        change(session);
        WriteSession(session.ToJsonString());
    }

    /// <summary>
    /// Written whole and moved into place, as the Windows stand-in reads it at any time.
    /// </summary>
    public void WriteSession(string text)
    {
        // A reader never sees a half-written file: the text goes to a sibling file first, which
        // then replaces the session file in one move.
        File.WriteAllText(sessionFile + ".edit", text);
        File.Move(sessionFile + ".edit", sessionFile, true);
    }

    public async Task WaitUntil(Func<Task<bool>> condition, string what = "condition")
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // The condition is checked before any delay, so one that already holds returns at once.
        while (!await condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException($"Timed out waiting for {what}.\n{Output}");
            await Task.Delay(200);
        }
    }

    public void Dispose()
    {
        StopService();
        StopApi();
        File.Delete(sessionFile);
        File.Delete(DataFile);
    }

    Process Launch(string project, string program, string arguments = "")
    {
        var start = new ProcessStartInfo(Path.Combine(root, project, "bin", configuration, "net10.0", program), arguments) { RedirectStandardOutput = true };
        start.Environment["VELNOTEC_API_URL"] = Api;
        start.Environment["VELNOTEC_HUB_URL"] = Api + "/control";
        start.Environment["VELNOTEC_TOKEN_URL"] = Api + "/token";
        start.Environment["VELNOTEC_SESSION_FILE"] = sessionFile;
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    static void Stop(Process? process)
    {
        if (process is null || process.HasExited)
            return;
        // Kill(true) ends the whole process tree, and waiting for the exit lets a restart reuse
        // the fixed port.
        process.Kill(true);
        process.WaitForExit();
    }
}
