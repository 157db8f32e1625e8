/*
 * Represents a production token: a string code used as its own key, with a name, a state, an
 * optional expiration and a last-use time, belonging to one production set. IsValid combines state
 * and expiry, GetProductionUri turns the code into a URI, and Clone copies the token while
 * detaching it from its set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ProductionToken : ICrudObject<string>, ICloneable
{
    public ProductionToken()
    {
        LastUpdate = DateTime.UtcNow;
    }
    
    /// <summary>
    /// The key is the code itself, not a generated value, so the caller supplies it.
    /// </summary>
    [Key]
    [MaxLength(450)]
    [Display(Name = "Code", ResourceType = typeof(Resources))]
    public string Id
    {
        get;
        set;
    }

    [MaxLength(256)]
    [DisplayFormat(ConvertEmptyStringToNull = true, NullDisplayText = "[No Name]")]
    [Display(Name = "Name", ResourceType = typeof(Resources))]
    public string Name
    {
        get;
        set;
    }

    [Display(Name = "State", ResourceType = typeof(Resources))]
    public ProductionTokenState State
    {
        get;
        set;
    }

    [DisplayFormat(ConvertEmptyStringToNull = true, NullDisplayText = "Never")]
    [Display(Name = "ExpirationDate", ResourceType = typeof(Resources))]
    public DateTime? ExpirationDate
    {
        get;
        set;
    }

    /// <summary>
    /// Shown as the creation date and set in the constructor.
    /// </summary>
    [Display(Name = "CreationDate", ResourceType = typeof(Resources))]
    public DateTime LastUpdate
    {
        get;
        set;
    }

    [DisplayFormat(NullDisplayText = "Never")]
    [Display(Name = "LastUseDate", ResourceType = typeof(Resources))]
    public DateTime? LastUseDate
    {
        get;
        set;
    }

    [ForeignKey("ProductionSet")]
    public Guid ProductionSetId
    {
        get;
        set;
    }
    
    [Display(Name = "ProductionSet", ResourceType = typeof(Resources))]
    public ProductionSet ProductionSet
    {
        get;
        set;
    }

    public string GetProductionUri(string protocol)
    {
        if (string.IsNullOrEmpty(protocol))
        {
            protocol = "lcptoken";
        }

        return $"{protocol}://{Id}";
    }
    
    /// <summary>
    /// Valid only while in the Valid state and before expiry. A null expiration never expires, and a time equal
    /// to now counts as expired.
    /// </summary>
    public bool IsValid()
    {
        if (State != ProductionTokenState.Valid) return false;
        
        return ExpirationDate == null || ExpirationDate > DateTime.UtcNow;
    }

    public object Clone()
    {
        // Unlike the other entities' clones, this copy keeps the Id and so carries the same key.
        // LastUpdate is reset to now and the production set link is cleared.
        return new ProductionToken()
        {
            Id = Id,
            Name = Name,
            State = State,
            ExpirationDate = ExpirationDate,
            LastUpdate = DateTime.UtcNow,
            LastUseDate = LastUseDate,
            ProductionSetId = Guid.Empty,
            ProductionSet = null,
        };
    }
}
