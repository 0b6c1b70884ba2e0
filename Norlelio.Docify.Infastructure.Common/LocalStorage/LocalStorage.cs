/*
 * Settings plus a key-value store backed by one JSON file. The configuration names the file,
 * whether it is encrypted, and the salt. LocalStorage loads the whole file into a dictionary when
 * it is constructed, and it serves Get, Store, Exists and Remove from that dictionary. The file is
 * written again only when Persist is called. Each value is kept as its own JSON string inside the
 * outer JSON object, so values of different types share one dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Norlelio.Docify.Application.Interfaces.Repository;

namespace Norlelio.Docify.Infastructure.LocalStorage
{
    public interface ILocalStorageConfiguration
    {
        string Filename { get; set; }
        bool EnableEncryption { get; set; }
        string EncryptionSalt { get; set; }
    }

    public class LocalStorageConfiguration : ILocalStorageConfiguration
    {
        public LocalStorageConfiguration()
        {
        }

        /// <summary>
        /// Each setting is copied, so later changes to the source do not reach this copy.
        /// </summary>
        public LocalStorageConfiguration(ILocalStorageConfiguration other)
        {
            Filename = other.Filename;
            EnableEncryption = other.EnableEncryption;
            EncryptionSalt = other.EncryptionSalt;
        }

        public string Filename { get; set; }
        public bool EnableEncryption { get; set; }
        public string EncryptionSalt { get; set; }
    }

    /// <summary>
    /// Keys and JSON values kept in one file in the temp folder, where the tool window watches for
    /// changes made by other Visual Studio instances. With encryption the file is AES encrypted
    /// under a key derived from the password and the salt; a file that does not decrypt with them
    /// is read as empty.
    /// </summary>
    public class LocalStorage : ILocalStorage
    {
        private readonly ILocalStorageConfiguration _configuration;
        private readonly string _encryptionKey;
        private Dictionary<string, string> _values = new Dictionary<string, string>();

        public LocalStorage(ILocalStorageConfiguration configuration) : this(configuration, null)
        {
        }

        public LocalStorage(ILocalStorageConfiguration configuration, string encryptionKey)
        {
            _configuration = configuration;
            _encryptionKey = encryptionKey;
            Load();
        }

        private string FilePath => Path.Combine(Path.GetTempPath(), _configuration.Filename);

        public void Load()
        {
            // The dictionary is replaced before the file is read. A reload therefore drops any
            // Store or Remove not yet persisted, and a missing file gives an empty store.
            _values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            // Only decryption, Base64 and JSON errors are caught; a failure to read the file
            // itself still throws.
            try
            {
                var content = File.ReadAllText(FilePath);
                if (_configuration.EnableEncryption) content = Decrypt(content);
                // A file holding the JSON null deserializes to null, and the ?? keeps the fresh
                // empty dictionary in that case.
                _values = JsonConvert.DeserializeObject<Dictionary<string, string>>(content) ?? _values;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is JsonException)
            {
                // Written under another key or salt, or damaged: start again from an empty store.
            }
        }

        public bool Exists(string key) => _values.ContainsKey(key);

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an absent key, so callers must
        /// check Exists first.
        /// </summary>
        public T Get<T>(string key) => JsonConvert.DeserializeObject<T>(_values[key]);

        /// <summary>
        /// This changes only memory; the file changes on the next Persist.
        /// </summary>
        public void Store<T>(string key, T value) => _values[key] = JsonConvert.SerializeObject(value);

        public void Remove(string key) => _values.Remove(key);

        public void Persist()
        {
            var content = JsonConvert.SerializeObject(_values);
            File.WriteAllText(FilePath, _configuration.EnableEncryption ? Encrypt(content) : content);
        }

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(_encryptionKey, Encoding.UTF8.GetBytes(_configuration.EncryptionSalt ?? string.Empty), 10000))
            {
                // Thirty-two bytes make an AES-256 key. The same password, salt and 10000
                // iterations give the same key on every run, which is what lets Decrypt read what
                // Encrypt wrote.
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }

        private string Encrypt(string plainText)
        {
            using (var aes = CreateAes())
            {
                // A fresh IV is made for each write and stored in front of the ciphertext. For
                // example, 20 bytes of JSON pad to 32 bytes of ciphertext, and adding the 16-byte
                // IV gives 48 bytes, written as 64 Base64 characters.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        private string Decrypt(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes())
            {
                // AES has a 128-bit block size, so the first 16 bytes are read as the IV and the
                // rest as ciphertext, matching the layout Encrypt writes.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }
    }
}
