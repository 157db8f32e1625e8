/*
 * Sends the notifications a production set has configured for a state change: emails to qualifying
 * members of the owning team, or an HTTP request built from a stored template with placeholder
 * tokens replaced. Only notifications whose States list contains the new state run. Each one is
 * sent in turn, and a failure is logged without stopping the rest. Email is skipped when it is
 * disabled in settings or no IEmailSender is registered, and REST is skipped when its Uri is
 * blank.
 */
using System.Net;
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services;

public sealed class ProductionSetNotificationService(
    CredentialProvisioningContext db,
    UserManager<ApplicationUser> userManager,
    IServiceProvider services,
    IOptions<EmailSettings> emailSettings,
    RestApiRequestExecutor restExecutor,
    ILogger<ProductionSetNotificationService> logger)
    : IProductionSetNotificationService
{
    public async Task NotifyStateChangeAsync(ProductionSet productionSet, ProvisioningState state, string stateReason)
    {
        foreach (var notification in productionSet.Notifications.Where(notification => notification.States.Contains(state))) {
            // The continue keeps an email notification from also falling into the REST check
            // below.
            if (notification is EmailProductionSetNotification && emailSettings.Value.Enabled) {
                try {
                    await NotifyByEmailAsync(productionSet, state, stateReason);
                }
                catch (Exception ex) {
                    logger.LogError(ex, "Unable to send ProductionSet {ProductionSetId} email notification {NotificationId}.",
                                    productionSet.Id, notification.Id);
                }

                continue;
            }

            if (notification is RestProductionSetNotification rest && !string.IsNullOrWhiteSpace(rest.Request.Uri)) {
                try {
                    await NotifyByRestAsync(productionSet, state, stateReason, rest);
                }
                catch (Exception ex) {
                    logger.LogError(ex, "Unable to send ProductionSet {ProductionSetId} REST notification {NotificationId}.",
                                    productionSet.Id, notification.Id);
                }
            }
        }
    }

    private async Task NotifyByEmailAsync(ProductionSet productionSet, ProvisioningState state, string stateReason)
    {
        // The sender is resolved at call time, so a missing email service makes this a silent
        // no-op rather than an error.
        if (services.GetService<IEmailSender>() is not { } sender) {
            return;
        }

        // The set ignores case, so one address shared by several members, or differing only in
        // case, gets a single mail.
        var recipients = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var members = await db.TeamMembers.Where(m => m.TeamId == productionSet.OwnerId).ToListAsync();
        foreach (var member in members) {
            var user = await userManager.FindByIdAsync(member.UserId);
            // A user that cannot be found counts as disabled and is skipped, as is one without an
            // email address.
            if ((user?.IsDisabled ?? true) || string.IsNullOrWhiteSpace(user.Email)) {
                continue;
            }

            // Team Owner or Admin permission is enough on its own; other members qualify only
            // through the CredentialManager role.
            var teamLevel = member.Permission == Permissions.Owner || member.Permission == Permissions.Admin;
            if (teamLevel || await userManager.IsInRoleAsync(user, "CredentialManager")) {
                recipients.Add(user.Email);
            }
        }

        // Name falls back to the id; only the HTML body encodes it, since the subject is plain
        // text.
        var subject = $"Production set {productionSet.Name ?? productionSet.Id.ToString()} changed to {state}";
        var body =
            $"Production set <strong>{WebUtility.HtmlEncode(productionSet.Name ?? productionSet.Id.ToString())}</strong> changed to <strong>{state}</strong>.";
        if (!string.IsNullOrWhiteSpace(stateReason)) {
            body += $"<br />Reason: {WebUtility.HtmlEncode(stateReason)}";
        }

        foreach (var recipient in recipients) {
            await sender.SendEmailAsync(recipient, subject, body);
        }
    }

    private Task NotifyByRestAsync(ProductionSet productionSet, ProvisioningState state, string stateReason, RestProductionSetNotification notification)
    {
        // With default serializer options the state enum is written as a number here, while the
        // {State} token below inserts its name.
        var payload = new {
                              productionSetId  = productionSet.Id,
                              name             = productionSet.Name,
                              state            = state,
                              stateReason      = stateReason,
                              ownerId          = productionSet.OwnerId,
                              timestamp        = DateTime.UtcNow
                          };
        var defaultContent = JsonSerializer.Serialize(payload);
        // A non-empty custom Content is used as the body after token replacement; otherwise the
        // JSON payload above is sent.
        var content = string.IsNullOrEmpty(notification.Request.Content)
            ? defaultContent
            : ReplaceTokens(notification.Request.Content, productionSet, state, stateReason);

        // Substituted values go into the clone that is sent, not into notification.Request.
        var request = notification.Request.Clone();
        request.Uri = ReplaceTokens(notification.Request.Uri, productionSet, state, stateReason);
        request.Content = content;
        request.AuthenticationUsername = ReplaceTokens(notification.Request.AuthenticationUsername, productionSet, state, stateReason);
        request.AuthenticationPassword = ReplaceTokens(notification.Request.AuthenticationPassword, productionSet, state, stateReason);
        request.AuthenticationToken = ReplaceTokens(notification.Request.AuthenticationToken, productionSet, state, stateReason);
        request.ApiKeyName = ReplaceTokens(notification.Request.ApiKeyName, productionSet, state, stateReason);
        request.ApiKeyValue = ReplaceTokens(notification.Request.ApiKeyValue, productionSet, state, stateReason);

        return restExecutor.SendAsync(request);
    }

    /// <summary>
    /// Tokens match case-insensitively, so "{name}" works like "{Name}", and a null value stays
    /// null. Replacement runs in order, so a set name containing "{State}" has that text replaced
    /// as well, and a missing name or reason becomes empty text.
    /// </summary>
    private static string ReplaceTokens(string value, ProductionSet productionSet, ProvisioningState state, string stateReason)
        => value?.Replace("{ProductionSetId}", productionSet.Id.ToString(), StringComparison.OrdinalIgnoreCase)
                .Replace("{Name}", productionSet.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                .Replace("{State}", state.ToString(), StringComparison.OrdinalIgnoreCase)
                .Replace("{StateReason}", stateReason ?? string.Empty, StringComparison.OrdinalIgnoreCase);
}
