/*
 * Holds a short-lived pairing secret: a random 32-byte key and a new GUID, valid for five minutes
 * from creation or the last Renew.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Velnotec.Windows.Service.Services
{
    public class CryptoService
    {
        public byte[] Key { get; private set; } = default!;
        public Guid PairingId { get; private set; }
        public DateTimeOffset Expires { get; private set; }

        const int keyLength = 32;

        public CryptoService()
        {
            Key = RandomNumberGenerator.GetBytes(keyLength);
            PairingId = Guid.NewGuid();
            Expires = DateTimeOffset.UtcNow.AddMinutes(5);
        }

        /// <summary>
        /// Replaces all three values together, so an old id never pairs with a new key.
        /// </summary>
        public void Renew()
        {
            Key = RandomNumberGenerator.GetBytes(keyLength);
            PairingId = Guid.NewGuid();
            Expires = DateTimeOffset.UtcNow.AddMinutes(5);
        }
    }
}
