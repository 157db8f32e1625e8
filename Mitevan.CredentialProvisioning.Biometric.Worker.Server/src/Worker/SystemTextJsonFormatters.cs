/*
 * Plugs System.Text.Json into MVC content negotiation for the worker. The input formatter turns
 * application/json or text/json request bodies into the action's parameter type, and the output
 * formatter writes results back. Both use the one JsonSerializerOptions passed to their
 * constructors, so requests and responses share naming and converter settings.
 */
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
/// Reads request bodies with System.Text.Json and the worker's serializer settings.
/// </summary>
public class SystemTextJsonInputFormatter : TextInputFormatter
{
    private readonly JsonSerializerOptions _options;

    public SystemTextJsonInputFormatter(JsonSerializerOptions options)
    {
        _options = options;
        SupportedMediaTypes.Add("application/json");
        SupportedMediaTypes.Add("text/json");
        SupportedEncodings.Add(new UTF8Encoding(false));
    }

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
    {
        try
        {
            // Reads straight from the body stream. A parse or type error is caught below and
            // recorded in ModelState, so the bound parameter stays null and actions such as the
            // worker controller's answer 400 instead of throwing.
            var value = await JsonSerializer.DeserializeAsync(context.HttpContext.Request.Body, context.ModelType, _options);
            return await InputFormatterResult.SuccessAsync(value);
        }
        catch (Exception e) when (e is JsonException || e is NotSupportedException || e is InvalidOperationException)
        {
            context.ModelState.TryAddModelError(context.ModelName, e.Message);
            return await InputFormatterResult.FailureAsync();
        }
    }
}

/// <summary>
/// Writes responses with System.Text.Json and the worker's serializer settings.
/// </summary>
public class SystemTextJsonOutputFormatter : TextOutputFormatter
{
    private readonly JsonSerializerOptions _options;

    public SystemTextJsonOutputFormatter(JsonSerializerOptions options)
    {
        _options = options;
        SupportedMediaTypes.Add("application/json");
        SupportedMediaTypes.Add("text/json");
        SupportedEncodings.Add(new UTF8Encoding(false));
    }

    public override Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
    {
        // When the declared type is unknown, object is passed, which makes the serializer write
        // the value's runtime type.
        return JsonSerializer.SerializeAsync(context.HttpContext.Response.Body, context.Object, context.ObjectType ?? typeof(object), _options);
    }
}
