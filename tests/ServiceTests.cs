using System.Net;

namespace Velnotec.Tests;

/// <summary>
/// The service's jobs end to end: the built service and the cloud stand-in as processes. Their
/// ports are fixed, so these run one at a time, in this one class.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// The name that the service reports in its status and sends when it registers.
    /// </summary>
    static readonly string machine = Environment.MachineName;

    [Fact]
    public async Task Start_AnswersPairingData_AndSignoutRenewsIt()
    {
        using var rig = await ServiceRig.StartAsync();

        var (code, shown) = await rig.StatusAsync();
        Assert.Equal(HttpStatusCode.Unauthorized, code);
        // The key shown before pairing decodes to 32 bytes.
        Assert.Equal(32, Convert.FromBase64String(shown.GetProperty("key").GetString()!).Length);
        Assert.Equal(1, shown.GetProperty("purpose").GetInt32());
        Assert.Equal(machine, shown.GetProperty("machineName").GetString());
        Assert.Contains($"GET /devices/pairing {shown.GetProperty("pairingId")}", await rig.LogAsync());

        Assert.Equal(HttpStatusCode.OK, (await rig.GetServiceAsync("/Service/signout")).StatusCode);
        var (_, renewed) = await rig.StatusAsync();
        // A sign-out gives a new pairing id.
        Assert.NotEqual(shown.GetProperty("pairingId").GetString(), renewed.GetProperty("pairingId").GetString());

        // A sign-out before any pairing does not stop the monitoring that pairing starts.
        await rig.PairAsync();
        // Time passes after pairing, so the Locked post below shows that monitoring is still
        // running.
        await Task.Delay(2500);
        rig.EditSession(s => s["Locked"] = true);
        await rig.WaitForLogAsync("POST /devicesLogs .* Locked");
    }

    [Fact]
    public async Task Pairing_SignsIn_LoadsProfile_AndRegisters()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        var (code, status) = await rig.StatusAsync();
        Assert.Equal(HttpStatusCode.OK, code);
        Assert.Equal("Ada", status.GetProperty("firstName").GetString());
        Assert.Equal("Lovelace", status.GetProperty("lastName").GetString());
        Assert.True(status.GetProperty("isAuthenticated").GetBoolean());
        Assert.True(status.GetProperty("connected").GetBoolean());
        // The log must list a token refresh, then the profile fetch, then the hub registration in
        // that order.
        Assert.Matches($"POST /token refresh_token\nGET /users\nhub RegisterDevice_v4 Unlocked {machine} 47 320 -> ", await rig.LogAsync());
        Assert.True(File.Exists(ServiceRig.DataFile));
    }

    [Fact]
    public async Task Pairing_UnderAWrongKey_StaysUnpaired()
    {
        using var rig = await ServiceRig.StartAsync();
        var (_, shown) = await rig.StatusAsync();

        await rig.StorePairingAsync(shown.GetProperty("pairingId").GetString()!, Convert.ToBase64String(new byte[32]));

        // Polled twice, so a pairing accepted on the first poll would show as OK on the second.
        Assert.Equal(HttpStatusCode.Unauthorized, (await rig.StatusAsync()).Code);
        Assert.Equal(HttpStatusCode.Unauthorized, (await rig.StatusAsync()).Code);
        Assert.DoesNotContain("POST /token", await rig.LogAsync());
    }

    [Fact]
    public async Task Restart_SignsInWithTheRotatedToken_AndARefusedTokenSignsOut()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        // The stand-in takes each refresh token once: a second sign-in needs the rotated one.
        rig.StopService();
        await rig.StartServiceAsync();
        // A second registration in the log shows that the restarted service signed in with the
        // token it kept.
        await rig.WaitForLogAsync("hub RegisterDevice_v4 Unlocked", 2);
        await rig.WaitUntil(async () => (await rig.StatusAsync()).Code == HttpStatusCode.OK);

        // A new stand-in knows no token.
        rig.StopService();
        rig.StopApi();
        await rig.StartApiAsync();
        await rig.StartServiceAsync();
        await rig.WaitForLogAsync("POST /token");
        // A refused refresh removes the data file.
        await rig.WaitUntil(() => Task.FromResult(!File.Exists(ServiceRig.DataFile)));
        Assert.Equal(HttpStatusCode.Unauthorized, (await rig.StatusAsync()).Code);
        Assert.DoesNotContain("RegisterDevice_v4", await rig.LogAsync());
    }

    [Fact]
    public async Task Signout_FromTheServiceAndFromTheHub()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        Assert.Equal(HttpStatusCode.OK, (await rig.GetServiceAsync("/Service/signout")).StatusCode);
        // A sign-out through the service removes the data file before the call returns.
        Assert.False(File.Exists(ServiceRig.DataFile));
        var (code, status) = await rig.StatusAsync();
        Assert.Equal(HttpStatusCode.Unauthorized, code);
        // An unpaired service again offers pairing data.
        Assert.True(status.TryGetProperty("pairingId", out _));
        // The hub is stopped: a command no longer reaches the service.
        await rig.CommandAsync("Lock");
        await Task.Delay(1500);
        // Locked is still missing from the session file after the pause.
        Assert.Null(rig.Session["Locked"]);

        await rig.PairAsync();
        await rig.CommandAsync("Signout");
        await rig.WaitUntil(() => Task.FromResult(!File.Exists(ServiceRig.DataFile)));
        Assert.Equal(HttpStatusCode.Unauthorized, (await rig.StatusAsync()).Code);
    }

    [Fact]
    public async Task Lock_LocksTheSession_AndReportsIt()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        await rig.CommandAsync("Lock");

        // The Locked post must directly follow the hub message and carry the registered device id.
        await rig.WaitForLogAsync($"hub LockedOnDemand\nPOST /devicesLogs {await rig.DeviceIdAsync()} Locked");
        Assert.True((bool)rig.Session["Locked"]!);
        Assert.Contains("{\"Reason\":7}", rig.Output);
    }

    [Fact]
    public async Task Panic_Locks_AndAnUnlockInTheWindowIsLockedAgain()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        await rig.CommandAsync("Panic?minutes=5");
        await rig.WaitForLogAsync("hub PanickedOnDemand");
        await rig.WaitForLogAsync("POST /devicesLogs .* Locked");
        Assert.True((bool)rig.Session["Locked"]!);

        // Stands in for a user who unlocks inside the five-minute panic window.
        rig.EditSession(s => s["Locked"] = false);

        // Two posts in a row, Unlocked then Locked, show that the service locked the session
        // again.
        await rig.WaitForLogAsync("POST /devicesLogs .* Unlocked\nPOST /devicesLogs .* Locked");
        Assert.True((bool)rig.Session["Locked"]!);
    }

    [Fact]
    public async Task LockStateChanges_ArePosted()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();
        var device = await rig.DeviceIdAsync();

        rig.EditSession(s => s["Locked"] = true);
        await rig.WaitForLogAsync($"POST /devicesLogs {device} Locked");
        rig.EditSession(s => s["Locked"] = false);
        await rig.WaitForLogAsync($"POST /devicesLogs {device} Unlocked");

        // Unlike in a panic, nothing locks the session again after a plain unlock.
        await Task.Delay(2500);
        Assert.False((bool)rig.Session["Locked"]!);

        // A session query that fails for a while does not end monitoring.
        rig.WriteSession("{");
        await Task.Delay(4000);
        rig.WriteSession("""{"Locked": true}""");
        // A count of two, since the Locked post from earlier already sits in the log.
        await rig.WaitForLogAsync($"POST /devicesLogs {device} Locked", 2);
    }

    [Fact]
    public async Task Idle_ReportsTheIdleMinute_MeasuredByTheHelper()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        // Last input 90 seconds ago falls in the first whole idle minute, so the expected report
        // is minute 1.
        rig.EditSession(s => s["LastInputTime"] = DateTimeOffset.Now.AddSeconds(-90));

        await rig.WaitForLogAsync($"hub Idle_v2 {await rig.DeviceIdAsync()} 1");
        // At least the 90 seconds that were set, with up to 30 more for the time the wait took.
        Assert.InRange(rig.RunIdleHelper(), 90, 120);

        // With the cloud gone the next minute's report fails, and the next round tries again.
        rig.StopApi();
        await rig.WaitUntil(async () => !(await rig.StatusAsync()).Body.GetProperty("connected").GetBoolean(), "the hub to drop");
        // 150 seconds gives minute 2; a count of two of that line in the output shows a second
        // attempt.
        rig.EditSession(s => s["LastInputTime"] = DateTimeOffset.Now.AddSeconds(-150));
        await rig.WaitUntil(() => Task.FromResult(rig.Count("Idle Elapsed Minute 2") >= 2), "a second try");
    }

    [Fact]
    public async Task RebootAndShutdown_AreReportedThenAskedOfWindows()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        await rig.CommandAsync("Reboot");
        await rig.WaitForLogAsync("hub RebootedOnDemand");
        // A missing ExitRequest formats as an empty string, so the wait continues until the
        // service writes the flags.
        await rig.WaitUntil(() => Task.FromResult($"{rig.Session["ExitRequest"]}" == "EWX_REBOOT, EWX_FORCE"));

        await rig.CommandAsync("Shutdown");
        await rig.WaitForLogAsync("hub ShutdownOnDemand");
        await rig.WaitUntil(() => Task.FromResult($"{rig.Session["ExitRequest"]}" == "EWX_SHUTDOWN, EWX_FORCE"));
    }

    [Fact]
    public async Task ReInitialize_RegistersAgain()
    {
        using var rig = await ServiceRig.StartAsync();
        await rig.PairAsync();

        await rig.CommandAsync("ReInitialize");

        // Two registrations: one from pairing, one from this command.
        await rig.WaitForLogAsync($"hub RegisterDevice_v4 Unlocked {machine} 47 320", 2);

        // Registered again while monitoring restarts: one loop is left, so a sign-out stops it.
        await rig.CommandAsync("ReInitialize");
        await rig.WaitForLogAsync($"hub RegisterDevice_v4 Unlocked {machine} 47 320", 3);
        // After these pauses and the sign-out, a leftover monitoring loop would still post the
        // Locked change that follows.
        await Task.Delay(3000);
        await rig.GetServiceAsync("/Service/signout");
        await Task.Delay(2500);
        rig.EditSession(s => s["Locked"] = true);
        await Task.Delay(3000);
        Assert.DoesNotMatch("POST /devicesLogs .* Locked", await rig.LogAsync());
    }
}
