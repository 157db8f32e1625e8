using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Represents a Credential in the Worker application.
/// </summary>
public class WorkerCredentialBase
{
    /// <summary>
    /// Gets or sets a dynamic object holding the values of the data fields of the credential,
    /// keyed by data field name.
    /// </summary>
    public ExpandoObject Data { get; set; }

    /// <summary>
    /// Gets the date and time of the last update to the credential.
    /// </summary>
    public DateTime? LastUpdate { get; protected set; }

    /// <summary>
    /// gets or sets the label of the credential.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Gets or sets the digital signature of the credential.
    /// </summary>
    public string Signature { get; set; }

    /// <summary>
    /// Gets or sets the keys of the credential that should not be persisted.
    /// </summary>
    public CredentialKey[] VolatileKeys { get; set; }

    /// <summary>
    /// Updates the credential data with the provided new data.
    /// Only modified or new data fields are updated, if any.
    /// </summary>
    /// <param name="newData">A dictionary containing the new data fields and their values.</param>
    /// <param name="changeDate">The date of the modification, if not specified the current date is used.</param>
    /// <returns>The number of updated fields</returns>
    public virtual int UpdateData(IDictionary<string, object> newData, DateTime? changeDate = null)
    {
        // Counts only keys whose value is new or differs, but every key in newData is written, so
        // an equal value is still reassigned without being counted.
        var count = 0;
        if (newData is not null && newData.Count > 0)
        {
            // Data must already be set, since it is cast to a dictionary and read without a null
            // check.
            var data = Data as IDictionary<string, object>;
            foreach (var key in newData.Keys)
            {
                // Values are compared by content, so two boxed numbers or two separate strings
                // with equal content do not count as a change.
                if (!data.ContainsKey(key) || !Equals(data[key], newData[key]))
                {
                    count++;
                }
                data[key] = newData[key];
            }
            // LastUpdate moves only when something changed, so an update that repeats existing
            // values leaves it untouched.
            if (count > 0)
            {
                LastUpdate = changeDate ?? DateTime.UtcNow;
            }
        }
        return count;
    }

    /// <summary>
    /// Converts a <typeparamref name="CredentialBase"/> object to a <typeparamref name="WorkerCredentialBase"/> object.
    /// </summary>
    /// <param name="serverCred">The <typeparamref name="CredentialBase"/> object to convert.</param>
    /// <returns>A new <typeparamref name="WorkerCredentialBase"/> object populated with data from the server credential.</returns>
    public static WorkerCredentialBase FromServerCredential(CredentialBase serverCred)
    {
        // A null server credential gives null rather than an empty worker credential.
        if (serverCred is null)
        {
            return null;
        }
        var workerCred = new WorkerCredentialBase();
        FromServerCredential(workerCred, serverCred);
        return workerCred;
    }

    /// <summary>
    /// Converts a <typeparamref name="CredentialBase"/> object to the specified <typeparamref name="WorkerCredentialBase"/> object.
    /// </summary>
    /// <param name="workerCred">The <typeparamref name="WorkerCredentialBase"/> object to update.</param>
    /// <param name="serverCred">The <typeparamref name="CredentialBase"/> object containing the server credential data.</param>
    public static void FromServerCredential(WorkerCredentialBase workerCred, CredentialBase serverCred)
    {
        // A fresh ExpandoObject replaces Data wholesale, so keys from a previous Data on the same
        // worker credential are dropped.
        var data = new ExpandoObject();
        var dict = data as IDictionary<string, object>;
        foreach (var dataValue in serverCred.Data)
        {
            // Values without a data field are skipped, because the field name is the dictionary
            // key.
            if (dataValue.DataField is not null)
            {
                // Add throws on a duplicate field name, so two values for the same data field make
                // the whole conversion fail.
                dict.Add(dataValue.DataField.Name, GetValue(dataValue));
                // LastUpdate is only raised, never lowered, so it ends as the latest update among
                // the field values and any value already on the worker credential.
                if (!workerCred.LastUpdate.HasValue || dataValue.LastUpdate > workerCred.LastUpdate)
                {
                    workerCred.LastUpdate = dataValue.LastUpdate;
                }
            }
        }
        workerCred.Data = data;
        // Example: Id 42 with Name "Badge" gives the label "Id: 42 - Name: Badge".
        workerCred.Label = $"Id: {serverCred.Id} - Name: {serverCred.Name}";
        workerCred.Signature = serverCred.Signature;
    }

    /// <summary>
    /// Detects the MIME type from a byte array.
    /// </summary>
    /// <param name="bytes">The byte array to analyze.</param>
    /// <returns>The detected MIME type, or null if not recognized.</returns>
    public static string DetectMimeTypeFromBytes(byte[] bytes)
    {
        // Null and empty input both give null, like an unrecognised signature.
        if (bytes == null || bytes.Length == 0)
        {
            return null;
        }

        // PNG signature
        if (bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
        {
            return "image/png";
        }
        // JPEG signature
        if (bytes.Length >= 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[2] == 0xFF)
        {
            return "image/jpeg";
        }
        // GIF signature
        if (bytes.Length >= 4 && bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x38)
        {
            return "image/gif";
        }
        // BMP signature
        if (bytes.Length >= 2 && bytes[0] == 0x42 && bytes[1] == 0x4D)
        {
            return "image/bmp";
        }
        // WebP signature
        if (bytes.Length >= 12 && bytes[0] == 0x52 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x46 &&
            bytes[8] == 0x57 && bytes[9] == 0x45 && bytes[10] == 0x42 && bytes[11] == 0x50)
        {
            return "image/webp";
        }

        return null;
    }

    /// <summary>
    /// Retrieves the value associated with the given data, and performs conversions if necessary based on its
    /// overridden properties.
    /// </summary>
    /// <param name="data">The data from which the value is derived.</param>
    /// <returns>The value associated with the provided data.</returns>
    public static object GetValue(CredentialDataValue data)
    {
        // Only binary fields rendered as "Image" (any case) with a non-empty value are expanded;
        // everything else returns the stored value unchanged.
        if (data.DataField.DataType == DataFieldType.Binary &&
            !string.IsNullOrEmpty(data.DataField.OverrideRendering) &&
            data.DataField.OverrideRendering.Equals("Image", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrEmpty(data.Value))
        {
            // Try to parse and expand in a data URI if it's valid binary data in hexadecimal format
            try
            {
                // The stored value is expected to be hexadecimal text; a malformed string throws
                // and falls through to the raw value.
                var bytes = ConvertBackport.FromHexString(data.Value);
                var mimeType = DetectMimeTypeFromBytes(bytes);
                var base64 = Convert.ToBase64String(bytes);
                // When no signature matches, mimeType is null and the URI starts "data:;base64,".
                // Example: bytes FF D8 FF E0 give "data:image/jpeg;base64,/9j/4A==".
                return $"data:{mimeType};base64,{base64}";
            }
            catch (Exception)
            {
                // If conversion fails, fall back to original value, although this should have been converted
                // by the web application by assigning a DataField with the correct properties. 
                // So this is a failsafe.
            }
        }
        // Reached both for non-image fields and when hex decoding failed.
        return data.Value;
    }
}
