/*
 * Sends one configured SOAP request for a credential data provider and writes the reply into the
 * tracker's credential fields. Execute first syncs parameters, then substitutes credential values
 * into the endpoint, request body and username, wraps the body in a SOAP envelope through
 * BuildSoapEnvelope, and posts it. The raw reply is always stored under SoapResponse, and each
 * configured response field is then pulled out of the parsed XML. GetFieldNames reports the same
 * set of field names that Execute writes.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class SoapApiDataProviderExecutionService : CredentialDataProviderExecutionService<SoapApiDataProvider>
{
	private const string FIELD_RESPONSE = "SoapResponse";

	public SoapApiDataProviderExecutionService(
		SoapApiDataProvider provider, 
		ICredentialService credService, 
		Microsoft.Extensions.Logging.ILogger logger) : base(provider, credService, logger)
	{ }

	/// <summary>
	/// The tracker carries the provider and its Id so that Execute can work with it later.
	/// </summary>
	public override CredentialDataProviderTracker CreateTracker() =>
		new SoapApiDataProviderTracker
		{
			DataProvider = _provider,
			DataProviderId = _provider.Id
		};

	public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
	{
		// Trackers of any other type are ignored without an error.
		if (tracker is not SoapApiDataProviderTracker)
		{
			return;
		}

		// Parameters are synced before the dry-run check, so a dry run still does this step and
		// only skips the HTTP call.
		SyncParameters(tracker);

		if (runDry)
		{
			return;
		}

		try
		{
			// Each fallback applies only when the substitution returns null.
			var endpoint = SetParameters(_provider.Endpoint, tracker.Credential) ?? "https://localhost:8080/Services";
			var requestXml = SetParameters(_provider.RequestXml, tracker.Credential) ?? "<root/>";
			var username = SetParameters(_provider.Username, tracker.Credential) ?? "admin";

			var handler = new HttpClientHandler();
			if (_provider.IgnoreInvalidSsl)
			{
				handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
			}

			using var client = new HttpClient(handler);
			// A zero or negative TimeoutSeconds leaves the HttpClient default timeout in place.
			if (_provider.TimeoutSeconds > 0)
			{
				client.Timeout = System.TimeSpan.FromSeconds(_provider.TimeoutSeconds);
			}

			var envelope = BuildSoapEnvelope(requestXml);
			var content = new StringContent(envelope, Encoding.UTF8, "text/xml");
			var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
			{
				Content = content
			};

			// The SOAPAction header carries OperationName, or an empty value when it is null.
			request.Headers.Add("SOAPAction", _provider.OperationName ?? string.Empty);

			// Basic auth is sent only when both the substituted username and the password are
			// non-empty. The password is used as configured, without substitution. For user "u"
			// and password "p", the header holds the Base64 of "u:p".
			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(_provider.Password))
			{
				var authHeader = System.Convert.ToBase64String(
					Encoding.ASCII.GetBytes($"{username}:{_provider.Password}"));
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authHeader);
			}

			var response = await client.SendAsync(request);
			var responseContent = await response.Content.ReadAsStringAsync();
			// The raw body is stored whatever the HTTP status code is, and before any parsing, so
			// it survives a parse failure.
			await SetToCredentialValues(tracker, FIELD_RESPONSE, responseContent);

			// If response fields configured, try to extract elements from response
			try
			{
				if (_provider.ResponseFields != null && _provider.ResponseFields.Length > 0)
				{
					var doc = System.Xml.Linq.XDocument.Parse(responseContent);
					foreach (var field in _provider.ResponseFields)
					{
						string? val = null;
						// The first element anywhere in the reply whose local name matches is
						// used, whatever its namespace. If no element matches, null is written to
						// that field.
						var el = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == field);
						if (el != null)
						{
							val = el.Value;
						}
						await SetToCredentialValues(tracker, field, val ?? null);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogWarning("Failed to parse SOAP response for ResponseFields: " + ex.Message);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Error executing SOAP API request: " + ex.Message);
			await SetToCredentialValues(tracker, FIELD_RESPONSE, "Error: " + ex.Message);
			throw;
		}
	}

	/// <summary>
	/// If requestXml parses as a single-rooted document, it is inserted unchanged. Otherwise it is
	/// wrapped in an OperationName element. For example, "&lt;a/&gt;&lt;b/&gt;" has two roots and
	/// becomes "&lt;Op&gt;&lt;a/&gt;&lt;b/&gt;&lt;/Op&gt;".
	/// </summary>
	private string BuildSoapEnvelope(string requestXml)
	{
		string bodyContent;
		try
		{
			// If provided RequestXml already looks like an element, use as-is
			var parsed = XDocument.Parse(requestXml);
			bodyContent = requestXml;
		}
		catch
		{
			// Otherwise wrap as operation element
			bodyContent = $"<{_provider.OperationName}>{requestXml}</{_provider.OperationName}>";
		}

		// A custom Envelope replaces the default SOAP 1.1 template.
		var envelopeTemplate = !string.IsNullOrEmpty(_provider.Envelope)
			? _provider.Envelope
			: @"<?xml version=""1.0"" encoding=""utf-8""?>
<soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
  <soap:Body />
</soap:Envelope>";

		var doc = XDocument.Parse(envelopeTemplate);
		// Only a direct child of the root whose local name is Body receives the content. If there
		// is none, the body is left out without an error.
		doc.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Body")?.Add(XElement.Parse(bodyContent));
		// XDocument.ToString leaves out the XML declaration.
		return doc.ToString();
	}

	/// <summary>
	/// The list holds the base fields, then SoapResponse, then each non-empty response field not
	/// already listed. The duplicate check is case-sensitive.
	/// </summary>
	public override async Task<string[]> GetFieldNames()
	{
		var baseFields = await base.GetFieldNames();
		var names = new System.Collections.Generic.List<string>(baseFields);
		names.Add(FIELD_RESPONSE);
		if (_provider.ResponseFields != null)
		{
			foreach (var f in _provider.ResponseFields)
			{
				if (!string.IsNullOrEmpty(f) && !names.Contains(f)) names.Add(f);
			}
		}
		return names.ToArray();
	}
}
