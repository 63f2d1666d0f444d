// Stand-in for the NetJSON library (not served by the NuGet registry here): only the two members
// the project calls, handing the work on to Newtonsoft.Json. Public properties are written, public
// fields are not: the factories keep their whole view model in a public field, and the JSON they
// save holds their properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NetJSON
{
    public static class NetJSON
    {
        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new PropertiesOnly() });

        public static void Serialize(object value, TextWriter writer)
        {
            serializer.Serialize(writer, value);
        }

        public static T Deserialize<T>(TextReader reader)
        {
            return (T)serializer.Deserialize(reader, typeof(T));
        }

        private class PropertiesOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return base.GetSerializableMembers(objectType).Where(member => member is PropertyInfo).ToList();
            }
        }
    }
}
