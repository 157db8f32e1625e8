/*
 * Reverts the initial schema by dropping each table it created, using EF Core's migration builder,
 * which queues every DropTable call as one operation and runs them in the order written. Entity
 * Framework calls Down when the database is rolled back past this migration. The order matters:
 * the ASP.NET Core Identity claim, login, role and token tables go before AspNetRoles and
 * AspNetUsers, and Teams is dropped last. The rows are deleted along with the tables, so rolling
 * back loses all data held in them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These Identity detail and join tables go before AspNetRoles and AspNetUsers further
            // down. In the standard Identity schema, each of them holds a foreign key to one of
            // those two tables, and a table cannot be dropped while another table still references
            // it.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            // DropTable removes the table along with its indexes and constraints, and deletes its
            // rows at the same time.
            migrationBuilder.DropTable(
                name: "AuthTokens");

            migrationBuilder.DropTable(
                name: "ConsoleDataProviders");

            migrationBuilder.DropTable(
                name: "ConsoleDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "CredentialDataValues");

            migrationBuilder.DropTable(
                name: "CredentialFragments");

            migrationBuilder.DropTable(
                name: "CredentialFragmentTemplateCredentialTemplate");

            migrationBuilder.DropTable(
                name: "CredentialProductionSet");

            migrationBuilder.DropTable(
                name: "CredentialReferenceDataProviders");

            migrationBuilder.DropTable(
                name: "CredentialReferenceDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "CryptoDataProviders");

            migrationBuilder.DropTable(
                name: "CryptoDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "DatabaseDataProviders");

            migrationBuilder.DropTable(
                name: "DatabaseDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "DataProtectionKeys");

            migrationBuilder.DropTable(
                name: "DateTimeDataProviders");

            migrationBuilder.DropTable(
                name: "DateTimeDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "DynamicFragmentTemplate");

            migrationBuilder.DropTable(
                name: "ExcelDataProviders");

            migrationBuilder.DropTable(
                name: "ExcelDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "FieldDataConversions");

            migrationBuilder.DropTable(
                name: "FileDataProviders");

            migrationBuilder.DropTable(
                name: "FileDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "LdapDataProviders");

            migrationBuilder.DropTable(
                name: "LdapDataProviderTrackers");

            // Tables in this first group are dropped before any table they might point to, so they
            // are dropped before the templates, sets, keys, fields, credentials, providers and
            // teams that follow.
            migrationBuilder.DropTable(
                name: "ProductionRecords");

            migrationBuilder.DropTable(
                name: "RandomDataProviders");

            migrationBuilder.DropTable(
                name: "RandomDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "RestApiDataProviders");

            migrationBuilder.DropTable(
                name: "RestApiDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "SequentialDataProviders");

            migrationBuilder.DropTable(
                name: "SequentialDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "TeamMembers");

            // The Identity principal tables are dropped only here, after every Identity table
            // above that references them is already gone.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // From this point on, moving a drop above a table that still references it by a
            // foreign key would make the database reject that drop.
            migrationBuilder.DropTable(
                name: "CredentialFragmentTemplates");

            migrationBuilder.DropTable(
                name: "ProductionSets");

            migrationBuilder.DropTable(
                name: "Keys");

            migrationBuilder.DropTable(
                name: "CredentialDataFieldLinks");

            migrationBuilder.DropTable(
                name: "CredentialDataProviderTrackers");

            migrationBuilder.DropTable(
                name: "CredentialDataFields");

            migrationBuilder.DropTable(
                name: "CredentialBase");

            migrationBuilder.DropTable(
                name: "CredentialDataProviders");

            migrationBuilder.DropTable(
                name: "CredentialTemplates");

            // Teams is dropped last. Moving it earlier would fail if any table above still held a
            // foreign key to it.
            migrationBuilder.DropTable(
                name: "Teams");
        }
    }
}
