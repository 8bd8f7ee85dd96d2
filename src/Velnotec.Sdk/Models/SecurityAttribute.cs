/*
 * Holds a 64-byte key from a cryptographic random generator and a newest-first log of consumed
 * TOTP codes with UTC use times.
 */
using System.Security.Cryptography;

namespace Velnotec.Sdk.Models;


public class SecurityAttribute
{
    public string Id { get; set; }
    public byte[] SecurityKey { get; set; }
    public LinkedList<KeyValuePair<string, DateTimeOffset>> UsedTotps { get; set; } = new LinkedList<KeyValuePair<string, DateTimeOffset>>();


    public void ConsumeTotp(string totp)
    {
        UsedTotps.AddFirst(new KeyValuePair<string, DateTimeOffset>(totp, DateTimeOffset.UtcNow));

        // New entries go to the head, so stale ones are trimmed from the tail until the last is
        // under one hour old.
        while (UsedTotps.Last != null && UsedTotps.Last.Value.Value < DateTimeOffset.UtcNow.Subtract(TimeSpan.FromHours(1)))
        {
            UsedTotps.RemoveLast();
        }
    }

    public static byte[] GenerateSecurityKey()
    {
        using (var rng = new RNGCryptoServiceProvider())
        {
            byte[] key = new byte[64];
            rng.GetBytes(key);
            return key;
        }
    }

}
