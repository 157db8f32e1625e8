/*
 * Edit model for the crypto data provider settings. Check copies the key, operation, hash
 * algorithm, cipher mode and padding mode onto a CryptoDataProvider before the base check runs,
 * and creates that provider if none is passed. Load runs the base load first and then copies the
 * same values back. The SelectList properties supply dropdown choices, built from enum values and
 * from a fixed list of hash names.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class CryptoDataProviderViewModel() : CredentialDataProviderViewModel()
{
  [Display(Name = nameof(Key), ResourceType = typeof(Resources))]
  public Guid? Key { get; set; }

  [Display(Name = nameof(CryptoOperation), ResourceType = typeof(Resources))]
  public CryptoOperation Operation { get; set; }

  [Display(Name = nameof(HashAlgorithm), ResourceType = typeof(Resources))]
  public string? HashAlgorithm { get; set; }
  
  [Display(Name = nameof(CipherMode), ResourceType = typeof(Resources))]
  public CipherMode? CipherMode { get; set; }

  [Display(Name = nameof(PaddingMode), ResourceType = typeof(Resources))]
  public PaddingMode? PaddingMode { get; set; }

  [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
  public uint Parameters { get; set; } = 1;

  public List<SelectListItem>? Keys { get; set; }

  public SelectList? Operations { get; set; } = new(Enum.GetValues<CryptoOperation>());

  /// <summary>
  /// Referring to the static array declared further down works, because static fields are
  /// initialized before any instance field initializer runs.
  /// </summary>
  public SelectList? HashAlgorithms { get; set; } = new(hashAlgorithmNames);

  public SelectList? CipherModes { get; set; } = new(Enum.GetValues<CipherMode>());

  public SelectList? PaddingModes { get; set; } = new(Enum.GetValues<PaddingMode>());

  /// <inheritdoc cref="CredentialDataProviderViewModel.Type"/>
  public override string Type => "Crypto";

  /// <inheritdoc/>
  public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
  {
    provider ??= new CryptoDataProvider();
    // If the provider passed in is of another type, it gets none of the crypto fields and goes
    // straight to the base check.
    if (provider is CryptoDataProvider crypto)
    {
      crypto.KeyId = Key;
      crypto.Crypto.Operation = Operation;
      crypto.Crypto.HashAlgorithm = HashAlgorithm;
      crypto.Crypto.CipherMode = CipherMode;
      crypto.Crypto.PaddingMode = PaddingMode;
    }
    return base.Check(provider);
  }

  /// <inheritdoc/>
  public override void Load(CredentialDataProvider provider)
  {
    base.Load(provider);
    // Crypto settings are read back only when the provider really is a CryptoDataProvider;
    // otherwise only the base state is loaded.
    if (provider is CryptoDataProvider cryptoDataProvider)
    {
      Key = cryptoDataProvider.KeyId;
      Operation = cryptoDataProvider.Crypto.Operation;
      HashAlgorithm = cryptoDataProvider.Crypto.HashAlgorithm;
      CipherMode = cryptoDataProvider.Crypto.CipherMode;
      PaddingMode = cryptoDataProvider.Crypto.PaddingMode;
    }
  }
  
  private static readonly string[] hashAlgorithmNames =
  [
    "md5", "sha1", "sha256", "sha512",
  ];
}
