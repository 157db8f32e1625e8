using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a data provider that returns the next sequential number.
/// </summary>
public class SequentialDataProvider : CredentialDataProvider
{
    /// <summary>
    /// The discriminator for the sequential numerical data provider.
    /// </summary>
    public const string DISCRIMINATOR = "sequential";

    /// <summary>
    /// Initializes a new instance of the <see cref="SequentialDataProvider"/> class.
    /// </summary>
    public SequentialDataProvider()
    {
        // MinValue marks that no value has been provided yet.
        LatestDate = DateTime.MinValue;
        // By default the counter is never reset by the strategy.
        ResetStrategy = SequentialResetStrategy.Never;
    }

    /// <summary>
    /// Gets or sets the increment step value for each subsequent number.
    /// </summary>
    [Display(Name = "Step", ResourceType = typeof(Resources))]
    public uint Step { get; set; } = 1;

    /// <summary>
    /// Gets or sets the maximum number to which the sequential counter can increment.
    /// After reaching this limit, the counter will reset according to the <see cref="ResetStrategy"/>.
    /// </summary>
    /// <remarks>
    /// This value defines the upper bound of the sequence.
    /// Once the sequence value reaches or exceeds this stop value, a reset will occur
    /// based on the configured <see cref="ResetStrategy"/>.
    /// </remarks>
    [Display(Name = "Stop", ResourceType = typeof(Resources))]
    public ulong Stop { get; set; }

    /// <summary>
    /// Gets or sets the strategy that determines when and how the sequential counter resets.
    /// </summary>
    [Display(Name = "SequentialResetStrategy", ResourceType = typeof(Resources))]
    public SequentialResetStrategy ResetStrategy { get; set; }

    /// <summary>
    /// Gets or sets the starting value for the sequential counter.
    /// </summary>
    /// <remarks>
    /// This value represents the initial value of the sequence and is also used when the counter resets.
    /// After a reset, the sequential counter will begin again from this starting value.
    /// </remarks>
    [Display(Name = "Start", ResourceType = typeof(Resources))]
    public ulong Start { get; set; } = 1;

    /// <summary>
    /// Gets or sets the latest index used by the sequential data provider.
    /// </summary>
    [JsonIgnore]
    public ulong LatestIndex { get; set; }

    /// <summary>
    /// Gets or sets the last date a value was provided.
    /// </summary>
    [JsonIgnore]
    public DateTime LatestDate { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;

    /// <summary>
    /// Resets the stateful properties of the <see cref="SequentialDataProvider"/>.
    /// </summary>
    public override void Reset()
    {
        // Only the counter is cleared; LatestDate keeps its value.
        base.Reset();
        // A zero index means the next value is computed as if the sequence had not started.
        LatestIndex = 0;
    }
}
