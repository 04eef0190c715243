// Unity engine stand-in: Resources.Load reads Resources/<path>.json beside the running program into the
// fields that Unity would serialize (public ones, or ones marked [SerializeField]); no file gives null.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public static class Resources
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if(!File.Exists(file))
            {
                return null;
            }
            var asset = Activator.CreateInstance<T>();
            JsonConvert.PopulateObject(File.ReadAllText(file), asset, _settings);
            return asset;
        }

        private class SerializedFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for(var type = objectType; type != null; type = type.BaseType)
                {
                    foreach(var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if(field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        {
                            fields.Add(field);
                        }
                    }
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Unlike Unity, which never serializes readonly fields, this stub forces every
                // listed field to be writable, so a readonly or private field named in the JSON is
                // filled.
                property.Writable = true;
                return property;
            }
        }
    }
}
