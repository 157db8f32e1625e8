using Mitevan.CredentialProvisioning.Core.Properties;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Cryptographic operation properties.
/// </summary>
public class CryptoProperties
{
    /// <summary>
    /// Cryptographic operation.
    /// </summary>
    [Display(Name = nameof(Resources.CryptoOperation), ResourceType = typeof(Resources))]
    public CryptoOperation Operation { get; set; }

    /// <summary>
    /// Hash algorithm.
    /// </summary>
    [MaxLength(256)]
    [Display(Name = nameof(Resources.HashAlgorithm), ResourceType = typeof(Resources))]
    public string HashAlgorithm { get; set; }

    /// <summary>
    /// Cipher mode.
    /// </summary>
    [Display(Name = nameof(Resources.CipherMode), ResourceType = typeof(Resources))]
    public CipherMode? CipherMode { get; set; }

    /// <summary>
    /// Padding mode.
    /// </summary>
    [Display(Name = nameof(Resources.PaddingMode), ResourceType = typeof(Resources))]
    public PaddingMode? PaddingMode { get; set; }
}
