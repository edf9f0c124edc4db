using System;
using System.Collections.Generic;
using Cryptor;

namespace LibraryExample
{
    /// <summary>
    /// A short tour of the two libraries: Cryptor and SerializeHelper.
    /// </summary>
    internal static class Program
    {
        [Serializable]
        public class ExampleSettings
        {
            public string UserName { get; set; } = "Anna";
            public List<string> RecentFiles { get; set; } = new List<string> { "report.xml" };
        }

        private static void Main()
        {
            // Cryptor: a string, with the built-in settings and with an own password.
            var encrypted = Cryptor.Cryptor.Encrypt("Grüße aus Köln");
            Console.WriteLine($"Encrypted: {encrypted}");
            Console.WriteLine($"Decrypted: {Cryptor.Cryptor.Decrypt(encrypted)}");
            Console.WriteLine($"Own password: {Cryptor.Cryptor.Decrypt(Cryptor.Cryptor.Encrypt("geheim", "passwort"), "passwort")}");

            // Cryptor: an object to encrypted bytes and back.
            var bytes = new ExampleSettings().SerializeToCryptedBytes();
            var back = bytes.DeSerializeCryptedBytes<ExampleSettings>();
            Console.WriteLine($"Object from {bytes.Length} encrypted bytes: {back.UserName}, {string.Join(", ", back.RecentFiles)}");
        }
    }
}
