// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which has no Linux
// implementation. Data is really encrypted: AES-GCM with a 256-bit key that is made on first use
// and kept in a file in the user's profile (~/.dpapi-stub/<scope>.key, readable by its owner only);
// the optional entropy is bound in as associated data. Output: nonce (12) | tag (16) | length (4,
// little-endian) | cipher text. Like a DPAPI blob it carries its own length, so bytes after it are
// ignored.
using System.Buffers.Binary;
using System.IO;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser = 0,
        LocalMachine = 1
    }

    public static class ProtectedData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int HeaderSize = NonceSize + TagSize + sizeof(int);
        private static readonly object KeyLock = new object();

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            if (userData == null)
            {
                throw new ArgumentNullException(nameof(userData));
            }

            var result = new byte[HeaderSize + userData.Length];
            var nonce = new Span<byte>(result, 0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(result, NonceSize + TagSize, sizeof(int)), userData.Length);
            using (var aes = new AesGcm(GetKey(scope), TagSize))
            {
                aes.Encrypt(nonce, userData, new Span<byte>(result, HeaderSize, userData.Length),
                    new Span<byte>(result, NonceSize, TagSize), optionalEntropy);
            }
            return result;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }
            var length = encryptedData.Length < HeaderSize
                ? -1
                : BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(encryptedData, NonceSize + TagSize, sizeof(int)));
            if (length < 0 || length > encryptedData.Length - HeaderSize)
            {
                throw new CryptographicException("The data is not protected data.");
            }

            var result = new byte[length];
            using (var aes = new AesGcm(GetKey(scope), TagSize))
            {
                // A wrong key, entropy or damaged data throws AuthenticationTagMismatchException,
                // a CryptographicException, as DPAPI does.
                aes.Decrypt(new ReadOnlySpan<byte>(encryptedData, 0, NonceSize),
                    new ReadOnlySpan<byte>(encryptedData, HeaderSize, length),
                    new ReadOnlySpan<byte>(encryptedData, NonceSize, TagSize), result, optionalEntropy);
            }
            return result;
        }

        private static byte[] GetKey(DataProtectionScope scope)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dpapi-stub");
            var file = Path.Combine(folder, scope + ".key");
            lock (KeyLock)
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(folder);
                    var key = RandomNumberGenerator.GetBytes(KeySize);
                    var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
                    if (!OperatingSystem.IsWindows())
                    {
                        options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                    }
                    using (var stream = new FileStream(file, options))
                    {
                        stream.Write(key, 0, key.Length);
                    }
                }

                var stored = File.ReadAllBytes(file);
                if (stored.Length != KeySize)
                {
                    throw new CryptographicException("The key file " + file + " is damaged.");
                }
                return stored;
            }
        }
    }
}
