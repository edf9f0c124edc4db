// Stand-in for the Salar.Bois serializer, which NuGet does not serve: the members SerializeHelper
// calls, handing the work on to MessagePack (contractless, so no attributes are needed).
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace Salar.Bois
{
    public class BoisSerializer
    {
        internal static readonly MessagePackSerializerOptions Options = MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolver.Instance);

        public void Serialize<T>(T obj, Stream output)
        {
            MessagePackSerializer.Serialize(output, obj, Options);
        }

        public T Deserialize<T>(Stream objectData)
        {
            return MessagePackSerializer.Deserialize<T>(objectData, Options);
        }
    }
}
