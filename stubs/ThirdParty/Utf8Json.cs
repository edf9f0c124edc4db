// Stand-in for Utf8Json, which NuGet does not serve: the members SerializeHelper calls, handing
// the work on to System.Text.Json (public properties and fields, as Utf8Json writes them).
using System.Text.Json;

namespace Utf8Json
{
    public struct JsonReader
    {
        internal readonly byte[] Bytes;

        public JsonReader(byte[] bytes)
        {
            Bytes = bytes;
        }
    }

    public static class JsonSerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static byte[] Serialize<T>(T obj)
        {
            return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(obj, Options);
        }

        public static T Deserialize<T>(ref JsonReader reader)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(reader.Bytes, Options);
        }

        public static T Deserialize<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
