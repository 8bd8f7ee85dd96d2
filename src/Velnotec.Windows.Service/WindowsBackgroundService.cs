/*
 * Hosted worker that ties authentication, the hub API and local workstation control together.
 * ExecuteAsync authenticates with the stored refresh token; success loads the profile and connects
 * the hub, and each registration reply starts monitoring. Hub commands lock, reboot or shut down
 * the machine and are reported back, and lock changes are posted. During a panic window an unlock
 * is answered with a new lock.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;
using Velnotec.Windows.Service.Services;
using Velnotec.Windows.Service.Models;

namespace Velnotec.Windows.Service;

public class WindowsBackgroundService : BackgroundService
{
    private readonly ApiService apiService;
    private readonly DataFilesService<Configuration> configurationManager;

    private readonly WindowsProtectionService windowsProtectionService;
    private readonly OAuthRopc oAuthRopc;

    /// <summary>
    /// Set from ExecuteAsync's stopping token so it can be handed to monitoring that is started
    /// later from ApiReady.
    /// </summary>
    CancellationToken cancellationToken;

    public WindowsBackgroundService(ApiService apiService, DataFilesService<Configuration> configurationManager, WindowsProtectionService windowsProtectionService, OAuthRopc oAuthRopc)
    {
        this.apiService = apiService;
        this.configurationManager = configurationManager;
        this.windowsProtectionService = windowsProtectionService;
        this.oAuthRopc = oAuthRopc;

        this.oAuthRopc.AuthenticationSuccessful += OAuthRopc_AuthenticationSuccessful;
        this.windowsProtectionService.LockStatusChanged += WindowsProtectionService_LockStatusChanged;
        this.windowsProtectionService.IdleMinuteElapsed += WindowsProtectionService_IdleMinuteElapsed;
        this.apiService.LockRequested += ApiService_LockRequested;
        this.apiService.PanicRequested += ApiService_PanicRequested;
        this.apiService.RebootRequested += ApiService_RebootRequested;
        this.apiService.ShutdownRequested += ApiService_ShutdownRequested;
        this.apiService.ApiReady += ApiService_ApiReady;
    }

    private async void WindowsProtectionService_IdleMinuteElapsed(object? sender, long e)
    {
        // Only positive idle values are reported; when the send fails, ResetIdleV2 is called on
        // the protection service.
        if (e > 0)
        {
            Console.WriteLine("Idle Detected");
            if (await apiService.ReportIdleV2(e) == false)
            {
                windowsProtectionService.ResetIdleV2();
            }
        }
    }

    private async void ApiService_ApiReady(object? sender, Velnotec.Sdk.Models.Device e)
    {
        Console.WriteLine("ApiService_ApiReady");
        // Runs after every successful registration, reconnects included, passing a 2-second
        // interval and the idle duration the server returned.
        await windowsProtectionService.StartMonitoring(cancellationToken, TimeSpan.FromSeconds(2), e.IdleDetectionDuration);
    }

    private async void WindowsProtectionService_IdleStatusChanged(object? sender, bool e)
    {
        if (e)
        {
            Console.WriteLine("Idle Detected");
            if (await apiService.ReportIdle() == false)
            {
                windowsProtectionService.ResetIdle();
            }
        }
    }

    private async void OAuthRopc_AuthenticationSuccessful(object? sender, EventArgs e)
    {
        Console.WriteLine("OAuthRopc_AuthenticationSuccessful");
        // A failed profile load returns null and does not stop the hub connection attempt.
        await apiService.LoadProfile();
        await apiService.ConnectAsync();
    }

    private async void ApiService_ShutdownRequested(object? sender, EventArgs e)
    {
        // The report is awaited before shutting down so it can go out first; its result is
        // ignored, so shutdown proceeds even if the report fails.
        await apiService.ReportShutdownInitiated();
        windowsProtectionService.ShutdownWorkStation();
    }

    private async void ApiService_RebootRequested(object? sender, EventArgs e)
    {
        await apiService.ReportRebootInitiated();
        windowsProtectionService.RebootWorkStation();
    }

    private async void ApiService_PanicRequested(object? sender, int e)
    {
        windowsProtectionService.LockWorkStation();
        // Sets the end of the panic window to now plus the given minutes, so 30 gives UTC now plus
        // 30 minutes; assigning a property of Data does not save the file.
        configurationManager.Data.PanicEndTime = DateTimeOffset.UtcNow.AddMinutes(e);
        await apiService.ReportPanicIniated();
    }

    private async void ApiService_LockRequested(object? sender, EventArgs e)
    {
        windowsProtectionService.LockWorkStation();

        // The lock is done by a process of its own, so it may take a moment. Lock and on-demand
        // reports are sent only if the station reads as locked within five seconds of the request.
        for (var waited = 0; waited < 5000 && !windowsProtectionService.IsWorkStationLocked(); waited += 250)
        {
            await Task.Delay(250);
        }
        if (windowsProtectionService.IsWorkStationLocked())
        {
            await apiService.ReportLockedOnDemand();
            await apiService.ReportStatusAsync(true);
        }
    }

    private async void WindowsProtectionService_LockStatusChanged(object? sender, bool e)
    {
        // During the panic window an unlock triggers a new lock: with the end at 10:30, an unlock
        // at 10:20 locks again and one at 10:31 does not. The status reported is the one received,
        // even when locking again.
        if (configurationManager.Data.PanicEndTime > DateTimeOffset.UtcNow && e == false)
        {
            Console.WriteLine("Panicking, got unlocked. Locking.");
            windowsProtectionService.LockWorkStation();
        }

        await apiService.ReportStatusAsync(e);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        cancellationToken = stoppingToken;

        var refreshToken = configurationManager.Data.RefreshToken;
        // Returns after this one authentication attempt; completing ExecuteAsync does not stop the
        // host, and the rest of the work runs from event handlers.
        await oAuthRopc.AuthenticateAsync(refreshToken);
    }
}
