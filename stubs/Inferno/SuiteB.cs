// Stand-in for SecurityDriven.Inferno's SuiteB (not served here): authenticated encryption with
// AES-GCM under a key derived from the master key. Layout: nonce, tag, ciphertext.
using System.Security.Cryptography;

namespace SecurityDriven.Inferno;

public static class SuiteB
{
    const int nonceSize = 12;
    const int tagSize = 16;

    public static byte[] Encrypt(byte[] masterKey, ArraySegment<byte> plaintext)
    {
        var nonce = RandomNumberGenerator.GetBytes(nonceSize);
        var tag = new byte[tagSize];
        var ciphertext = new byte[plaintext.Count];
        using var aes = new AesGcm(SHA256.HashData(masterKey), tagSize);
        aes.Encrypt(nonce, plaintext, ciphertext, tag);
        return [.. nonce, .. tag, .. ciphertext];
    }

    /// <summary>
    /// Null when the key is wrong or the data was altered.
    /// </summary>
    public static byte[]? Decrypt(byte[] masterKey, ArraySegment<byte> ciphertext)
    {
        if (ciphertext.Count < nonceSize + tagSize)
            return null;
        var plaintext = new byte[ciphertext.Count - nonceSize - tagSize];
        using var aes = new AesGcm(SHA256.HashData(masterKey), tagSize);
        try
        {
            aes.Decrypt(ciphertext[..nonceSize], ciphertext[(nonceSize + tagSize)..], ciphertext[nonceSize..(nonceSize + tagSize)], plaintext);
            return plaintext;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
