/*
 * Encrypts and decrypts short text with AES-256 in CBC mode, deriving the key from a passphrase
 * through PasswordDeriveBytes with no salt and using the fixed IV, so the same passphrase and
 * input always give the same Base64 ciphertext. Program uses it to write the RAPassword value of
 * the configuration file and to read it back.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DynamicDeactivation
{
    class Crypto
    {
        private const string IV = "asV92E74zt7QZGnN";
        private const int keySize = 256;

        /// <summary>
        /// Returns the UTF-8 bytes of the input encrypted and Base64-encoded, with empty input
        /// returning an empty string instead of a padded block. With the default PKCS7 padding, 5
        /// plaintext bytes become one 16-byte block, which is 24 Base64 characters.
        /// </summary>
        public static string encryptString(string inputText, string passPhrase)
        {
            if (inputText.Length < 1) { return ""; }
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(IV);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(inputText);
            var key = new PasswordDeriveBytes(passPhrase, null);
            // 256 / 8 = 32 bytes, so the cipher runs with a 256-bit key.
            byte[] keyBytes = key.GetBytes(keySize / 8);
            var aes = new RijndaelManaged();
            aes.Mode = CipherMode.CBC;
            var encryptor = aes.CreateEncryptor(keyBytes, initVectorBytes);
            var memoryStream = new System.IO.MemoryStream();
            var cryptStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the padded last block, and reading the MemoryStream before it
            // would miss that block.
            cryptStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string decryptString(string inputText, string passPhrase)
        {
            if (inputText.Length < 1) { return ""; }
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(IV); 
            byte[] cipherTextBytes = Convert.FromBase64String(inputText);
            var key = new PasswordDeriveBytes(passPhrase, null);
            byte[] keyBytes = key.GetBytes(keySize / 8);
            var aes = new RijndaelManaged();
            aes.Mode = CipherMode.CBC;
            var decryptor = aes.CreateDecryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Plaintext is never longer than its ciphertext, so a buffer of the ciphertext's
            // length suffices, and decryptedByteCount gives the length left once padding is
            // removed.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = cryptStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
            memoryStream.Close();
            cryptStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
