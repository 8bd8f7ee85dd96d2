using Velnotec.Sdk.Enums;

namespace Velnotec.Windows.Service;

public class Constants
{
    public const string ClientId = "<client-id>";

    public const string GrantType = "refresh_token";

    public const string RedirectUri = "https://login.devicelock.example/oauth2/nativeclient";

    public const string TokenEndpoint = "https://login.devicelock.example/devicelock.onmicrosoft.com/oauth2/v2.0/token?p=b2c_1_signup_signin";

    public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("VELNOTEC_API_URL") ?? "https://api.devicelock.example";

    public static readonly string? SignalRUrl = Environment.GetEnvironmentVariable("VELNOTEC_HUB_URL") ??
    #if DEBUG
        "https://api-beta.devicelock.example/control";
#else
        "https://api.devicelock.example/control";
#endif

    public const Capabilities
        DeviceCapabilities =
            Capabilities.Lock |
            Capabilities.Panic |
            Capabilities.Reboot |
            Capabilities.Shutdown |
            Capabilities.AdvancedIdleReporting;

    public const int BuildNumber = 320;
}
