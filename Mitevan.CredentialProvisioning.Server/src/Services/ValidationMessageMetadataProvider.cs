/*
 * Gives each data-annotation validation attribute on a model member that has no message of its own
 * a localization key as its error message, choosing the key by attribute type.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides custom validation error messages with consistent phrasing.
/// Attributes without an explicit message get a localization resource key as their error message.
/// </summary>
public sealed class ValidationMessageMetadataProvider : IValidationMetadataProvider
{
	public void CreateValidationMetadata(ValidationMetadataProviderContext context)
	{
		foreach (var attribute in context.ValidationMetadata.ValidatorMetadata.OfType<ValidationAttribute>())
		{
			// A literal message or any resource setting means the attribute already has its own
			// text, which is kept.
			if (!string.IsNullOrEmpty(attribute.ErrorMessage) || attribute.ErrorMessageResourceType != null || !string.IsNullOrEmpty(attribute.ErrorMessageResourceName))
			{
				continue;
			}

			// The guarded StringLength arm must come before the plain one: StringLength(50,
			// MinimumLength = 2) gets Validation_StringLengthRange, while StringLength(50) gets
			// Validation_StringLength.
			var key = attribute switch
			{
				RequiredAttribute => "Validation_Required",
				MaxLengthAttribute => "Validation_MaxLength",
				MinLengthAttribute => "Validation_MinLength",
				StringLengthAttribute stringLength when stringLength.MinimumLength > 0 => "Validation_StringLengthRange",
				StringLengthAttribute => "Validation_StringLength",
				EmailAddressAttribute => "Validation_EmailAddress",
				PhoneAttribute => "Validation_Phone",
				CompareAttribute => "Validation_Compare",
				RangeAttribute => "Validation_Range",
				_ => null
			};

			// Attribute types not listed keep their default message.
			if (key != null)
			{
				attribute.ErrorMessage = key;
			}
		}
	}
}
