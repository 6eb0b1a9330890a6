/*
 * Protects the stored secret phrase and account number with the user's pin. AES encrypts them into
 * base64 text, using a key and IV derived from the pin by PBKDF2 with a fixed salt. The pin itself
 * is checked by comparing a stored SHA-512 hex hash with the hash of a fixed suffix plus the typed
 * pin. Because salt and IV are fixed, the same text and pin always give the same ciphertext, which
 * is what lets decryption rebuild the key from the pin alone.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace blockchain
{
    static class security
    {
        private const String PIN_SURFIX = "IL0v3V00n~"; //same suffix LinkAccountActivity hashes the pin with
        /// <summary>
        /// Fixed, so the same pin derives the same key on every run.
        /// </summary>
        private static readonly byte[] SALT = Encoding.UTF8.GetBytes("blockChainWallet.salt");

        public static String SHA512StringHash(String text)
        {
            using (SHA512 sha = SHA512.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                // Always 128 lowercase hex characters.
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        private static Aes createAes(String password)
        {
            //derive 32 bytes key + 16 bytes IV from the password
            byte[] bytes = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? ""), SALT, 10000, HashAlgorithmName.SHA256, 48);
            Aes aes = Aes.Create();
            // 32 bytes select AES-256; the Aes object keeps its default CBC mode and PKCS7
            // padding.
            aes.Key = bytes[0..32];
            aes.IV = bytes[32..48];
            return aes;
        }

        public static String AES_Encrypt(String text, String password)
        {
            using (Aes aes = createAes(password))
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static String AES_Decrypt(String text, String password)
        {
            //throws when the text is not ours or the password is wrong
            using (Aes aes = createAes(password))
            using (ICryptoTransform dec = aes.CreateDecryptor())
            {
                // Text that is not base64 throws FormatException before decryption starts.
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        public static String getEncryptedSecredPhrase(String text, String pin)
        {
            return AES_Encrypt(text, pin);
        }

        public static String getEncryptedAcctNo(String text, String pin)
        {
            return AES_Encrypt(text, pin);
        }

        public static String getSecretPhrase(String enc, String pin)
        {
            if (String.IsNullOrEmpty(enc)) //nothing saved yet
                return "";
            return AES_Decrypt(enc, pin);
        }

        public static String getAcctNo(String enc, String pin)
        {
            // An empty or missing stored value means nothing is saved, so the result is empty
            // instead of a decryption error.
            if (String.IsNullOrEmpty(enc))
                return "";
            return AES_Decrypt(enc, pin);
        }

        public static bool authentication(String storedHash, String pin)
        {
            // A null pin hashes the suffix alone.
            return storedHash == SHA512StringHash(PIN_SURFIX + pin);
        }

        //preference names holding the account no and the secret phrase
        public static String[] AccountNoConfig()
        {
            // A new array on each call, so a caller changing it does not affect others.
            return new String[] { "T2" };
        }

        public static String[] SecretPhraseConfig()
        {
            return new String[] { "T1" };
        }
    }
}
