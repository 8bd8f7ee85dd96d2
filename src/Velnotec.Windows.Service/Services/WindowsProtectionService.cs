/*
 * Watches the local Windows sessions through Cassia and acts on them through Win32 calls.
 * StartMonitoring runs a background loop that, on each pass, checks whether any active session is
 * unlocked and whether an unlocked session has been idle past a threshold. It raises
 * LockStatusChanged on a lock change and IdleMinuteElapsed once per new whole idle minute. The
 * idle check writes LastActive, which the loop reads to count minutes. Other methods lock,
 * disconnect, shut down or reboot the machine, or run a process in the console user's session.
 */
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using Cassia;
using Vanara.PInvoke;

namespace Velnotec.Windows.Service.Services;

// https://github.com/zzzprojects/Cassia
// https://cassia.readthedocs.io/en/latest/basics.html#environment-attributes
public class WindowsProtectionService
{
    readonly ITerminalServicesManager terminalServicesManager;
    readonly ITerminalServer server;
    readonly DataFilesService<Models.Configuration> dataFilesService;
    public event EventHandler<bool>? LockStatusChanged;
    public event EventHandler<bool>? IdleStatusChanged;
    public event EventHandler<long>? IdleMinuteElapsed;
    private bool isLocked;
    private bool isIdle;
    private Task? loopingTask;
    private CancellationTokenSource cts = new CancellationTokenSource();
    private bool abort;
    public TimeSpan LastActive { get; set; } = TimeSpan.Zero;
    /// <summary>
    /// The highest whole idle minute already reported. Zero means none has been reported in the
    /// current idle stretch.
    /// </summary>
    private long lastReportingIdleMinute;
    public WindowsProtectionService(DataFilesService<Models.Configuration> dataFilesService)
    {
        this.terminalServicesManager = new TerminalServicesManager();
        server = terminalServicesManager.GetLocalServer();
        this.dataFilesService = dataFilesService;
    }

    /// <summary>
    /// Calling this again replaces any running loop: the old source is cancelled and one delay is
    /// waited so the old loop can see it.
    /// </summary>
    public async Task StartMonitoring(CancellationToken cancellationToken, TimeSpan delayBetweenChecks, TimeSpan idleDetectionThreshold)
    {
        if (loopingTask != null)
        {
            cts.Cancel();
            await Task.Delay(delayBetweenChecks);
            loopingTask.Dispose();
            cts = new CancellationTokenSource();
        }

        // A stop asked for while no loop ran must not end the new one.
        abort = false;
        // Each loop keeps its own source: one whose source was cancelled or replaced ends.
        var loopCts = cts;
        // StartNew with an async lambda returns a Task<Task>, so loopingTask completes at the
        // lambda's first await, not when the loop ends. Loop lifetime is governed by the tokens
        // and abort instead.
        loopingTask = Task.Factory.StartNew(

            async () =>
            {
                // The loop ends on the caller's token, on its own source being cancelled, or once
                // StartMonitoring has swapped in a newer source.
                while (!cancellationToken.IsCancellationRequested && !loopCts.IsCancellationRequested && loopCts == cts)
                {
                    // Run both checks in parallel
                    var newIsLockedTask = IsWorkStationLockedAsync();
                    var newIsIdleTask = IsWorkstationIdleAsync(idleDetectionThreshold);

                    // WaitAll throws if a check faulted. The catch keeps the loop alive, and the
                    // lines below decide per result what to use.
                    try { Task.WaitAll(newIsLockedTask, newIsIdleTask); } catch (Exception e) { Console.WriteLine(e.Message); }

                    // A lock check that failed keeps the last known state this round; the loop goes on.
                    bool newIsLocked = newIsLockedTask.IsCompletedSuccessfully ? newIsLockedTask.Result : isLocked;
                    // The idle check catches its own exceptions and returns false, so awaiting it
                    // here does not throw.
                    bool newIsIdle = await newIsIdleTask;

                    // Handle lock state change
                    if (newIsLocked != isLocked)
                    {
                        isLocked = newIsLocked;
                        try
                        {
                            LockStatusChanged?.Invoke(this, newIsLocked);
                        }
                        catch
                        {

                        }
                    }

                    // LastActive is set as a side effect of the idle check above. A LastActive of
                    // 3 min 40 s gives 3: if 2 was reported last, the event fires once with 3, and
                    // later rounds stay silent until 4. With a 2-minute threshold, idle begins
                    // above 2 minutes, so the first report is 2.
                    var idleMinutes = Math.Truncate(LastActive.TotalMinutes);
                    if (newIsIdle)
                    {

                        if (lastReportingIdleMinute < idleMinutes)
                        {
                            Console.WriteLine($"Idle Elapsed Minute {idleMinutes}");
                            // Set first, so a handler that fails at once can reset it for a retry.
                            lastReportingIdleMinute = (long)idleMinutes;
                            IdleMinuteElapsed?.Invoke(this, (long)idleMinutes);
                        }
                    }
                    else if (lastReportingIdleMinute > 0)
                    {
                        Console.WriteLine("Reset Idle");
                        lastReportingIdleMinute = 0;
                    }


                    // Checked only after a full round, so a stop takes effect at the end of the
                    // current round, not mid-check.
                    if (abort)
                    {
                        abort = false;
                        break;
                    }
                    await Task.Delay(delayBetweenChecks);
                }
            });
    }

    public void ResetIdle()
    {
        isIdle = false;
    }

    /// <summary>
    /// Clearing the reported minute makes the current idle minute fire again on the next idle
    /// round; at 5 idle minutes, the next round reports 5.
    /// </summary>
    public void ResetIdleV2()
    {
        lastReportingIdleMinute = 0;
    }

    /// <summary>
    /// Only sets a flag that the loop reads. Nothing waits for the loop to end.
    /// </summary>
    public void StopMonitoring()
    {
        abort = true;
    }

    public bool IsWorkStationLocked()
    {
        server.Open();
        // Locked means no session is both active and unlocked, so a machine with no sessions at
        // all also counts as locked.
        return !server.GetSessions().Any(s => s.ConnectionState == ConnectionState.Active && (s.IsLocked == false));
    }

    public async Task<bool> IsWorkStationLockedAsync()
    {
        // Both this and the idle wrapper run their check synchronously and return an already
        // completed task.
        return await Task.FromResult(IsWorkStationLocked());
    }

    public bool IsWorkStationUnlockedIdle(TimeSpan minIdle)
    {
        try
        {
            // Unlocked is tested without regard to connection state, so disconnected sessions are
            // examined too.
            var unlockedSessions = server.GetSessions().Where(s => s.IsLocked == false);
            foreach (var session in unlockedSessions)
            {
                if (session.WindowStationName == "Console")
                {
                    // Runs this same executable with the idle argument inside the console user's
                    // session and blocks until it exits. The exit code is taken as idle seconds,
                    // so 150 gives 2.5 minutes.
                    StringBuilder cmdLine = new StringBuilder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Velnotec.Windows.Service.exe"));
                    cmdLine.Append("  idle");
                    uint exitCode = StartProcessInUserSession(cmdLine);
                    LastActive = TimeSpan.FromSeconds(exitCode);
                    Console.WriteLine(LastActive.TotalSeconds);
                }
                else
                {
                    var now = DateTime.Now;
                    // A session with no recorded input time counts as zero idle.
                    LastActive = now.Subtract(session.LastInputTime!.HasValue ? session.LastInputTime.Value : DateTime.Now);
                }
                // Returns on the first session idle strictly longer than minIdle: with 2 minutes,
                // 150 s passes and exactly 120 s does not. LastActive keeps the value from the
                // last session examined.
                if (LastActive > minIdle)
                {

                    return true;
                }
            }
            return false;
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.Message);
            return false;
        }
    }

    public async Task<bool> IsWorkstationIdleAsync(TimeSpan minIdle)
    {
        return await Task.FromResult(IsWorkStationUnlockedIdle(minIdle));
    }

    public void LockWorkStation()
    {
        server.Open();
        // Only active sessions are acted on: the console session is locked in place, and other
        // sessions, such as remote ones, are disconnected.
        var activeSessions = server.GetSessions().Where(s => s.ConnectionState == ConnectionState.Active);
        foreach (var session in activeSessions)
        {
            if (session.WindowStationName == "Console")
            {
                // https://stackoverflow.com/questions/48935567/lock-workstation-from-windows-service-running-locally
                lockConsoleSession();
            }
            else
            {
                session.Disconnect();
            }
        }
    }

    private void lockConsoleSession()
    {

        WTSApi32.WTSQueryUserToken(Kernel32.WTSGetActiveConsoleSessionId(), out var hUserToken);
        // A primary token is needed to start a process as the console user. The duplicate is built
        // from the queried user token.
        AdvApi32.DuplicateTokenEx(
            hUserToken, AdvApi32.TokenAccess.TOKEN_ALL_ACCESS,
            null, AdvApi32.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, AdvApi32.TOKEN_TYPE.TokenPrimary,
            out var hUserTokenDup);

        var startInfo = new Kernel32.STARTUPINFOEX { };
        StringBuilder command = new StringBuilder();
        command.Append("rundll32.exe user32.dll,LockWorkStation");
        AdvApi32.CreateProcessAsUser(hUserTokenDup, null,
            command,
            null, null, false,
    Kernel32.CREATE_PROCESS.NORMAL_PRIORITY_CLASS, null, null, ref startInfo, out var procInfo);
        procInfo.Dispose();
        hUserTokenDup.Dispose();
        hUserToken.Dispose();
    }

    public async Task LockWorkStationAsync()
    {
        LockWorkStation();
        await Task.CompletedTask;
    }

    public void ShutdownWorkStation()
    {
        // EWX_FORCE makes applications close without being asked, so unsaved work in them is not
        // offered for saving.
        DoExitWin(User32.ExitWindowsFlags.EWX_SHUTDOWN | User32.ExitWindowsFlags.EWX_FORCE);
    }

    public void RebootWorkStation()
    {
        DoExitWin(User32.ExitWindowsFlags.EWX_REBOOT | User32.ExitWindowsFlags.EWX_FORCE);
    }

    private void DoExitWin(User32.ExitWindowsFlags exitWindowsFlags)
    {
        // ExitWindowsEx requires SeShutdownPrivilege to be enabled on the calling process's token,
        // so it is turned on first.
        AdvApi32.OpenProcessToken(Kernel32.GetCurrentProcess(), AdvApi32.TokenAccess.TOKEN_ADJUST_PRIVILEGES | AdvApi32.TokenAccess.TOKEN_QUERY, out var token);
        AdvApi32.LookupPrivilegeValue(null, "SeShutdownPrivilege", out var luid);
        var tkp = new AdvApi32.TOKEN_PRIVILEGES(luid, AdvApi32.PrivilegeAttributes.SE_PRIVILEGE_ENABLED);
        AdvApi32.AdjustTokenPrivileges(token, false, tkp, out var retVal);
        User32.ExitWindowsEx(exitWindowsFlags, SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
    }

    public static TimeSpan GetLastInteractionWithSession()
    {
        // dwTime is the tick count at the session's last input. With tick 100 and dwTime
        // 4294967000, the wrapped difference is 396 ms.
        var lii = User32.LASTINPUTINFO.Default;
        User32.GetLastInputInfo(ref lii);
        // Both are the same 32-bit millisecond count, so the difference is taken in uint and wraps.
        long difference = unchecked((uint)Environment.TickCount - lii.dwTime);
        return TimeSpan.FromMilliseconds(difference);
    }

    public uint StartProcessInUserSession(StringBuilder command)
    {

        // If no console user token can be obtained, the process runs under this service's own
        // token instead.
        if (!WTSApi32.WTSQueryUserToken(Kernel32.WTSGetActiveConsoleSessionId(), out var hAccessToken))
        {
            hAccessToken = new HTOKEN(WindowsIdentity.GetCurrent().Token);
        }

        var startupInfo = new Kernel32.STARTUPINFO
        {
            ShowWindowCommand = ShowWindowCommand.SW_FORCEMINIMIZE
        };
        var procInfo = new Kernel32.SafePROCESS_INFORMATION();
        AdvApi32.CreateProcessAsUser(hAccessToken, null, command,
            null, null, false,
            Kernel32.CREATE_PROCESS.CREATE_NO_WINDOW, null, null, ref startupInfo, out procInfo);
        // uint.MaxValue is INFINITE, so this call, and the monitoring round that made it, block
        // until the child exits.
        Kernel32.WaitForSingleObject(procInfo.hProcess, uint.MaxValue);
        Kernel32.GetExitCodeProcess(procInfo.hProcess, out var exitCode);
        procInfo.Dispose();
        hAccessToken.Dispose();
        return exitCode;
    }
}
