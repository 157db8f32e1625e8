/*
 * Describes one configurable step that transforms a credential field value, stored as a database
 * row tied to a field link and serialized as polymorphic JSON. Each concrete subclass implements
 * Convert and reads its settings from the Parameters strings through the typed GetParameterAs
 * helpers, which fall back to a default when an entry is missing or empty. Clone produces a
 * detached copy that needs a new field link before it can be stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// The discriminator string in JSON picks the subclass. An unknown discriminator fails
/// deserialization and an unregistered subclass fails serialization, so each conversion type needs
/// its own entry here.
/// </summary>
[JsonPolymorphic(IgnoreUnrecognizedTypeDiscriminators = false, UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(HexStringToNumberDataConversion), "hexStringToNumber")]
[JsonDerivedType(typeof(InverseHexStringDataConversion), "inverseHexString")]
[JsonDerivedType(typeof(NumberToHexStringDataConversion), "numberToHex")]
[JsonDerivedType(typeof(ToLowerDataConversion), "toLower")]
[JsonDerivedType(typeof(ToUpperDataConversion), "toUpper")]
[JsonDerivedType(typeof(ConcatDataConversion), "concat")]
[JsonDerivedType(typeof(SubStringDataConversion), "subString")]
[JsonDerivedType(typeof(PadLeftDataConversion), "padLeft")]
[JsonDerivedType(typeof(PadRightDataConversion), "padRight")]
[JsonDerivedType(typeof(EqualsDataConversion), "equals")]
[JsonDerivedType(typeof(Base64EncodeDataConversion), "base64encode")]
[JsonDerivedType(typeof(Base64DecodeDataConversion), "base64decode")]
[JsonDerivedType(typeof(StringToHexStringDataConversion), "strtohexstr")]
[JsonDerivedType(typeof(HexStringToStringDataConversion), "hexstrtostr")]
[JsonDerivedType(typeof(TruncateRightDataConversion), "truncateRight")]
[JsonDerivedType(typeof(DecimalAdditionDataConversion), "decimalAddition")]
[JsonDerivedType(typeof(DateTimeFormatDataConversion), DateTimeFormatDataConversion.DISCRIMINATOR)]
public abstract class FieldDataConversion : ICrudObject
{
    [JsonIgnore]
    public abstract string Name { get; }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)] [Key]
    public Guid Id
    {
        get;
        set;
    }


    /// <summary>
    /// Positional settings read by index through the helpers below; what each position means
    /// depends on the subclass.
    /// </summary>
    [MaxLength(4000)]
    public string[] Parameters
    {
        get;
        set;
    }    
    
    [ForeignKey("FieldLink")] [Required]
    public Guid FieldLinkId
    {
        get;
        set;
    }    
    

    public DateTime LastUpdate
    {
        get; 
        set;
    }

    [JsonIgnore]
    public CredentialDataFieldLink FieldLink
    {
        get; 
        set;
    }
    
    public abstract object Convert(object oldValue, object newValue);
    
    /// <summary>
    /// Index must be non-negative. For Parameters ["x", "12"], index 1 gives 12 and index 2 gives
    /// the default. A present but unparsable entry such as "x" gives 0, not the default, because
    /// TryParse writes 0 to result on failure.
    /// </summary>
    protected int GetParameterAsInt(int index, int defaultValue = 0)
    {
        var result = defaultValue;
        if (Parameters != null && Parameters.Length > index && !string.IsNullOrEmpty(Parameters[index]))
        {
            _ = int.TryParse(Parameters[index], out result);
        }

        return result;
    }
    
    protected char GetParameterAsChar(int index, char defaultValue = '0')
    {
        var result = defaultValue;

        if (Parameters != null && Parameters.Length > index && !string.IsNullOrEmpty(Parameters[index]))
        {
            // Only the first character is used, so "abc" yields 'a'.
            result = Parameters[index][0];
        }

        return result;
    }
    
    protected bool GetParameterAsBool(int index, bool defaultValue = false)
    {
        var result = defaultValue;

        if (Parameters != null && Parameters.Length > index && !string.IsNullOrEmpty(Parameters[index]))
        {
            // A present entry that is neither "true" nor "false" (case-insensitive) yields false
            // whatever the default.
            _ = bool.TryParse(Parameters[index], out result);
        }

        return result;
    }

    protected string GetParameterAsString(int index, string defaultValue = "")
    {
        var result = defaultValue;

        if (Parameters != null && Parameters.Length > index && !string.IsNullOrEmpty(Parameters[index]))
        {
            result = Parameters[index];
        }

        return result;
    }

    public virtual object Clone()
    {
        // MemberwiseClone is shallow, so the copy shares the source's Parameters array.
        var result = this.MemberwiseClone() as FieldDataConversion;
        result.LastUpdate = DateTime.UtcNow;
        // Clearing the key and link lets the copy be saved as a new row once a field link is
        // assigned.
        result.Id = Guid.Empty;
        result.FieldLinkId = Guid.Empty;
        result.FieldLink = null;

        return result;
    }
    
    protected FieldDataConversion()
    {
        LastUpdate = DateTime.UtcNow;
    }
}
