/*
 * Checks that an encrypted local store written to the temp folder hides its plain text and can be
 * read back only with the salt and password it was written with.
 */
using System;
using System.IO;
using Norlelio.Docify.Infastructure.LocalStorage;
using Xunit;

namespace Norlelio.Docify.Tests
{
    [Collection("backend")]
    public class LocalStorageTests
    {
        private static LocalStorageConfiguration Configuration(string file, string salt) =>
            new LocalStorageConfiguration { Filename = file, EnableEncryption = true, EncryptionSalt = salt };

        [Fact]
        public void EncryptedStore_ReadsBackWithItsKey_AndNotWithAnother()
        {
            // A fresh file name per run keeps this test from reading another run's store.
            var file = "storage-" + Guid.NewGuid().ToString("N") + ".json";
            var storage = new LocalStorage(Configuration(file, "salt-one"), "password");
            storage.Store("LOGIN_INFO", new { Username = "someone@example.com" });
            storage.Persist();

            Assert.DoesNotContain("someone@example.com", File.ReadAllText(Path.Combine(Path.GetTempPath(), file)));
            Assert.True(new LocalStorage(Configuration(file, "salt-one"), "password").Exists("LOGIN_INFO"));
            // Changing either the password or the salt must make the entry unreadable.
            Assert.False(new LocalStorage(Configuration(file, "salt-one"), "another password").Exists("LOGIN_INFO"));
            Assert.False(new LocalStorage(Configuration(file, "salt-two"), "password").Exists("LOGIN_INFO"));
        }
    }
}
