#region Using Directives

using System;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Wraps an <see cref="IConfigurationStorageProvider"/> with basic encryption.
    /// </summary>
    internal class SecureConfigurationStorageProvider : IConfigurationStorageProvider
    {
        #region Static Fields

        /// <summary>
        /// Protect and Unprotect must use the same entropy. Changing these bytes makes every
        /// previously stored value undecryptable.
        /// </summary>
        private static readonly byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        #endregion // Static Fields

        #region Instance Fields

        private readonly IConfigurationStorageProvider storage;

        #endregion // Instance Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of <see cref="SecureConfigurationStorageProvider"/>
        /// </summary>
        /// <param name="storage">The underlying <see cref="IConfigurationStorageProvider"/> to wrap.</param>
        internal SecureConfigurationStorageProvider(IConfigurationStorageProvider storage)
        {
            this.storage = storage;
        }

        #endregion // Constructors and Destructors

        #region Instance Methods

        /// <summary>
        /// Reads the configuration item with the specified key.
        /// </summary>
        /// <param name="key">The key to read.</param>
        /// <returns>The unencrypted configuration item, or null if the configuration item does not exist.</returns>
        public string ReadConfig(string key)
        {
            var readString = this.storage.ReadConfig(key);
            // A stored null or empty value is returned as null.
            return DecryptString(readString);
        }

        /// <summary>
        /// Writes the configuration item with the specified key.
        /// </summary>
        /// <param name="key">The key of the configuration item.</param>
        /// <param name="value">The unencrypted string value to store.</param>
        /// <returns>True if the operation completes successfully.</returns>
        public bool WriteConfig(string key, string value)
        {
            // A null or empty value is passed to the underlying storage as null.
            string encryptedString = EncryptString(value);
            return this.storage.WriteConfig(key, encryptedString);
        }

        #endregion // Instance Methods

        #region Methods

        /// <summary>
        /// Encrypts a string and base64 encodes the output.
        /// </summary>
        /// <param name="toEncrypt">The string to encrypt.</param>
        /// <returns>The encrypted result, or null if toEncrypt == null or toEncrypt is empty.</returns>
        internal static string EncryptString(string toEncrypt)
        {
            if (string.IsNullOrEmpty(toEncrypt))
            {
                return null;
            }

            // The text is encoded as UTF-16, and DecryptString must decode it with the same
            // encoding.
            byte[] data = Encoding.Unicode.GetBytes(toEncrypt);
            // CurrentUser scope ties the data to the Windows account that encrypted it. A process
            // running under another account cannot decrypt it.
            data = ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="toDecrypt">The string to decrypt.</param>
        /// <returns>The decrypted result, or null if toDecrypt == null or toDecrypt is empty.</returns>
        internal static string DecryptString(string toDecrypt)
        {
            if (string.IsNullOrEmpty(toDecrypt))
            {
                return null;
            }

            // The input must be base64 produced by EncryptString. Other text throws
            // FormatException here, and data protected by another user or with different entropy
            // throws CryptographicException in Unprotect.
            byte[] data = Convert.FromBase64String(toDecrypt);
            data = ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser);
            return Encoding.Unicode.GetString(data);
        }

        #endregion Methods
    }
}
