/*
 * Lets System.Text.Json write a relationship collection as an array of the related entities' Id
 * values instead of full objects, and read either form back. The factory accepts only types whose
 * generic definition is exactly ICollection<T>. It builds a converter for the element type, which
 * looks up the element's Id property once by reflection.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

public sealed class IdsOnlyCollectionJsonConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(ICollection<>);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var elementType = typeToConvert.GetGenericArguments()[0];
        var converterType = typeof(IdsOnlyCollectionConverter<>).MakeGenericType(elementType);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }

    private sealed class IdsOnlyCollectionConverter<T> : JsonConverter<ICollection<T>>
    {
        /// <summary>
        /// Resolved once per element type. If T has no Id property, the static initializer throws
        /// and the converter cannot be used for that type.
        /// </summary>
        private static readonly PropertyInfo IdProperty = typeof(T).GetProperty("Id") ??
                                                          throw new InvalidOperationException(
                                                              $"{typeof(T).Name} must expose an Id property.");

        public override ICollection<T>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            using var document = JsonDocument.ParseValue(ref reader);
            if (document.RootElement.ValueKind != JsonValueKind.Array)
            {
                throw new JsonException("The relationship collection must be an array.");
            }

            var result = new List<T>();

            foreach (var item in document.RootElement.EnumerateArray())
            {
                // A GUID string becomes a new T with only Id set, a stub referring to an entity by
                // key. Any other element, including a string that is not a GUID, is deserialized
                // as a full T with the same options.
                if (item.ValueKind == JsonValueKind.String && item.TryGetGuid(out var id))
                {
                    if (typeof(T).IsAbstract || typeof(T).IsInterface)
                    {
                        throw new JsonException(
                            "Cannot deserialize an ID-only " + typeof(T).Name +
                            " collection because the element type is abstract.");
                    }

                    // Requires T to have a public parameterless constructor.
                    var entity = Activator.CreateInstance<T>();
                    IdProperty.SetValue(entity, id);
                    result.Add(entity);
                    continue;
                }

                var entityValue = JsonSerializer.Deserialize<T>(item.GetRawText(), options);

                // Elements that deserialize to null are dropped rather than kept as null entries.
                if (entityValue != null)
                {
                    result.Add(entityValue);
                }
            }

            return result;
        }

        public override void Write(Utf8JsonWriter writer, ICollection<T> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();

            foreach (var item in value)
            {
                if (item == null)
                {
                    writer.WriteNullValue();
                    continue;
                }

                // Writes the Id through the serializer, so a Guid appears as a JSON string. Null
                // items are written as null, so the array length matches the collection.
                JsonSerializer.Serialize(writer, IdProperty.GetValue(item), options);
            }

            writer.WriteEndArray();
        }
    }
}
