using System;
using System.Collections.Generic;
using System.IO;
using Cryptor;
using SerializeHelper;
using SerializeHelper.Model;

namespace LibraryExample
{
    [Serializable]
    public class ExampleSettings
    {
        public string UserName { get; set; }
        public List<string> RecentFiles { get; set; }
    }

    /// <summary>
    /// A short tour of the two libraries: Cryptor and SerializeHelper.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var example = new ExampleSettings { UserName = "Anna", RecentFiles = new List<string> { "report.xml" } };

            // Cryptor: a string, with the built-in settings and with an own password.
            var encrypted = Cryptor.Cryptor.Encrypt("Grüße aus Köln");
            Console.WriteLine($"Encrypted: {encrypted}");
            Console.WriteLine($"Decrypted: {Cryptor.Cryptor.Decrypt(encrypted)}");
            Console.WriteLine($"Own password: {Cryptor.Cryptor.Decrypt(Cryptor.Cryptor.Encrypt("geheim", "passwort"), "passwort")}");

            // Cryptor: an object to encrypted bytes and back.
            var bytes = example.SerializeToCryptedBytes();
            var back = bytes.DeSerializeCryptedBytes<ExampleSettings>();
            Console.WriteLine($"Object from {bytes.Length} encrypted bytes: {back.UserName}, {string.Join(", ", back.RecentFiles)}");

            // SerializeHelper: settings saved to a folder and loaded back.
            var folder = Path.Combine(Path.GetTempPath(), "LibraryExample");
            var settings = new AppSettingsHelper<ExampleSettings>(folder, SettingsFileType.XML);
            settings.SaveSettings(example);
            var loaded = settings.LoadSettings();
            Console.WriteLine($"Settings loaded from {Path.Combine(folder, "Settings.config")}: {loaded.UserName}, {string.Join(", ", loaded.RecentFiles)}");
        }
    }
}
