/*
 * Five named pad models, with explicit values zero through four.
 */
namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

public enum PadModel
{
    Sigma = 0,
    Omega = 1,
    Gamma = 2,
    Delta = 3,
    Alpha = 4
}
