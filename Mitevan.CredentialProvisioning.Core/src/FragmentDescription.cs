/*
 * Describes the kind of a credential fragment through a type, an optional subtype, tags and a
 * display label, with constants for the known type and subtype values. The low-frequency RFID
 * check combines type and subtype, and cloning copies these four properties into a new or existing
 * instance.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class FragmentDescription : ICloneable
{
    public const string TYPE_RFID = "RFID";
    public const string TYPE_PRINT = "Print";
    public const string TYPE_BIO = "Biometric";

    public const string SUBTYPE_DEFAULT = "Default";
    public const string SUBTYPE_RFID_LF = "LowFrequency";
    public const string SUBTYPE_PRINT_HOLOGRAM = "Hologram";

    [Required]
    [MaxLength(256)]
    [Display(Name = "FragmentType", ResourceType = typeof(Resources))]
    public string Type
    {
        get; 
        set;
    }
    
    [MaxLength(256)]
    [Display(Name = "FragmentSubType", ResourceType = typeof(Resources))]
    public string SubType
    {
        get; 
        set;
    }
    
    [Display(Name = "FragmentTags", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string[] Tags
    {
        get; 
        set;
    }
    
    [MaxLength(256)]
    [Display(Name = "FragmentDisplayedType", ResourceType = typeof(Resources))]
    public string Displayed
    {
        get; 
        set;
    }

    /// <summary>
    ///     Tell if the Fragment does correspond to a low-frequency RFID chip.
    ///     Since low-frequency chips (HID) are address differently, it's important to have a way
    ///     to know when we are dealing with them.
    /// </summary>
    public bool IsRFIDLowFrequency()
    {
        // Both values must match exactly and case-sensitively; a null or empty SubType never
        // counts as low-frequency.
        return Type == TYPE_RFID && !string.IsNullOrEmpty(SubType) && SubType == SUBTYPE_RFID_LF;
    }

    public object Clone()
    {
        var clone = new FragmentDescription();
        
        Clone(clone);

        return clone;
    }

    /// <summary>
    /// Copies into the given instance and overwrites its values. Tags is assigned by reference, so
    /// both instances share one array.
    /// </summary>
    public void Clone(FragmentDescription c)
    {
        c.Type = Type;
        c.SubType = SubType;
        c.Tags = Tags;
        c.Displayed = Displayed;
    }
}
