using System;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// CNG (ncrypt) calls for the connection-leasing key pair.
    /// </summary>
    public static class CryptoNativeMethods
    {
        private const string KeyStorageProvider = "Microsoft Software Key Storage Provider";
        private const string ConnectionLeasingKeyName = "DazzleConnectionLeasingKeyPair";

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenStorageProvider(out IntPtr provider, string providerName, int flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenKey(IntPtr provider, out IntPtr key, string keyName, int legacyKeySpec, int flags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptDeleteKey(IntPtr key, int flags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFreeObject(IntPtr handle);

        /// <summary>
        /// Deletes the user's connection-leasing key pair; true when it is gone.
        /// </summary>
        public static bool DeleteCKeyPair()
        {
            if (NCryptOpenStorageProvider(out IntPtr provider, KeyStorageProvider, 0) != 0)
                return false;
            try
            {
                // NCryptDeleteKey frees the key handle, whether or not it succeeds.
                return NCryptOpenKey(provider, out IntPtr key, ConnectionLeasingKeyName, 0, 0) == 0 && NCryptDeleteKey(key, 0) == 0;
            }
            finally
            {
                NCryptFreeObject(provider);
            }
        }
    }
}
