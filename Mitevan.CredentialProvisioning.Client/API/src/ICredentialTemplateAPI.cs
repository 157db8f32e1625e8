namespace Mitevan.CredentialProvisioning.API;

/// <summary>Credential templates ("{server}/api/EncodingTemplate"); the client calls none of them.</summary>
public interface ICredentialTemplateAPI
{
}
