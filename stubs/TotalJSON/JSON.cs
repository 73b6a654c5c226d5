// Stand-in for Leguar's TotalJSON values (namespace Leguar.TotalJSON), written for this project from
// its callers in src/. The JSON work is done by System.Text.Json.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Leguar.TotalJSON
{
    /// <summary>Any JSON value.</summary>
    public class JValue
    {
        internal readonly JsonNode node;

        internal JValue(JsonNode node)
        {
            this.node = node;
        }

        /// <summary>Compact JSON text of this value.</summary>
        public string CreateString() => node == null ? "null" : node.ToJsonString(Options(null, null));

        public override string ToString() => CreateString();

        /// <summary>
        /// Options that read and write an object's fields (public ones and [SerializeField] ones,
        /// not [NonSerialized] ones, not properties), as TotalJSON does.
        /// </summary>
        internal static JsonSerializerOptions Options(SerializeSettings serialize, DeserializeSettings deserialize)
        {
            bool requireAll = deserialize != null && deserialize.RequireAllFieldsArePopulated;
            return requireAll ? strictOptions ??= NewOptions(true) : lenientOptions ??= NewOptions(false);
        }

        private static JsonSerializerOptions strictOptions;
        private static JsonSerializerOptions lenientOptions;

        private static JsonSerializerOptions NewOptions(bool requireAll)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info => FieldsOnly(info, requireAll));
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        private static void FieldsOnly(JsonTypeInfo info, bool requireAll)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo property = info.Properties[i];
                if (!(property.AttributeProvider is FieldInfo field) || field.IsDefined(typeof(NonSerializedAttribute), false)) info.Properties.RemoveAt(i);
                else if (requireAll) property.IsRequired = true;
            }
            foreach (FieldInfo field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!field.IsDefined(typeof(UnityEngine.SerializeField), true) || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (info.Properties.Any(p => p.Name == field.Name)) continue;
                JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                property.IsRequired = requireAll;
                info.Properties.Add(property);
            }
        }
    }

    /// <summary>A JSON object.</summary>
    public class JSON : JValue
    {
        internal JSON(JsonObject node)
            : base(node)
        {
        }

        /// <summary>Parses JSON text whose root is an object; anything else throws.</summary>
        public static JSON ParseString(string jsonString)
        {
            JsonNode node = JsonNode.Parse(jsonString);
            if (node is JsonObject obj) return new JSON(obj);
            throw new JsonException("JSON text does not hold an object at its root.");
        }

        /// <summary>Turns an object's fields (recursively, dictionaries and lists included) into JSON.</summary>
        public static JValue Serialize(object obj, SerializeSettings serializeSettings = null)
        {
            JsonNode node = obj == null ? null : JsonSerializer.SerializeToNode(obj, obj.GetType(), Options(serializeSettings, null));
            return node is JsonObject jsonObject ? new JSON(jsonObject) : new JValue(node);
        }

        /// <summary>Builds a new T from this object's fields, with the same field types it was saved from.</summary>
        public T Deserialize<T>(DeserializeSettings deserializeSettings = null)
        {
            return node.Deserialize<T>(Options(null, deserializeSettings ?? new DeserializeSettings()));
        }
    }
}
