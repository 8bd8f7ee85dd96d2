/*
 * Keeps an OAuth access token alive by trading a refresh token at the token endpoint. Each rotated
 * refresh token is persisted in the shared configuration, so a restart can sign in again through
 * AuthenticateAsync(). GetTokenAsync returns the cached token and renews it when fewer than two
 * minutes remain. All renewals go through RenewTokenAsync, which lets one caller at a time through
 * a semaphore and retries transient failures every five seconds. Outcomes are raised as events,
 * and other services poll IsAuthenticated and IsAuthenticating.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Velnotec.Sdk.Models;
using Velnotec.Windows.Service.Models;
namespace Velnotec.Windows.Service.Services;

//https://auth0.com/docs/api/authentication#resource-owner-password
public class OAuthRopc
{
    const string REFRESH_TOKEN_STORAGE_KEY = "AUTH_REFRESH_TOKEN";
    const string OAUTH_GRANT_TYPE_ROPC_VALUE = "password";
    const string OAUTH_GRANT_TYPE_REFRESH_TOKEN_VALUE = "refresh_token";
    const string OAUTH_EMAIL_KEY_KEY = "username";
    const string OAUTH_PASSWORD_KEY = "password";
    const string OAUTH_SCOPE_KEY = "scope";
    const string OAUTH_GRANT_TYPE_KEY = "grant_type";
    const string OAUTH_REFRESH_TOKEN_KEY = "refresh_token";
    const string OAUTH_CLIENT_ID_KEY = "client_id";
    const string OAUTH_CLIENT_SECRET_KEY = "client_secret";

    private readonly DataFilesService<Configuration> configurationManager;
    private readonly string clientId;
    private readonly string clientSecret;
    private readonly string tokenUrl;
    private readonly string scope;
    /// <summary>
    /// Lets one renewal at a time through, so concurrent callers never spend the same single-use
    /// refresh token twice.
    /// </summary>
    private readonly SemaphoreSlim renewTokenLock = new SemaphoreSlim(1, 1);

    private Guid userId = Guid.Empty;
    private string accessToken = "";
    private string refreshToken = "";
    /// <summary>
    /// The default is DateTimeOffset.MinValue, so the first GetTokenAsync always attempts a
    /// renewal.
    /// </summary>
    private DateTimeOffset tokenExpiry = default!;

    public bool IsAuthenticating { get; private set; } = false;

    public OAuthRopc(DataFilesService<Configuration> configurationManager, string tokenUrl, string scope, string clientId, string? clientSecret = null)
    {
        this.configurationManager = configurationManager;
        this.clientId = clientId;
        this.clientSecret = clientSecret!;
        this.tokenUrl = tokenUrl;
        this.scope = scope;
    }

    public bool IsAuthenticated { get; set; } = false;
    public event EventHandler AuthenticationSuccessful;
    public event EventHandler AuthenticationFailed;
    public event EventHandler SignedOut;

    public async Task<string> GetTokenAsync()
    {
        // Renews when the token expires within two minutes. If there is no refresh token, the
        // renewal returns at once and the current, possibly empty, access token is returned.
        if (tokenExpiry < DateTimeOffset.UtcNow.Add(TimeSpan.FromMinutes(2)))
        {
            await RenewTokenAsync();
        }
        return accessToken;
    }

    /// <summary>
    /// Succeeds when an access token is held afterwards. If the current token is still valid, the
    /// renewal returns early and the existing token counts as success. An empty result triggers a
    /// full sign-out.
    /// </summary>
    public async Task<bool> AuthenticateAsync(string refreshToken)
    {
        await RenewTokenAsync(refreshToken);
        if (string.IsNullOrEmpty(accessToken))
        {
            await SignoutAsync();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the current IsAuthenticated unchanged when no refresh token is stored, so it is
    /// false after a sign-out.
    /// </summary>
    public async Task<bool> AuthenticateAsync()
    {
        string storedToken = configurationManager.Data.RefreshToken!;
        if (string.IsNullOrEmpty(storedToken))
            return IsAuthenticated;
        await RenewTokenAsync(storedToken);
        return IsAuthenticated;
    }

    public Task SignoutAsync()
    {
        IsAuthenticated = false;
        // The file goes, and so does the token kept in memory, which a later save would write back.
        configurationManager.Data.RefreshToken = null;
        configurationManager.DeleteConfiguration();
        // Marking the token expired now, with the refresh token blanked, makes later GetTokenAsync
        // calls return an empty string without contacting the server.
        tokenExpiry = DateTimeOffset.UtcNow;
        refreshToken = "";
        accessToken = "";
        SignedOut?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public async Task RenewTokenAsync(string? requestedRefreshToken = null)
    {
        await renewTokenLock.WaitAsync();
        try
        {

            // This is checked again inside the lock: a caller that waited behind a successful
            // renewal returns here without a second request.
            if (tokenExpiry >= DateTimeOffset.UtcNow.Add(TimeSpan.FromMinutes(2)))
                return;
            string refreshTokenToUse = requestedRefreshToken ?? refreshToken;

            // With neither a passed nor a cached refresh token there is nothing to exchange, so
            // nothing changes.
            if (string.IsNullOrWhiteSpace(refreshTokenToUse))
                return;
            IsAuthenticating = true;
            // Loops until an outcome is certain. Success, a response without tokens, 401 and 400
            // all return. Other status codes and exceptions wait five seconds and try again
            // indefinitely.
            do
            {
                using var client = new HttpClient();
                using var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { OAUTH_GRANT_TYPE_KEY, OAUTH_GRANT_TYPE_REFRESH_TOKEN_VALUE },
                    { OAUTH_REFRESH_TOKEN_KEY, refreshTokenToUse },
                    { OAUTH_SCOPE_KEY, scope }, // adjust asper your API resources,
                    { OAUTH_CLIENT_ID_KEY, clientId },
                    { OAUTH_CLIENT_SECRET_KEY, clientSecret }
                });

                try
                {
                    var response = await client.PostAsync(tokenUrl, content);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        var tokenResponse = JsonSerializer.Deserialize<JwtToken>(responseBody);
                        // A 2xx response missing either token is treated as a rejection, not
                        // retried.
                        if (tokenResponse == null ||
                            string.IsNullOrWhiteSpace(tokenResponse.access_token) ||
                            string.IsNullOrWhiteSpace(tokenResponse.refresh_token))
                        {
                            accessToken = string.Empty;
                            AuthenticationFailed?.Invoke(this, EventArgs.Empty);
                            IsAuthenticated = false;
                            return;
                        }
                        accessToken = tokenResponse.access_token;
                        // A retry after this point must use the rotated token: the old one is spent.
                        refreshToken = refreshTokenToUse = tokenResponse.refresh_token;
                        tokenExpiry = DateTimeOffset.UtcNow.AddSeconds(tokenResponse.token_expiry);
                        configurationManager.Data.RefreshToken = tokenResponse.refresh_token;
                        configurationManager.Save();
                        DecodeToken();
                        IsAuthenticated = true;
                        AuthenticationSuccessful?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        accessToken = string.Empty;
                        AuthenticationFailed?.Invoke(this, EventArgs.Empty);
                        IsAuthenticated = false;
                        return;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                await Task.Delay(5000);
            }
            while (true);
        }
        finally
        {
            // Runs on every exit, including the early returns, so the flag and the semaphore are
            // always released.
            IsAuthenticating = false;
            renewTokenLock.Release();
        }
    }


    public void DecodeToken()
    {
        var parts = accessToken.Split('.');

        // Decode the payload (2nd part of the token)
        var payload = parts[1];

        // JWTs use Base64Url encoding, so handle padding manually
        payload = payload.Replace('-', '+').Replace('_', '/');
        // Base64 needs a length that is a multiple of 4. A 10-character payload has remainder 2
        // and gets "==" to reach 12; remainder 3 gets one "=".
        switch (payload.Length % 4)
        {
            case 2: payload += "=="; break;
            case 3: payload += "="; break;
        }

        var jsonBytes = Convert.FromBase64String(payload);
        var json = Encoding.UTF8.GetString(jsonBytes);

        var claims = JsonSerializer.Deserialize<Dictionary<string, object>>(json)!;

        // The subject claim must parse as a GUID; otherwise Guid.Parse throws out of the renewal's
        // try block.
        userId = Guid.Parse(claims["sub"].ToString()!);
    }

}
