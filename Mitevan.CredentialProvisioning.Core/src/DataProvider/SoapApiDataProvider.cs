using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a SOAP API data provider for the Credential Management application.
/// </summary>
public class SoapApiDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the SOAP API data provider.
    /// </summary>
    public const string DISCRIMINATOR = "soapapi";

    /// <summary>
    /// Gets or sets the list of field names to extract from the API response.
    /// Supports nested fields using dot notation.
    /// </summary>
    public string[] ResponseFields { get; set; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="SoapApiDataProvider"/> class.
    /// </summary>
    public SoapApiDataProvider()
    {
        // The defaults are placeholders: a local endpoint, the user name "admin" and an empty
        // password.
        Endpoint = "https://localhost:8080/Services";
        Username = "admin";
        Password = string.Empty;
        // Certificate validation stays on unless the user turns it off.
        IgnoreInvalidSsl = false;
        TimeoutSeconds = 30;
        // The default takes one parameter.
        Parameters = 1;
    }

    /// <summary>
    /// Gets or sets the SOAP service endpoint URL.
    /// </summary>
    [MaxLength(2000)]
    public string Endpoint { get; set; }

    /// <summary>
    /// Gets or sets the username for authentication.
    /// </summary>
    [MaxLength(256)]
    public string Username { get; set; }

    /// <summary>
    /// Gets or sets the password for authentication.
    /// </summary>
    [MaxLength(256)]
    public string Password { get; set; }

    /// <summary>
    /// Gets or sets whether to ignore SSL certificate validation errors.
    /// </summary>
    public bool IgnoreInvalidSsl { get; set; }

    /// <summary>
    /// Gets or sets the timeout in seconds for the SOAP request.
    /// </summary>
    public int TimeoutSeconds { get; set; }

    /// <summary>
    /// Gets or sets the SOAP operation/method name to invoke.
    /// </summary>
    [MaxLength(4000)]
    public string OperationName { get; set; }

    /// <summary>
    /// Gets or sets the XML request payload for the SOAP call.
    /// </summary>
    [MaxLength(4000)]
    public string RequestXml { get; set; }

    /// <summary>
    /// Gets or sets the SOAP envelope template to use for the request.
    /// If not specified, a default SOAP 1.1 envelope will be used.
    /// </summary>
    [MaxLength(4000)]
    public string? Envelope { get; set; }

    /// <summary>
    /// Gets or sets a WSDL file or URL to download and automatically extract the Endpoint URL.
    /// This streamlines the configuration process by allowing users to provide a WSDL URL/file path
    /// and the provider will resolve it to the actual SOAP service endpoint.
    /// </summary>
    [MaxLength(4000)]
    public string? WsdlFile { get; set; }

    /// <summary>
    /// Parameters.
    /// </summary>
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;
}
