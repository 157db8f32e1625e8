using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Worker;

namespace Mitevan.CredentialProvisioning.Biometric
{
    /// <summary>
    /// Abstract class for biometric technology
    /// </summary>
    public abstract class BiometricTechnology
    {
        /// <summary>
        /// Run the biometric acquisition with the given options
        /// </summary>
        /// <param name="index"></param>
        /// <param name="credCtx"></param>
        /// <param name="bioCtx"></param>
        /// <returns></returns>
        public virtual async Task Run(int index, CredentialContext<BiometricFragmentTemplateContent> credCtx, WorkerCredentialContext bioCtx)
        {
            // The derived capture runs first; the empty check and field write below act on its
            // result.
            var data = await Run(bioCtx);

            var props = GetProperties();

            if (props.EmptyDataAsError)
            {
                // A null result and a zero-length array are both treated as empty.
                if (data == null || data.Length == 0)
                    throw new Exception("No data captured.");
            }

            // Without a configured field name, the index picks the field, so capture 2 writes to
            // "BioData_2".
            string finalFieldName = string.IsNullOrEmpty(props.FieldName) ? $"BioData_{index}" : props.FieldName;

            // Reached with null or empty data when EmptyDataAsError is false, so the field is
            // still written.
            bioCtx.UpdateFieldValue(finalFieldName, data);
        }

        /// <summary>
        /// Run implementation
        /// </summary>
        /// <param name="bioCtx"></param>
        /// <returns></returns>
        public abstract Task<byte[]> Run(WorkerCredentialContext bioCtx);

        /// <summary>
        /// Get typed properties
        /// </summary>
        /// <returns></returns>
        public abstract BiometricTechnologyProperties GetProperties();
    }

    /// <summary>
    /// Generic abstract class for biometric technology with properties
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BiometricTechnology<T> : BiometricTechnology
       where T : BiometricTechnologyProperties, new()
    {
        /// <summary>
        /// Get or set the properties for this technology
        /// </summary>
        public T Properties { get; set; } = new T();

        /// <summary>
        /// Constructor with properties
        /// </summary>
        /// <param name="properties"></param>
        protected BiometricTechnology(T properties)
        {
            // Replaces the default instance created by the property initializer.
            Properties = properties;
        }

        /// <summary>
        /// Get properties
        /// </summary>
        /// <returns></returns>
        public override BiometricTechnologyProperties GetProperties()
        {
            // Returns the same instance held in Properties, so changes made by the caller are seen
            // here.
            return Properties;
        }
    }
}
