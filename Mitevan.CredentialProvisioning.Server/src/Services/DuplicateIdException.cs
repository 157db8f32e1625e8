namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Thrown when an object carries an identifier that another object of the same set already uses.
/// </summary>
public class DuplicateIdException(string message) : Exception(message)
{
}
