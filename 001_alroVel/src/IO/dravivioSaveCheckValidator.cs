/*
 * Produces a salted MD5 digest of text as a hex string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace alroVel.IO
{
    public static class dravivioSaveCheckValidator
    {
        public static string GetSaveHash(string data)
        {
            return GetMD5HashString(data + GetSalt());
        }

        public static string GetMD5HashString(string str)
        {
            MD5 instance = MD5.Create();
            instance.Initialize();
            // BitConverter writes the 16 digest bytes as pairs joined by dashes; removing the
            // dashes leaves 32 uppercase hex digits.
            return BitConverter.ToString(instance.ComputeHash(Encoding.UTF8.GetBytes(str))).Replace("-", string.Empty);
        }

        private static string GetSalt()
        {
            return "SAVE_HASH_SALT_PLACEHOLDER";
        }
    }
}
