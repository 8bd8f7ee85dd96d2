/*
 * Wraps a SignalR hub connection to the backend plus a few bearer-token HTTP calls. Commands
 * pushed by the hub (Lock, Panic, Shutdown, Reboot) are raised again as .NET events. ReInitialize
 * and every automatic reconnect run device registration again, which stores the server's Device
 * reply and raises ApiReady. The Report methods send results and idle times back and return false
 * instead of throwing. DeviceConfiguration stays null until a registration succeeds, so until then
 * idle reports return false and status posts end in their catch blocks.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using SecurityDriven.Inferno;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Velnotec.Windows.Service.Services;

public class ApiService
{
    private readonly OAuthRopc authClient;
    private readonly WindowsProtectionService windowsProtectionService;

    private readonly HubConnection hubConnection;
    public bool Connected
        => hubConnection.State == HubConnectionState.Connected;

    public bool Connecting
        => hubConnection.State == HubConnectionState.Connecting;

    public string? FirstName { get; set; }
    public string? LastName { get; set; }

    /// <summary>
    /// Holds the reply to RegisterDevice_v4; it is replaced after each successful registration and
    /// left unchanged when one fails.
    /// </summary>
    public Device DeviceConfiguration { get; private set; }

    public event EventHandler<int>? PanicRequested;
    public event EventHandler? LockRequested;
    public event EventHandler? RebootRequested;
    public event EventHandler? ShutdownRequested;
    public event EventHandler<Device>? ApiReady;

    public async Task DisconnectAsync()
    {
        await hubConnection.StopAsync();
    }

    public ApiService(OAuthRopc oAuthRopc, WindowsProtectionService windowsProtectionService)
    {
        this.authClient = oAuthRopc;
        this.windowsProtectionService = windowsProtectionService;


        // The retry policy makes automatic reconnection try again every five seconds with no
        // limit.
        this.hubConnection = new HubConnectionBuilder()
        .WithUrl(Constants.SignalRUrl, options =>
        {
            // A token is requested on each connect and reconnect, so a refreshed token is used
            // without rebuilding the connection.
            options.AccessTokenProvider = async () => await authClient.GetTokenAsync();
        })
        .WithAutomaticReconnect(new SignalRReconnectPolicy())
        .Build();

        hubConnection.Reconnected += HubConnection_Reconnected;

        // The client pings every 5 seconds and treats the server as lost after 10 seconds without
        // a message from it, which starts the reconnect cycle.
        hubConnection.HandshakeTimeout = TimeSpan.FromSeconds(5);
        hubConnection.KeepAliveInterval = TimeSpan.FromSeconds(5);
        hubConnection.ServerTimeout = TimeSpan.FromSeconds(10);

        // Exceptions thrown synchronously by event subscribers are swallowed here, so they do not
        // reach the hub client.
        this.hubConnection.On("Lock", () =>
        {
            try
            {

                LockRequested?.Invoke(this, EventArgs.Empty);
            }

            catch { }
        });
        // The server sends the panic length in minutes, and it is passed on unchanged as the event
        // argument.
        this.hubConnection.On<int>("Panic", async minutes =>
        {
            try
            {

                PanicRequested?.Invoke(this, minutes);
            }

            catch { }
        });
        this.hubConnection.On("ReInitialize", async () =>
        {
            await RegisterOnServer();
        });
        this.hubConnection.On("Shutdown", async () =>
        {
            try
            {

                ShutdownRequested?.Invoke(this, EventArgs.Empty);
            }
            catch { }
        });
        this.hubConnection.On("Reboot", async () =>
        {
            try
            {

                RebootRequested?.Invoke(this, EventArgs.Empty);
            }
            catch { }
        });
        // Signs out first, then stops the connection. A stopped connection is not retried by the
        // reconnect policy, and ConnectAsync can start it again because the state returns to
        // Disconnected.
        this.hubConnection.On("Signout", async () =>
        {
            await authClient.SignoutAsync();
            await this.hubConnection.StopAsync();
        });
    }

    /// <summary>
    /// Sends the current lock state, machine name, capability flags and build number; on success it
    /// stores the returned Device and raises ApiReady. Any failure is only logged, so ApiReady is
    /// not raised and the previous DeviceConfiguration stays.
    /// </summary>
    private async Task RegisterOnServer()
    {
        try
        {
            Console.WriteLine("RegisterDevice_v4");
            var currentStatus = await windowsProtectionService.IsWorkStationLockedAsync() ? DeviceStatus.Locked : DeviceStatus.Unlocked;

            var reply = await hubConnection.InvokeAsync<Device>("RegisterDevice_v4", currentStatus, Environment.MachineName, Constants.DeviceCapabilities, Constants.BuildNumber);
            DeviceConfiguration = reply;

            ApiReady?.Invoke(this, DeviceConfiguration);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }

    }

    private async Task HubConnection_Reconnected(string? arg)
    {

        Console.WriteLine("HubConnection_Reconnected");
        await RegisterOnServer();
    }

    /// <summary>
    /// Fetches the user profile with a bearer token, reading enums as strings and property names
    /// case-insensitively, and caches the first and last name. Returns null on a non-success status
    /// or on any exception.
    /// </summary>
    public async Task<User> LoadProfile()
    {
        try
        {
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + await authClient.GetTokenAsync());

            HttpResponseMessage response = await httpClient.GetAsync(Constants.ApiBaseUrl + "/users?api-version=1.0");


            var responseText = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                var serializeOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                };

                serializeOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());

                var user = JsonSerializer.Deserialize<User>(response.Content.ReadAsStream(), serializeOptions);
                FirstName = user!.FirstName;
                LastName = user!.LastName;
                return user!;
            }
            else
                return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Only a Disconnected connection is started; while connecting, connected or reconnecting, the
    /// call returns without registering. Failures to start or register are logged, not thrown.
    /// </summary>
    public async Task ConnectAsync()
    {
        if (hubConnection.State != HubConnectionState.Disconnected)
        {
            return;
        }
        try
        {
            Console.WriteLine("ConnectAsync");
            await hubConnection.StartAsync();
            await RegisterOnServer();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// SendAsync returns once the message is sent, without waiting for the server; any exception,
    /// such as the connection not being active, yields false.
    /// </summary>
    public async Task<bool> ReportPanicIniated()
    {
        try
        {
            await hubConnection.SendAsync("PanickedOnDemand");
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> ReportLockedOnDemand()
    {
        try
        {
            await hubConnection.SendAsync("LockedOnDemand");
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> ReportRebootInitiated()
    {
        try
        {
            await hubConnection.SendAsync("RebootedOnDemand");
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> ReportShutdownInitiated()
    {
        try
        {
            await hubConnection.SendAsync("ShutdownOnDemand");
            return true;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> ReportIdle()
    {
        try
        {
            await hubConnection.SendAsync("Idle", DeviceConfiguration.Id);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// idleFor is forwarded unchanged together with the device id; WindowsBackgroundService passes
    /// the value from IdleMinuteElapsed.
    /// </summary>
    public async Task<bool> ReportIdleV2(long idleFor)
    {
        try
        {
            await hubConnection.SendAsync("Idle_v2", DeviceConfiguration.Id, idleFor);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Posts the new state as a Locked or Unlocked query value with no body. The response is read
    /// but not checked, and every exception is swallowed.
    /// </summary>
    public async Task ReportStatusAsync(bool newLockStatus)
    {
        try
        {
            using var webApiClient = new HttpClient();
            webApiClient.DefaultRequestHeaders.Clear();
            var token = await authClient.GetTokenAsync();
            webApiClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            var response = await webApiClient.PostAsync($"{Constants.ApiBaseUrl}/devicesLogs?api-version=1.0&deviceId={DeviceConfiguration.Id}&status={(newLockStatus ? DeviceStatus.Locked : DeviceStatus.Unlocked)}", null);
            var responseText = await response.Content.ReadAsStringAsync();
        }
        catch (Exception e)
        {
        }
    }


    /// <summary>
    /// The pairing fetch is sent without an Authorization header. The base64 "data" field is
    /// decrypted with the given key, and its UTF-8 text is handed to AuthenticateAsync, whose
    /// result is returned. A non-success status, a missing field, bad base64 or a failed decryption
    /// all return false.
    /// </summary>
    public async Task<bool> LoadPairingAsync(Guid pairingId, byte[] encryptionKey)
    {
        try
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Clear();

            HttpResponseMessage response = await client.GetAsync($"{Constants.ApiBaseUrl}/devices/pairing?api-version=1.0&pairingId={pairingId}");

            if (response.IsSuccessStatusCode)
            {
                var contentString = await response.Content.ReadAsStringAsync();
                var payload = JsonSerializer.Deserialize<Dictionary<string, object>>(contentString);
                var data = Convert.FromBase64String(payload["data"].ToString());
                var decrypt = SuiteB.Decrypt(encryptionKey, new ArraySegment<byte>(data));

                return await authClient.AuthenticateAsync(Encoding.UTF8.GetString(decrypt));
            }

            return false;
        }
        catch (Exception e)
        {
            return false;
        }
    }


}
