/*
 * Represents one logged production event: the action taken, the client it came from, the target
 * entity named by type and id, a message, and the acting user's id. It is a database entity whose
 * Id is generated on insert and whose LastUpdate is set at construction.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

public class ProductionRecord : ICrudObject
{
    public const string WebUI = "WebUI";
    public const string API = "API";

    public ProductionRecord()
    {
        LastUpdate = DateTime.UtcNow;
    }
    
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)] [Key]
    [Display(Name = "Identifier", ResourceType = typeof(Resources))]
    public Guid Id
    {
        get;
        set;
    }

    [Display(Name = "Date", ResourceType = typeof(Resources))]
    public DateTime LastUpdate
    {
        get; set;
    }
        
    [Display(Name = "Action", ResourceType = typeof(Resources))]
    public ProductionRecordAction Action
    {
        get; 
        set;
    }

    [MaxLength(256)]
    [Display(Name = "Client", ResourceType = typeof(Resources))]
    public string Client
    {
        get; 
        set;
    }
    
    [Required]
    [MaxLength(256)]
    public string TargetType
    {
        get; 
        set;
    }
    
    /// <summary>
    /// TargetType and TargetId together name the affected entity; no navigation property links the
    /// record to it.
    /// </summary>
    [Required]
    public Guid TargetId
    {
        get; 
        set;
    }
        
    [Required]
    [MaxLength(4000)]
    [Display(Name = "Message", ResourceType = typeof(Resources))]
    public string Message
    {
        get; 
        set;
    }

    [MaxLength(450)]
    public string UserId
    {
        get;
        set;
    }
    
    /// <summary>
    /// The copy leaves Id at its default, so it can be stored as a new record. It takes the current
    /// time instead of the source's LastUpdate.
    /// </summary>
    public object Clone()
    {
        return new ProductionRecord()
        {
            LastUpdate = DateTime.UtcNow,
            Action = Action,
            Client = Client,
            TargetType = TargetType,
            TargetId = TargetId,
            Message = Message,
            UserId = UserId,
        };
    }
}
