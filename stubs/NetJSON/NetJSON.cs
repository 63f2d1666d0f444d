// Stand-in for the NetJSON library (not served by the NuGet registry here):
// only the two members the project calls, handing the work on to Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;

namespace NetJSON
{
    public static class NetJSON
    {
        public static void Serialize(object value, TextWriter writer)
        {
            JsonSerializer.CreateDefault().Serialize(writer, value);
        }

        public static T Deserialize<T>(TextReader reader)
        {
            return (T)JsonSerializer.CreateDefault().Deserialize(reader, typeof(T));
        }
    }
}
