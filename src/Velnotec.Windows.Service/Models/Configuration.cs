/*
 * Holds the settings and tokens kept in the data file, with defaults set for a fresh instance,
 * including a random passkey.
 */
using System.Security.Cryptography;

namespace Velnotec.Windows.Service.Models;

public class Configuration
{
    const int Passkey_Characters = 22;
    public Guid DeviceId { get; set; }

    public DateTimeOffset PanicEndTime { get; set; } = DateTimeOffset.MinValue;
    public TimeSpan DelayBetweenLoops { get; set; } = TimeSpan.FromSeconds(2); //default value
    public TimeSpan IdleDurationThreshold { get; set; } = TimeSpan.FromMinutes(2);
    public string? PassKey { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }

    public Configuration()
    {
        PanicEndTime = DateTimeOffset.MinValue;
        // 22 * 3 = 66 random bytes, which Base64 encodes as 88 characters with no padding. Each
        // construction draws a new value.
        var bytes = new byte[Passkey_Characters * 3];
        RandomNumberGenerator.Fill(bytes);
        PassKey = Convert.ToBase64String(bytes);
    }

}
