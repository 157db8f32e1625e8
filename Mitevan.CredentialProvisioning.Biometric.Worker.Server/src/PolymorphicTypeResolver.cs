/*
 * Configures System.Text.Json so BiometricTechnologyProperties is read and written
 * polymorphically, with a "$type" property naming the concrete type. This lets JSON hold any
 * registered property type wherever the base type is declared.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

public class PolymorphicTypeResolver : DefaultJsonTypeInfoResolver
{
    public override JsonTypeInfo GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        var result = base.GetTypeInfo(type, options);
        // Runs for every type the serializer asks about; HandlePolymorphism leaves every type but
        // the base type unchanged.
        HandlePolymorphism(result, typeof(BiometricTechnologyProperties), "$type", BiometricTechnologyProperties.GetAllTypes());
        return result;
    }

    public void HandlePolymorphism(JsonTypeInfo jsonTypeInfo, Type basePointType, string discriminator, IEnumerable<Type> derivedTypes)
    {
        if (jsonTypeInfo.Type == basePointType)
        {
            // Unknown "$type" values make deserialization throw, and serializing a derived type
            // that is not registered below throws too.
            jsonTypeInfo.PolymorphismOptions = new JsonPolymorphismOptions()
            {
                TypeDiscriminatorPropertyName = discriminator,
                IgnoreUnrecognizedTypeDiscriminators = false,
                UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization
            };
            foreach (var derivedType in derivedTypes)
            {
                var typeDiscriminator = GetSubTypeDiscriminator(derivedType);
                // Types with no discriminator, for example those whose FullName is null, are not
                // registered.
                if (!string.IsNullOrEmpty(typeDiscriminator))
                {
                    jsonTypeInfo.PolymorphismOptions.DerivedTypes.Add(new JsonDerivedType(derivedType, typeDiscriminator));
                }
            }
        }
    }

    /// <summary>
    /// For property types inside the Technology namespace, the discriminator is the name relative
    /// to it, e.g. "Mitevan.CredentialProvisioning.Biometric.Technology.Foo" becomes "Foo"; other
    /// types keep their full name.
    /// </summary>
    public static string? GetSubTypeDiscriminator(Type subType)
    {
        string? parentClass = null;
        if (subType.IsAssignableTo(typeof(BiometricTechnologyProperties)))
        {
            parentClass = "Mitevan.CredentialProvisioning.Biometric.Technology";
        }
        var result = subType.FullName;
        if (!string.IsNullOrEmpty(parentClass) && !string.IsNullOrEmpty(result) && result.StartsWith(parentClass))
        {
            // The extra 1 drops the dot after the namespace prefix.
            result = result.Remove(0, parentClass.Length + 1);
        }
        return result;
    }
}
