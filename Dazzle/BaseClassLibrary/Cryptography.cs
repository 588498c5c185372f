using System;
using System.Security.Cryptography;
using System.Text;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// How tokens are protected: Enabled and DPAPI protect them with the user's DPAPI key, Disabled
    /// and NoProtection keep them as they are.
    /// </summary>
    public enum ProtectionMode
    {
        Enabled,
        Disabled,
        DPAPI,
        NoProtection
    }

    public interface ICryptography
    {
        string Encrypt(string text, byte[] entropy);

        string Decrypt(string text, byte[] entropy);

        /// <summary>
        /// Entropy tied to a store and a fixed value, so a token decrypts only for the store it
        /// was encrypted for.
        /// </summary>
        byte[] GenerateEntropy(string storeConfigUrl, string salt);
    }

    public class Cryptography : ICryptography
    {
        private readonly ProtectionMode mode;

        public Cryptography(ProtectionMode mode)
        {
            this.mode = mode;
        }

        private bool Protects => mode == ProtectionMode.Enabled || mode == ProtectionMode.DPAPI;

        /// <summary>
        /// Protected text comes back as Base64.
        /// </summary>
        public string Encrypt(string text, byte[] entropy)
        {
            if (!Protects)
                return text;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), entropy, DataProtectionScope.CurrentUser));
        }

        public string Decrypt(string text, byte[] entropy)
        {
            if (!Protects)
                return text;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), entropy, DataProtectionScope.CurrentUser));
        }

        public byte[] GenerateEntropy(string storeConfigUrl, string salt)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(storeConfigUrl + salt));
        }
    }
}
