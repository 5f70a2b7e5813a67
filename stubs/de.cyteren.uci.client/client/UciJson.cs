// Stand-in for the vendor's UCI client library (IKVM-converted Java): how request arguments, results and event
// arguments travel as JSON inside the stanzas. Beans go by their fields, Java enums by name, Integer/Boolean as
// numbers/booleans, java.util lists as arrays whose non-string elements carry their type, files with their content.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace de.cyteren.integration.uci.v30.client.transport.xmpp
{
    internal static class UciJson
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = { new JavaEnumConverter(), new JavaBoxConverter(), new JavaListConverter(), new JavaFileConverter() }
        });

        public static string WriteArgs(object[] args, ParameterInfo[] parameters) =>
            new JArray((args ?? Array.Empty<object>()).Select((arg, i) => ToToken(arg, parameters[i].ParameterType))).ToString(Formatting.None);

        public static object[] ReadArgs(string json, ParameterInfo[] parameters)
        {
            var tokens = JArray.Parse(json);
            return parameters.Select((parameter, i) => FromToken(tokens[i], parameter.ParameterType)).ToArray();
        }

        public static string Write(object value, Type type) => ToToken(value, type).ToString(Formatting.None);

        public static object Read(string json, Type type) =>
            type == typeof(void) ? null : FromToken(JToken.Parse(json), type);

        private static JToken ToToken(object value, Type type)
        {
            if (value is null)
            {
                return JValue.CreateNull();
            }

            var writer = new JTokenWriter();
            Serializer.Serialize(writer, value, type);
            return writer.Token;
        }

        private static object FromToken(JToken token, Type type) =>
            token.Type == JTokenType.Null ? null : token.ToObject(type, Serializer);

        private sealed class JavaEnumConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(global::java.lang.Enum).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(((global::java.lang.Enum)value).name());

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.Null ? null : global::java.lang.Enum.valueOf(objectType, (string)reader.Value);
        }

        private sealed class JavaBoxConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(global::java.lang.Integer) || objectType == typeof(global::java.lang.Boolean);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value is global::java.lang.Integer integer)
                {
                    writer.WriteValue(integer.intValue());
                }
                else
                {
                    writer.WriteValue(((global::java.lang.Boolean)value).booleanValue());
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType switch
                {
                    JsonToken.Null => null,
                    JsonToken.Boolean => global::java.lang.Boolean.valueOf((bool)reader.Value),
                    _ => global::java.lang.Integer.valueOf(Convert.ToInt32(reader.Value))
                };
        }

        private sealed class JavaListConverter : JsonConverter
        {
            private static readonly string[] Assemblies = { typeof(global::java.lang.Integer).Assembly.GetName().Name, typeof(JavaListConverter).Assembly.GetName().Name };

            public override bool CanConvert(Type objectType) => typeof(global::java.util.Collection).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                for (var iterator = ((global::java.util.Collection)value).iterator(); iterator.hasNext();)
                {
                    var element = iterator.next();
                    if (element is null or string)
                    {
                        writer.WriteValue((string)element);
                        continue;
                    }

                    var type = element.GetType();
                    writer.WriteStartObject();
                    writer.WritePropertyName("type");
                    writer.WriteValue($"{type.FullName}, {type.Assembly.GetName().Name}");
                    writer.WritePropertyName("value");
                    serializer.Serialize(writer, element, type);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var list = new global::java.util.LinkedList();
                foreach (var token in JArray.Load(reader))
                {
                    if (token.Type != JTokenType.Object)
                    {
                        list.add(token.ToObject<string>());
                        continue;
                    }

                    var typeName = (string)token["type"];
                    if (!Assemblies.Contains(typeName.Split(", ")[1]))
                    {
                        throw new JsonSerializationException("Unexpected element type " + typeName);
                    }

                    list.add(token["value"].ToObject(Type.GetType(typeName, true), serializer));
                }

                return list;
            }
        }

        private sealed class JavaFileConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(global::java.io.File);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var path = ((global::java.io.File)value).getPath();
                writer.WriteStartObject();
                writer.WritePropertyName("name");
                writer.WriteValue(Path.GetFileName(path));
                writer.WritePropertyName("content");
                writer.WriteValue(File.ReadAllBytes(path));
                writer.WriteEndObject();
            }

            /// <summary>The content lands in a file of its own in the temp folder, as a downloaded file does.</summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }

                var file = JObject.Load(reader);
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "uci-files", Guid.NewGuid().ToString("N")));
                var path = Path.Combine(folder.FullName, Path.GetFileName((string)file["name"]));
                File.WriteAllBytes(path, file["content"].ToObject<byte[]>());
                return new global::java.io.File(path);
            }
        }
    }
}
