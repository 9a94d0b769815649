/*
 * Encrypts strings and objects to Base64 text with AES, and reverses the process. Objects pass
 * through JSON and UTF-8 first. Every path meets in Encrypt and Decrypt, which create a fresh
 * transform from one shared algorithm instance and run the bytes through Transform. Key and IV are
 * fixed when the type initializes, so text encrypted in one run decrypts in another.
 */
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace alroVel.IO
{
    public static class dravivioSaveCryptor
    {
        private static readonly byte[] IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Static field initializers run in textual order, so IV is set before this line calls
        /// GetKey; moving this field above IV would give GetKey a null salt.
        /// </summary>
        private static readonly SymmetricAlgorithm CRYPTO = CreateCreateCryptoAlgorithm();

        public static string EncryptObject<T>(T message)
        {
            if (message == null)
                return null;

            var json = JsonConvert.SerializeObject(message);
            return Encrypt(System.Text.Encoding.UTF8.GetBytes(json));
        }

        public static T DecryptObject<T>(string encrypted)
        {
            if (encrypted == null)
                return default(T);
            var json = System.Text.Encoding.UTF8.GetString(Decrypt(encrypted));
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string EncryptString(string message)
        {
            if (message == null)
                return null;
            return Encrypt(System.Text.Encoding.UTF8.GetBytes(message));
        }

        public static string DecryptString(string encrypted)
        {
            if (encrypted == null)
                return null;

            var encryptedBytes = Decrypt(encrypted);
            return System.Text.Encoding.UTF8.GetString(encryptedBytes);
        }

        public static string Encrypt(byte[] message)
        {
            if (message == null)
                return null;

            // Each call gets its own transform, disposed afterwards, while CRYPTO itself lives for
            // the life of the process.
            using (ICryptoTransform encryptor = CRYPTO.CreateEncryptor())
            {
                byte[] bytes = Transform(message, encryptor);
                return System.Convert.ToBase64String(bytes);
            }
        }

        public static byte[] Decrypt(string encrypted)
        {
            if (encrypted == null)
                return null;

            using (ICryptoTransform decryptor = CRYPTO.CreateDecryptor())
            {
                // Malformed Base64 throws a FormatException here, before any decryption.
                var encryptedBytes = System.Convert.FromBase64String(encrypted);
                return Transform(encryptedBytes, decryptor);
            }
        }

        private static byte[] Transform(byte[] message, ICryptoTransform cryptoTransform)
        {
            if (message == null)
                return null;
            // Empty input skips the cipher and returns empty, so "" encrypts to "" and decrypts
            // back to "". Non-empty input always gains padding up to the next whole 16-byte block:
            // 5 bytes become 16, and 16 bytes become 32.
            if (message.Length == 0)
                return new byte[0];

            using (var mem = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(mem, cryptoTransform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(message, 0, message.Length);
                    // FlushFinalBlock writes the padded last block when encrypting and strips the
                    // padding when decrypting; mem is read only after it.
                    cryptoStream.FlushFinalBlock();
                    return mem.ToArray();
                }
            }
        }

        private static byte[] GetKey()
        {
            var pass = "SAVE_KEY_PASSWORD_PLACEHOLDER";
            using (Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(pass, IV, 100))
            {
                // IV.Length is 16, so the derived key is 16 bytes, matching KeySize 128.
                return rfc.GetBytes(IV.Length);
            }
        }

        private static SymmetricAlgorithm CreateCreateCryptoAlgorithm()
        {
            var crypto = new AesCryptoServiceProvider
            {
                KeySize = 128,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = IV,
                Key = GetKey()
            };
            return crypto;
        }
    }
}
