namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
///     Defines when a <see cref="SequentialCredentialDataProvider" />
///     should reset its value.
/// </summary>
public enum SequentialResetStrategy
{
    /// <summary>
    ///     Keep on incrementing value, never reset.
    /// </summary>
    Never,

    /// <summary>
    ///     Reset value every year at midnight.
    /// </summary>
    PerYear,

    /// <summary>
    ///     Reset value every month at midnight.
    /// </summary>
    PerMonth,

    /// <summary>
    ///     Reset value every day at midnight.
    /// </summary>
    PerDay,

    /// <summary>
    ///     Reset value every hour.
    /// </summary>
    PerHour,

    /// <summary>
    ///     Reset value when limit is reached.
    /// </summary>
    OnLimit
}
