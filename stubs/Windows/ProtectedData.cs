// Stand-in for DPAPI (System.Security.Cryptography.ProtectedData throws off Windows). The data is
// kept readable behind an HMAC of the entropy: Unprotect gives back exactly what Protect was given
// with the same entropy, and throws CryptographicException otherwise. It does not hide the
// data from a reader of the file.
namespace System.Security.Cryptography;

public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine
}

public static class ProtectedData
{
    const int tagSize = 32;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        => [.. Tag(userData, optionalEntropy, scope), .. userData];

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < tagSize)
            throw new CryptographicException("The data is too short to be protected data.");
        var userData = encryptedData[tagSize..];
        // As with DPAPI, the scope that the data was protected under counts, not the one asked for.
        if (!Enum.GetValues<DataProtectionScope>().Any(s => CryptographicOperations.FixedTimeEquals(encryptedData.AsSpan(0, tagSize), Tag(userData, optionalEntropy, s))))
            throw new CryptographicException("The data was not protected with this entropy.");
        return userData;
    }

    static byte[] Tag(byte[] userData, byte[]? entropy, DataProtectionScope scope)
        => HMACSHA256.HashData((byte[])[.. entropy ?? [], (byte)scope], userData);
}
