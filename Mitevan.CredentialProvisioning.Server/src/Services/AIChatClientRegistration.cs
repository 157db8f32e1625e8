/*
 * Registers one IChatClient singleton for the provider named in IASettings and reads that
 * provider's connection values from configuration under the AI section. When AI is disabled the
 * collection is returned as it was. Otherwise the provider name is matched and its required keys
 * are checked before anything is registered, so a bad configuration throws
 * InvalidOperationException when this method runs rather than on first use. OpenAI and Azure
 * OpenAI both use the OpenAI ChatClient, and the Azure case points it at a custom endpoint. Ollama
 * gets its own HttpClient registered under the key "Ollama".
 */
using System;
using System.Net.Http;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using OllamaSharp;
using OpenAI;
using OpenAI.Chat;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Registers the configured IChatClient implementation so AIService can remain provider independent.
/// </summary>
public static class AIChatClientRegistration
{
    public static IServiceCollection AddConfiguredAIChatClient(
        this IServiceCollection services,
        IConfiguration configuration,
        IASettings settings)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(settings);

        // When AI is disabled nothing is registered and no provider keys are read or validated, so
        // missing provider settings do not matter.
        if (!settings.Enabled)
        {
            return services;
        }

        // Trimming and lower-casing make " AzureOpenAI " and "azureopenai" select the same case; a
        // null Provider gives null, which matches no case and reaches the default throw.
        switch (settings.Provider?.Trim().ToLowerInvariant())
        {
            case "openai":
                string openAiApiKey = configuration["AI:OpenAI:ApiKey"];
                string openAiModel = configuration["AI:OpenAI:Model"];
                if (string.IsNullOrWhiteSpace(openAiApiKey) || string.IsNullOrWhiteSpace(openAiModel))
                {
                    throw new InvalidOperationException("AI:OpenAI:ApiKey and AI:OpenAI:Model are required when the OpenAI provider is enabled.");
                }

                // The factory captures the validated model and key; it runs when IChatClient is
                // first resolved, and that instance is reused afterwards.
                services.AddSingleton<IChatClient>(_ => new ChatClient(openAiModel, openAiApiKey).AsIChatClient());
                break;

            case "azure":
            case "azureopenai":
                string azureEndpoint = configuration["AI:AzureOpenAI:Endpoint"];
                string azureApiKey = configuration["AI:AzureOpenAI:ApiKey"];
                string azureDeployment = configuration["AI:AzureOpenAI:Deployment"];
                // The endpoint must be absolute, and its path, with trailing slashes removed, must
                // end in /openai/v1 ignoring case: a path of /openai/v1/ passes, while /openai or
                // /openai/deployments fails.
                if (!Uri.TryCreate(azureEndpoint, UriKind.Absolute, out Uri azureEndpointUri) ||
                    !azureEndpointUri.AbsolutePath.TrimEnd('/').EndsWith("/openai/v1", StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrWhiteSpace(azureApiKey) ||
                    string.IsNullOrWhiteSpace(azureDeployment))
                {
                    throw new InvalidOperationException("AI:AzureOpenAI:Endpoint must be an Azure OpenAI v1 endpoint ending in /openai/v1/, and ApiKey and Deployment are required.");
                }

                // The deployment name goes where the OpenAI client takes a model name, and the
                // endpoint option sends requests to the Azure resource instead of the default
                // OpenAI address.
                services.AddSingleton<IChatClient>(_ => new ChatClient(
                    azureDeployment,
                    new System.ClientModel.ApiKeyCredential(azureApiKey),
                    new OpenAIClientOptions { Endpoint = azureEndpointUri }).AsIChatClient());
                break;

            case "ollama":
                string ollamaEndpoint = configuration["AI:Ollama:Endpoint"];
                string ollamaModel = configuration["AI:Ollama:Model"];
                if (!Uri.TryCreate(ollamaEndpoint, UriKind.Absolute, out Uri ollamaEndpointUri) ||
                    string.IsNullOrWhiteSpace(ollamaModel))
                {
                    throw new InvalidOperationException("AI:Ollama:Endpoint and Model are required when the Ollama provider is enabled.");
                }

                // The infinite timeout leaves the time limit to AIService, which cancels each call
                // through a token built from TimeoutSeconds.
                services.AddKeyedSingleton<HttpClient>("Ollama", (_, _) => new HttpClient
                {
                    BaseAddress = ollamaEndpointUri,
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                });
                // Resolves the keyed HttpClient registered just above, so both registrations must
                // be present; the configured model becomes the client's default model.
                services.AddSingleton<IChatClient>(sp => new OllamaApiClient(
                    sp.GetRequiredKeyedService<HttpClient>("Ollama"), ollamaModel));
                break;

            default:
                // The message shows Provider exactly as configured, before trimming or
                // lower-casing.
                throw new InvalidOperationException($"AI provider '{settings.Provider}' is not supported. Supported providers are OpenAI, AzureOpenAI and Ollama.");
        }

        return services;
    }
}
