using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Biometric
{
    /// <summary>
    /// Base class for biometric technology properties
    /// </summary>
    public abstract class BiometricTechnologyProperties : ICloneable
    {
        /// <summary>
        /// Get the type of properties
        /// </summary>
        [JsonIgnore]
        public abstract string Name { get; }
        
        /// <summary>
        /// Store the captured data in the given field
        /// </summary>
        public string? FieldName { get;
            set;
        }

        /// <summary>
        /// Send an error if no data captured
        /// </summary>
        public bool EmptyDataAsError { get; set; }

        /// <summary>
        /// Message to display
        /// </summary>
        public string? CustomMessage { get; set;
            
        }

        /// <summary>
        /// Implements ICloneable
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // Shallow copy; the strings are shared, which is harmless because they are immutable.
            return MemberwiseClone();
        }

        /// <summary>
        /// Discriminator for polymorphic deserialization
        /// </summary>
        public const string Discriminator = "$type";

        /// <summary>
        /// Dynamic properties types
        /// Gets the specific types defined in this DLL.
        /// </summary>
        public static IEnumerable<Type> GetAllTypes()
        {
            // Scans only the assembly holding this class, so property types in other assemblies
            // are not found.
            Type bt = typeof(BiometricTechnologyProperties);
            // Abstract types are skipped because they cannot be instantiated during
            // deserialization.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => bt.IsAssignableFrom(t) && !t.IsAbstract);
            // Lazy query: the reflection filter runs again each time the result is enumerated.
            return types;
        }
    }


}
