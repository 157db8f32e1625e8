/*
 * Builds the concrete data-provider view model for a credential template from posted request
 * values, picking the subclass from the "type" value. BindModelAsync reads the fields of the
 * chosen kind straight from the value provider and converts the text to numbers, booleans, enums
 * and GUIDs. It then fills in the fields held on the shared base type and reports success. A
 * missing or unrecognised type produces no model. The private GetValue helper lets the REST API
 * branch accept either of two spellings for each key. Conversion errors are not caught here, so
 * malformed input throws out of the binder.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Binders
{
    public class CredentialDataProviderBinder : IModelBinder
    {
        /// <summary>
        /// Runs synchronously and returns a completed task. The result is set only when a known
        /// type matched. Any FormatException, OverflowException or ArgumentException raised by the
        /// conversions below propagates to the caller.
        /// </summary>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            ArgumentNullException.ThrowIfNull(bindingContext);

            // Typed as the base view model so the shared fields can be assigned once, after
            // whichever branch created the concrete instance.
            CredentialDataProviderViewModel? model = null;

            // When "type" is absent, FirstValue is null despite the operator. None of the
            // case-sensitive comparisons below then match, model stays null, and Result is never
            // set. A value such as "Sequential" likewise matches nothing.
            string type = bindingContext.ValueProvider.GetValue("type").FirstValue!;

            if(type == "sequential")
            {
                var m = new SequentialDataProviderViewModel();
                // Convert.ToUInt64 returns 0 for a null string, so a missing start or stop becomes
                // 0. Negative text such as "-1" throws OverflowException, and non-numeric text
                // throws FormatException.
                m.Start = Convert.ToUInt64(bindingContext.ValueProvider.GetValue("start").FirstValue);
                m.Stop = Convert.ToUInt64(bindingContext.ValueProvider.GetValue("stop").FirstValue);
                m.Step = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("step").FirstValue);
                // A missing resetStrategy falls back to the Never member. Enum.Parse here is
                // case-sensitive, so "never" throws ArgumentException.
                m.ResetStrategy = Enum.Parse<SequentialResetStrategy>(bindingContext.ValueProvider.GetValue("resetStrategy").FirstValue ?? "Never");

                model = m;
            }
            else if (type == "random")
            {
                var m = new RandomDataProviderViewModel();
                m.Start = Convert.ToUInt64(bindingContext.ValueProvider.GetValue("start").FirstValue);
                m.Stop = Convert.ToUInt64(bindingContext.ValueProvider.GetValue("stop").FirstValue);
                // A missing allowDuplicate is null, which Convert.ToBoolean turns into false.
                // Accepted text is "true" or "false" in any letter case.
                m.AllowDuplicate = Convert.ToBoolean(bindingContext.ValueProvider.GetValue("allowDuplicate").FirstValue);

                model = m;
            }
            else if (type == "credentialref")
            {
                // This kind reads no fields of its own and is populated only by the shared block
                // after the branches.
                var m = new CredentialReferenceDataProviderViewModel();

                model = m;
            }
            else if (type == "ldap")
            {
                var m = new LdapDataProviderViewModel();
                m.Server = bindingContext.ValueProvider.GetValue("server").FirstValue;
                m.Port = Convert.ToInt32(bindingContext.ValueProvider.GetValue("port").FirstValue);
                m.CredentialUser = bindingContext.ValueProvider.GetValue("credentialUser").FirstValue;
                m.CredentialPassword = bindingContext.ValueProvider.GetValue("credentialPassword").FirstValue;
                m.CredentialDomain = bindingContext.ValueProvider.GetValue("credentialDomain").FirstValue;
                m.DistinguishedName = bindingContext.ValueProvider.GetValue("distinguishedName").FirstValue;
                m.Filter = bindingContext.ValueProvider.GetValue("filter").FirstValue;

                // Values holds every posted value for the key, so repeated form fields give
                // several entries in posted order. A missing key yields a count of 0 and therefore
                // an empty array rather than null.
                var readAttribsValues = bindingContext.ValueProvider.GetValue("readAttributes").Values;
                var x = 0;
                var readAttribsArray = new string[readAttribsValues.Count];
                foreach (var att in readAttribsValues)
                {
                    readAttribsArray[x] = att!;
                    x++;
                }
                m.ReadAttributes = readAttribsArray;

                var writeAttribsValues = bindingContext.ValueProvider.GetValue("writeAttributes").Values;
                var y = 0;
                var writeAttribsArray = new string[writeAttribsValues.Count];
                foreach (var att in writeAttribsValues)
                {
                    writeAttribsArray[y] = att!;
                    y++;
                }
                m.WriteAttributes = writeAttribsArray;

                var ar = bindingContext.ValueProvider.GetValue("alwaysRecord").FirstValue;
                // An absent or empty alwaysRecord leaves the property null. "3" becomes 3. The
                // LDAP and Excel branches convert to Int32, while the database branch converts to
                // UInt64.
                m.AlwaysRecord = String.IsNullOrEmpty(ar) ? null : Convert.ToInt32(ar);
                var fifr = bindingContext.ValueProvider.GetValue("failIfNoDataRetrieved").FirstValue;
                // The emptiness check runs first, so an empty checkbox value gives false without
                // calling Convert.ToBoolean. Only text that Convert.ToBoolean accepts, such as
                // "True", sets it to true.
                m.FailIfNoDataRetrieved = !String.IsNullOrEmpty(fifr) && Convert.ToBoolean(fifr);
                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                model = m;
            }
            else if (type == "database")
            {
                var m = new DatabaseDataProviderViewModel();
                // Driver and executionType are required. A missing value reaches Enum.Parse as
                // null and throws ArgumentNullException.
                m.Driver = Enum.Parse<DatabaseDataProviderDriver>(
                    bindingContext.ValueProvider.GetValue("driver").FirstValue!);
                m.ConnectionString = bindingContext.ValueProvider.GetValue("connectionString").FirstValue;
                m.Query = bindingContext.ValueProvider.GetValue("query").FirstValue;
                m.ExecutionType = Enum.Parse<DatabaseDataProviderExecutionType>(
                    bindingContext.ValueProvider.GetValue("executionType").FirstValue!);

                var ar = bindingContext.ValueProvider.GetValue("alwaysRecord").FirstValue;
                m.AlwaysRecord = String.IsNullOrEmpty(ar) ? null : Convert.ToUInt64(ar);
                var fifr = bindingContext.ValueProvider.GetValue("failIfNoDataRetrieved").FirstValue;
                m.FailIfNoDataRetrieved = !String.IsNullOrEmpty(fifr) && Convert.ToBoolean(fifr);
                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                model = m;
            }
            else if (type == "file")
            {
                // The upload settings come from the request's service container. GetService
                // returns null if IOptions<UploadSettings> is not registered, and that null is
                // passed to the constructor as is.
                var m = new FileDataProviderViewModel(
                    bindingContext.HttpContext.RequestServices.GetService<Microsoft.Extensions.Options.IOptions<Settings.UploadSettings>>()
                    );
                m.File = bindingContext.ValueProvider.GetValue("file").FirstValue;
                var rat = bindingContext.ValueProvider.GetValue("readAsText").FirstValue;
                m.ReadAsText = !String.IsNullOrEmpty(rat) && Convert.ToBoolean(rat);
                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                model = m;
            }
            else if (type == "excel")
            {
                // Gets the same upload settings as the file branch. The boolean and alwaysRecord
                // handling below follow the same empty-means-default rules as the LDAP branch.
                var m = new ExcelDataProviderViewModel(
                    bindingContext.HttpContext.RequestServices.GetService<Microsoft.Extensions.Options.IOptions<Settings.UploadSettings>>()
                    );
                m.File = bindingContext.ValueProvider.GetValue("file").FirstValue;
                m.Worksheet = bindingContext.ValueProvider.GetValue("worksheet").FirstValue;
                var frcn = bindingContext.ValueProvider.GetValue("isFirstRowAsColumnNames").FirstValue;
                m.IsFirstRowAsColumnNames = !String.IsNullOrEmpty(frcn) && Convert.ToBoolean(frcn);
                m.RowFilter = bindingContext.ValueProvider.GetValue("rowFilter").FirstValue;

                var ar = bindingContext.ValueProvider.GetValue("alwaysRecord").FirstValue;
                m.AlwaysRecord = String.IsNullOrEmpty(ar) ? null : Convert.ToInt32(ar);
                var fifr = bindingContext.ValueProvider.GetValue("failIfNoDataRetrieved").FirstValue;
                m.FailIfNoDataRetrieved = !String.IsNullOrEmpty(fifr) && Convert.ToBoolean(fifr);
                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                model = m;
            }
            else if (type == "datetime")
            {
                var m = new DateTimeDataProviderViewModel();
                m.Format1 = bindingContext.ValueProvider.GetValue("format1").FirstValue;
                var adoy = bindingContext.ValueProvider.GetValue("addDaysOfYear").FirstValue;
                // Both datetime flags use the guarded pattern, so a missing value means false.
                // Format1 and Format2 are stored as raw text, or null when absent.
                m.AddDaysOfYear = !String.IsNullOrEmpty(adoy) && Convert.ToBoolean(adoy);
                m.Format2 = bindingContext.ValueProvider.GetValue("format2").FirstValue;
                var utc = bindingContext.ValueProvider.GetValue("useUTC").FirstValue;
                m.UseUTC = !String.IsNullOrEmpty(utc) && Convert.ToBoolean(utc);

                model = m;
            }
            else if(type == "crypto")
            {
                var m = new CryptoDataProviderViewModel();
                // Operation, cipherMode and paddingMode are all parsed with Enum.Parse and no
                // default. If any one is missing, an exception is thrown before the key is read.
                m.Operation = Enum.Parse<CryptoOperation>(bindingContext.ValueProvider.GetValue("operation").FirstValue!);
                m.HashAlgorithm = bindingContext.ValueProvider.GetValue("hashAlgorithm").FirstValue;

                m.CipherMode = Enum.Parse<System.Security.Cryptography.CipherMode>(
                    bindingContext.ValueProvider.GetValue("cipherMode").FirstValue!);
                m.PaddingMode = Enum.Parse<System.Security.Cryptography.PaddingMode>(
                    bindingContext.ValueProvider.GetValue("paddingMode").FirstValue!);

                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                var key = bindingContext.ValueProvider.GetValue("key").FirstValue;
                // The key is optional and is assigned only when present. Non-GUID text makes
                // Guid.Parse throw FormatException.
                if (!String.IsNullOrEmpty(key))
                {
                    m.Key = Guid.Parse(key);
                }

                model = m;
            }
            else if(type == "restapi")
            {
                var m = new RestApiDataProviderViewModel();

                // Bind Request configuration (supports dotted and lower-camel key formats)
                m.Request = new RestApiRequestConfiguration
                {
                    HttpMethod = GetValue(bindingContext, "Request.HttpMethod", "request.httpMethod") ?? "GET",
                    Uri = GetValue(bindingContext, "Request.Uri", "request.uri"),
                    Content = GetValue(bindingContext, "Request.Content", "request.content"),
                };
                // Each Request value comes from GetValue, which tries the dotted key before the
                // lower-camel one. The flags below are false unless a value is present and parses
                // as true.
                var handleCode = GetValue(bindingContext, "Request.HandleHttpCode", "request.handleHttpCode");
                m.Request.HandleHttpCode = !String.IsNullOrEmpty(handleCode) && Convert.ToBoolean(handleCode);
                var ignoreInvalidSsl = GetValue(bindingContext, "Request.IgnoreInvalidSsl", "request.ignoreInvalidSsl");
                m.Request.IgnoreInvalidSsl = !String.IsNullOrEmpty(ignoreInvalidSsl) && Convert.ToBoolean(ignoreInvalidSsl);

                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue ?? "0");

                // Bind authentication settings from form
                m.Request.TimeoutSeconds = Convert.ToInt32(
                    GetValue(bindingContext, "Request.TimeoutSeconds", "request.timeoutSeconds") ?? "30");
                m.Request.HttpHeaders = GetValue(bindingContext, "Request.HttpHeaders", "request.httpHeaders");
                m.Request.AuthenticationUsername = GetValue(
                    bindingContext, "Request.AuthenticationUsername", "request.authenticationUsername");
                m.Request.AuthenticationPassword = GetValue(
                    bindingContext, "Request.AuthenticationPassword", "request.authenticationPassword");
                m.Request.AuthenticationToken = GetValue(
                    bindingContext, "Request.AuthenticationToken", "request.authenticationToken");
                m.Request.ApiKeyName = GetValue(bindingContext, "Request.ApiKeyName", "request.apiKeyName");
                m.Request.ApiKeyValue = GetValue(bindingContext, "Request.ApiKeyValue", "request.apiKeyValue");
                // When absent, retry count defaults to 0 and retry delay to 1. For example,
                // posting only request.retryCount=2 gives 2 retries with a delay of 1.
                m.Request.RetryCount = Convert.ToInt32(
                    GetValue(bindingContext, "Request.RetryCount", "request.retryCount") ?? "0");
                m.Request.RetryDelaySeconds = Convert.ToInt32(
                    GetValue(bindingContext, "Request.RetryDelaySeconds", "request.retryDelaySeconds") ?? "1");

                // Bind ResponseFields as raw text
                m.ResponseFieldsRaw = bindingContext.ValueProvider.GetValue("responseFieldsRaw").FirstValue;

                var authType = GetValue(bindingContext, "Request.AuthenticationType", "request.authenticationType");
                // Unlike the other enum fields, these two use a case-insensitive TryParse. An
                // unknown or empty value leaves the property as the view model initialised it
                // instead of throwing.
                if (!String.IsNullOrEmpty(authType) &&
                    Enum.TryParse<RestApiAuthenticationType>(authType, ignoreCase: true, out var parsedAuthType))
                {
                    m.Request.AuthenticationType = parsedAuthType;
                }

                var apiKeyLoc = GetValue(bindingContext, "Request.ApiKeyLocation", "request.apiKeyLocation");
                if (!String.IsNullOrEmpty(apiKeyLoc) &&
                    Enum.TryParse<RestApiApiKeyLocation>(apiKeyLoc, ignoreCase: true, out var parsedApiKeyLoc))
                {
                    m.Request.ApiKeyLocation = parsedApiKeyLoc;
                }

                model = m;
            }
            else if (type == "console")
            {
                var m = new ConsoleDataProviderViewModel();
                m.Application = bindingContext.ValueProvider.GetValue("application").FirstValue;
                m.Arguments = bindingContext.ValueProvider.GetValue("arguments").FirstValue;

                var hrc = bindingContext.ValueProvider.GetValue("handleReturnCode").FirstValue;
                // HandleReturnCode follows the guarded pattern. Application and Arguments are
                // stored as raw text, or null when absent.
                m.HandleReturnCode = !String.IsNullOrEmpty(hrc) && Convert.ToBoolean(hrc);

                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);

                model = m;
            }
            else if (type == "soapapi")
            {
                var m = new SoapApiDataProviderViewModel(
                    bindingContext.HttpContext.RequestServices.GetService<Microsoft.Extensions.Options.IOptions<Settings.UploadSettings>>()
                    );
                // The SOAP fields use single lower-camel keys. A missing timeoutSeconds becomes 0
                // and a missing ignoreInvalidSsl becomes false, because Convert maps null to those
                // values.
                m.Endpoint = bindingContext.ValueProvider.GetValue("endpoint").FirstValue;
                m.Username = bindingContext.ValueProvider.GetValue("username").FirstValue;
                m.Password = bindingContext.ValueProvider.GetValue("password").FirstValue;
                m.IgnoreInvalidSsl = Convert.ToBoolean(bindingContext.ValueProvider.GetValue("ignoreInvalidSsl").FirstValue);
                m.TimeoutSeconds = Convert.ToInt32(bindingContext.ValueProvider.GetValue("timeoutSeconds").FirstValue);
                m.OperationName = bindingContext.ValueProvider.GetValue("operationName").FirstValue;
                m.RequestXml = bindingContext.ValueProvider.GetValue("requestXml").FirstValue;
                m.Envelope = bindingContext.ValueProvider.GetValue("envelope").FirstValue;
                m.Parameters = Convert.ToUInt32(bindingContext.ValueProvider.GetValue("parameters").FirstValue);
                m.ResponseFieldsRaw = bindingContext.ValueProvider.GetValue("responseFieldsRaw").FirstValue;

                model = m;
            }

            // The shared fields are filled only after a branch has produced a model, so they apply
            // to every kind in the same way.
            if (model is not null)
            {
                model.Name = bindingContext.ValueProvider.GetValue("name").FirstValue;
                // executionTrigger is required. A missing value reaches Enum.Parse as null and
                // throws, while a missing priority converts to 0.
                model.ExecutionTrigger = Enum.Parse<DataProviderExecutionTrigger>(
                    bindingContext.ValueProvider.GetValue("executionTrigger").FirstValue!);
                model.ExecutionTriggerParameter = bindingContext.ValueProvider.GetValue("executionTriggerParameter").FirstValue;
                model.Priority = Convert.ToInt32(bindingContext.ValueProvider.GetValue("priority").FirstValue);
                var templateId = bindingContext.ValueProvider.GetValue("credentialTemplateId").FirstValue;
                // The template id and record id are assigned only when non-empty, so a new record
                // posted without an id keeps the view model's default.
                if (!String.IsNullOrEmpty(templateId))
                {
                    model.CredentialTemplateId = Guid.Parse(templateId);
                }
                var recordId = bindingContext.ValueProvider.GetValue("id").FirstValue;
                if (!String.IsNullOrEmpty(recordId))
                {
                    model.Id = Guid.Parse(recordId);
                }

                // Marks binding as successful. An unrecognised type never reaches this line, and
                // the context keeps its default unset result.
                bindingContext.Result = ModelBindingResult.Success(model);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the FirstValue of the first key that has a non-null value, and null if none do.
        /// An empty string counts as found: "Request.Uri" posted as "" returns "" even when
        /// "request.uri" carries text.
        /// </summary>
        private static string? GetValue(ModelBindingContext bindingContext, params string[] keys)
        {
            foreach (var key in keys)
            {
                var value = bindingContext.ValueProvider.GetValue(key).FirstValue;
                if (value is not null)
                {
                    return value;
                }
            }

            return null;
        }
    }
}
