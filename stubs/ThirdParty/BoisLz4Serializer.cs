// Stand-in for the Salar.Bois.LZ4 serializer, which NuGet does not serve: the members
// SerializeHelper calls, handing the work on to MessagePack with its LZ4 compression.
using System.IO;
using MessagePack;
using Salar.Bois;

namespace Salar.Bois.LZ4
{
    public class BoisLz4Serializer
    {
        private static readonly MessagePackSerializerOptions Options = BoisSerializer.Options.WithCompression(MessagePackCompression.Lz4BlockArray);

        public void Pickle<T>(T obj, Stream output)
        {
            MessagePackSerializer.Serialize(output, obj, Options);
        }

        public T Unpickle<T>(Stream objectData)
        {
            return MessagePackSerializer.Deserialize<T>(objectData, Options);
        }
    }
}
