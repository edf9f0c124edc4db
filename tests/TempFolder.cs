using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A fresh folder under the temp path for a test's files.
    /// </summary>
    internal static class TempFolder
    {
        public static string Create()
        {
            var path = Path.Combine(Path.GetTempPath(), "zensania-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
