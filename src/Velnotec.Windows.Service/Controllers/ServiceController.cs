/*
 * Exposes two HTTP GET endpoints that report and reset the service's sign-in state.
 * connectionStatus reads the shared OAuthRopc and ApiService flags. While signed in or signing in,
 * it returns 200 with the user's names and the four authentication and connection flags. Otherwise
 * it loads the current pairing from CryptoService, renews it when expired, and answers 401 with
 * the pairing data. signout renews the pairing and tears down the token, the API connection and
 * the protection loop.
 */
using Velnotec.Sdk.Enums;
using Velnotec.Sdk.Models;
using Velnotec.Windows.Service.Models;
using Velnotec.Windows.Service.Services;
using Microsoft.AspNetCore.Mvc;

namespace Velnotec.Windows.Service.Controllers;

/// <summary>
/// The [controller] token resolves to the class name without its suffix, so the routes are
/// /Service/connectionStatus and /Service/signout.
/// </summary>
[ApiController]
[Route("[controller]")]
public class ServiceController : ControllerBase
{
    private readonly DataFilesService<Configuration> configurationManager;
    private readonly OAuthRopc oAuthRopc;
    private readonly ApiService apiService;
    private readonly WindowsProtectionService windowsProtectionService;
    private readonly CryptoService cryptoService;

    public ServiceController
        (DataFilesService<Configuration> windowsConfigFilesManager, OAuthRopc oAuthRopc, ApiService apiService, WindowsProtectionService windowsProtectionService, CryptoService cryptoService)
    {
        configurationManager = windowsConfigFilesManager;
        this.oAuthRopc = oAuthRopc;
        this.apiService = apiService;
        this.windowsProtectionService = windowsProtectionService;
        this.cryptoService = cryptoService;
    }

    [HttpGet("connectionStatus")]
    public async Task<IActionResult> GetConnectionStatus()
    {

        if (oAuthRopc.IsAuthenticated)
        {
            return Ok(new InternalComms(
                    apiService.FirstName,
                    apiService.LastName,
                    oAuthRopc.IsAuthenticated,
                    oAuthRopc.IsAuthenticating,
                    apiService.Connected,
                    apiService.Connecting
                ));
        }
        else
        {
            if (oAuthRopc.IsAuthenticating)
            {
                return Ok(new InternalComms(
                    apiService.FirstName,
                    apiService.LastName,
                    oAuthRopc.IsAuthenticated,
                    oAuthRopc.IsAuthenticating,
                    apiService.Connected,
                    apiService.Connecting
                ));
            }
            else
            {
                // This path is reached only when neither signed in nor signing in. The load uses
                // the current pair, and the expiry check comes after it, so an expired pair is
                // replaced before the response is built.
                await apiService.LoadPairingAsync(cryptoService.PairingId, cryptoService.Key);
                if (cryptoService.Expires <= DateTimeOffset.UtcNow)
                {
                    cryptoService.Renew();
                }
                // Key is a byte array, which System.Text.Json writes as a Base64 string in this
                // body.
                return Unauthorized(new { cryptoService.PairingId, cryptoService.Key, Purpose = QrPurpose.LinkPcToAccount, Environment.MachineName });
            }
        }
    }

    [HttpGet("signout")]
    public async Task<IActionResult> Signout()
    {
        // The pairing is renewed first, so the next status poll after sign-out hands out a fresh
        // id and key.
        this.cryptoService.Renew();
        await oAuthRopc.SignoutAsync();
        await apiService.DisconnectAsync();
        windowsProtectionService.StopMonitoring();
        apiService.FirstName = String.Empty;
        apiService.LastName = String.Empty;
        return Ok();
    }
}
