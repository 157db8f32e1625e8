/*
 * Moves the REST request settings of two tables, RestApiDataProviders and
 * ProductionSetNotifications, under a Request_ column prefix so that each table stores an owned
 * RestApiRequestConfiguration in the owner's own row. Up renames the existing columns in place,
 * which keeps their stored values. It also adds the two request columns that only the notification
 * table lacked. Down reverses the renames and drops those two added columns. BuildTargetModel
 * records the model as it stands once Up has run, with the owned Request object mapped into the
 * owner's table and keyed by the owner's id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using Mitevan.CredentialProvisioning.Server.Data;

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <summary>
    /// Update production Database after refactoring 
    /// </summary>
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20261120130000_MapRestApiDataProviderRequest")]
    public class MapRestApiDataProviderRequest : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RestApiDataProviders: rename each request property into the configured column name
            migrationBuilder.RenameColumn(name: "ApiKeyLocation", table: "RestApiDataProviders", newName: "Request_ApiKeyLocation");
            // A rename changes only the column name: SQL Server keeps each column's type,
            // nullability and stored values, so existing providers keep their settings and no data
            // is copied. Each newName has to match the HasColumnName value given to the same
            // property in BuildTargetModel.
            migrationBuilder.RenameColumn(name: "ApiKeyName", table: "RestApiDataProviders", newName: "Request_ApiKeyName");
            migrationBuilder.RenameColumn(name: "ApiKeyValue", table: "RestApiDataProviders", newName: "Request_ApiKeyValue");
            migrationBuilder.RenameColumn(name: "AuthenticationPassword", table: "RestApiDataProviders", newName: "Request_AuthenticationPassword");
            migrationBuilder.RenameColumn(name: "AuthenticationToken", table: "RestApiDataProviders", newName: "Request_AuthenticationToken");
            // AuthenticationType, like ApiKeyLocation, is an int in the target model, so whatever
            // numeric values the rows already hold carry over unchanged under the new name.
            migrationBuilder.RenameColumn(name: "AuthenticationType", table: "RestApiDataProviders", newName: "Request_AuthenticationType");
            migrationBuilder.RenameColumn(name: "AuthenticationUsername", table: "RestApiDataProviders", newName: "Request_AuthenticationUsername");
            // HandleHttpCode already exists in this table, so it is renamed here.
            // ProductionSetNotifications has no such column and gets one through AddColumn further
            // down.
            migrationBuilder.RenameColumn(name: "HandleHttpCode", table: "RestApiDataProviders", newName: "Request_HandleHttpCode");
            // The old column is called HttpContent, not Content, but the new name is
            // Request_Content because the owned type's property is Content. Both tables end up
            // with the same column name for it, and Down must restore HttpContent for this table
            // only.
            migrationBuilder.RenameColumn(name: "HttpContent", table: "RestApiDataProviders", newName: "Request_Content");
            migrationBuilder.RenameColumn(name: "HttpHeaders", table: "RestApiDataProviders", newName: "Request_HttpHeaders");
            migrationBuilder.RenameColumn(name: "HttpMethod", table: "RestApiDataProviders", newName: "Request_HttpMethod");
            migrationBuilder.RenameColumn(name: "IgnoreInvalidSsl", table: "RestApiDataProviders", newName: "Request_IgnoreInvalidSsl");
            migrationBuilder.RenameColumn(name: "RetryCount", table: "RestApiDataProviders", newName: "Request_RetryCount");
            migrationBuilder.RenameColumn(name: "RetryDelaySeconds", table: "RestApiDataProviders", newName: "Request_RetryDelaySeconds");
            // TimeoutSeconds also exists only in this table before Up; the notification table
            // receives Request_TimeoutSeconds through AddColumn instead.
            migrationBuilder.RenameColumn(name: "TimeoutSeconds", table: "RestApiDataProviders", newName: "Request_TimeoutSeconds");
            // With this call, each of the sixteen request properties mapped in BuildTargetModel
            // for RestApiDataProviders has its prefixed column name.
            migrationBuilder.RenameColumn(name: "Uri", table: "RestApiDataProviders", newName: "Request_Uri");

            // ProductionSetNotifications: rename each request property and add the missing request columns
            migrationBuilder.RenameColumn(
                name: "ApiKeyLocation",
                table: "ProductionSetNotifications",
                newName: "Request_ApiKeyLocation");

            // Each rename looks up the old column by name, and SQL Server raises an error if it is
            // absent. Up therefore relies on the notification table having these fourteen
            // unprefixed columns beforehand.
            migrationBuilder.RenameColumn(
                name: "ApiKeyName",
                table: "ProductionSetNotifications",
                newName: "Request_ApiKeyName");

            migrationBuilder.RenameColumn(
                name: "ApiKeyValue",
                table: "ProductionSetNotifications",
                newName: "Request_ApiKeyValue");

            migrationBuilder.RenameColumn(
                name: "AuthenticationPassword",
                table: "ProductionSetNotifications",
                newName: "Request_AuthenticationPassword");

            migrationBuilder.RenameColumn(
                name: "AuthenticationToken",
                table: "ProductionSetNotifications",
                newName: "Request_AuthenticationToken");

            migrationBuilder.RenameColumn(
                name: "AuthenticationType",
                table: "ProductionSetNotifications",
                newName: "Request_AuthenticationType");

            migrationBuilder.RenameColumn(
                name: "AuthenticationUsername",
                table: "ProductionSetNotifications",
                newName: "Request_AuthenticationUsername");

            // Here the old column is already named Content, so only the prefix is added; the
            // data-provider table renamed HttpContent instead.
            migrationBuilder.RenameColumn(
                name: "Content",
                table: "ProductionSetNotifications",
                newName: "Request_Content");

            migrationBuilder.RenameColumn(
                name: "HttpHeaders",
                table: "ProductionSetNotifications",
                newName: "Request_HttpHeaders");

            // The rename keeps whatever nullability the column had. Unlike the data-provider
            // mapping, the target model leaves this table's Request_HttpMethod optional.
            migrationBuilder.RenameColumn(
                name: "HttpMethod",
                table: "ProductionSetNotifications",
                newName: "Request_HttpMethod");

            migrationBuilder.RenameColumn(
                name: "IgnoreInvalidSsl",
                table: "ProductionSetNotifications",
                newName: "Request_IgnoreInvalidSsl");

            migrationBuilder.RenameColumn(
                name: "RetryCount",
                table: "ProductionSetNotifications",
                newName: "Request_RetryCount");

            migrationBuilder.RenameColumn(
                name: "RetryDelaySeconds",
                table: "ProductionSetNotifications",
                newName: "Request_RetryDelaySeconds");

            // After this last rename the table holds fourteen of the sixteen request columns. The
            // two AddColumn calls below supply the other two, so both tables expose the same
            // Request_ column set.
            migrationBuilder.RenameColumn(
                name: "Uri",
                table: "ProductionSetNotifications",
                newName: "Request_Uri");

            // Neither notification column existed before this migration. Request_HandleHttpCode is
            // added as non-nullable with a default of false, Request_TimeoutSeconds with a default
            // of 0 (no timeout), so existing rows are backfilled with values the model can read.
            migrationBuilder.AddColumn<bool>(
                name: "Request_HandleHttpCode",
                table: "ProductionSetNotifications",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The model maps this column to a non-nullable int, so existing notifications get 0,
            // which the request executor reads as "no timeout".
            migrationBuilder.AddColumn<int>(
                name: "Request_TimeoutSeconds",
                table: "ProductionSetNotifications",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undo RestApiDataProviders renames
            migrationBuilder.RenameColumn(name: "Request_ApiKeyLocation", table: "RestApiDataProviders", newName: "ApiKeyLocation");
            // Each call mirrors one in Up with name and newName swapped, turning the prefixed
            // columns of the data-provider table back into their earlier names without touching
            // the data.
            migrationBuilder.RenameColumn(name: "Request_ApiKeyName", table: "RestApiDataProviders", newName: "ApiKeyName");
            migrationBuilder.RenameColumn(name: "Request_ApiKeyValue", table: "RestApiDataProviders", newName: "ApiKeyValue");
            migrationBuilder.RenameColumn(name: "Request_AuthenticationPassword", table: "RestApiDataProviders", newName: "AuthenticationPassword");
            migrationBuilder.RenameColumn(name: "Request_AuthenticationToken", table: "RestApiDataProviders", newName: "AuthenticationToken");
            migrationBuilder.RenameColumn(name: "Request_AuthenticationType", table: "RestApiDataProviders", newName: "AuthenticationType");
            migrationBuilder.RenameColumn(name: "Request_AuthenticationUsername", table: "RestApiDataProviders", newName: "AuthenticationUsername");
            migrationBuilder.RenameColumn(name: "Request_HandleHttpCode", table: "RestApiDataProviders", newName: "HandleHttpCode");
            // Request_Content returns to HttpContent here, the name this table had before Up; the
            // notification table's Request_Content returns to Content instead.
            migrationBuilder.RenameColumn(name: "Request_Content", table: "RestApiDataProviders", newName: "HttpContent");
            migrationBuilder.RenameColumn(name: "Request_HttpHeaders", table: "RestApiDataProviders", newName: "HttpHeaders");
            migrationBuilder.RenameColumn(name: "Request_HttpMethod", table: "RestApiDataProviders", newName: "HttpMethod");
            migrationBuilder.RenameColumn(name: "Request_IgnoreInvalidSsl", table: "RestApiDataProviders", newName: "IgnoreInvalidSsl");
            migrationBuilder.RenameColumn(name: "Request_RetryCount", table: "RestApiDataProviders", newName: "RetryCount");
            migrationBuilder.RenameColumn(name: "Request_RetryDelaySeconds", table: "RestApiDataProviders", newName: "RetryDelaySeconds");
            // This table had TimeoutSeconds before Up, so the column is renamed back rather than
            // dropped.
            migrationBuilder.RenameColumn(name: "Request_TimeoutSeconds", table: "RestApiDataProviders", newName: "TimeoutSeconds");
            migrationBuilder.RenameColumn(name: "Request_Uri", table: "RestApiDataProviders", newName: "Uri");

            // Up created Request_HandleHttpCode in this table, so Down removes it. Any values
            // written to it since then are lost, and rerunning Up recreates it with false in every
            // row.
            migrationBuilder.DropColumn(
                name: "Request_HandleHttpCode",
                table: "ProductionSetNotifications");

            // Request_TimeoutSeconds is also dropped, not renamed, so a Down followed by Up resets
            // it to 0 for every notification. The drops come before the renames, but no dropped
            // name equals a rename target, so either order yields the same schema.
            migrationBuilder.DropColumn(
                name: "Request_TimeoutSeconds",
                table: "ProductionSetNotifications");

            // The following fourteen calls undo the notification renames from Up one by one,
            // restoring the column names this table had before Up.
            migrationBuilder.RenameColumn(
                name: "Request_ApiKeyLocation",
                table: "ProductionSetNotifications",
                newName: "ApiKeyLocation");

            migrationBuilder.RenameColumn(
                name: "Request_ApiKeyName",
                table: "ProductionSetNotifications",
                newName: "ApiKeyName");

            migrationBuilder.RenameColumn(
                name: "Request_ApiKeyValue",
                table: "ProductionSetNotifications",
                newName: "ApiKeyValue");

            migrationBuilder.RenameColumn(
                name: "Request_AuthenticationPassword",
                table: "ProductionSetNotifications",
                newName: "AuthenticationPassword");

            migrationBuilder.RenameColumn(
                name: "Request_AuthenticationToken",
                table: "ProductionSetNotifications",
                newName: "AuthenticationToken");

            migrationBuilder.RenameColumn(
                name: "Request_AuthenticationType",
                table: "ProductionSetNotifications",
                newName: "AuthenticationType");

            migrationBuilder.RenameColumn(
                name: "Request_AuthenticationUsername",
                table: "ProductionSetNotifications",
                newName: "AuthenticationUsername");

            // Back to Content, not HttpContent, matching this table's name before Up.
            migrationBuilder.RenameColumn(
                name: "Request_Content",
                table: "ProductionSetNotifications",
                newName: "Content");

            migrationBuilder.RenameColumn(
                name: "Request_HttpHeaders",
                table: "ProductionSetNotifications",
                newName: "HttpHeaders");

            migrationBuilder.RenameColumn(
                name: "Request_HttpMethod",
                table: "ProductionSetNotifications",
                newName: "HttpMethod");

            migrationBuilder.RenameColumn(
                name: "Request_IgnoreInvalidSsl",
                table: "ProductionSetNotifications",
                newName: "IgnoreInvalidSsl");

            migrationBuilder.RenameColumn(
                name: "Request_RetryCount",
                table: "ProductionSetNotifications",
                newName: "RetryCount");

            migrationBuilder.RenameColumn(
                name: "Request_RetryDelaySeconds",
                table: "ProductionSetNotifications",
                newName: "RetryDelaySeconds");

            // After this call the notification table again has unprefixed request columns and
            // neither of the two columns that Up added.
            migrationBuilder.RenameColumn(
                name: "Request_Uri",
                table: "ProductionSetNotifications",
                newName: "Uri");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Describes the schema as it stands once Up has run. ProductVersion records the Entity
            // Framework Core version that generated it. MaxIdentifierLength 128 is SQL Server's
            // identifier limit, which bounds the length of generated names such as keys and
            // constraints.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets SQL Server IDENTITY as the default value generation for integer keys in this
            // model; both keys mapped below are Guids, to which identity does not apply.
            Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Entities are named by string rather than by CLR type, so this model description does
            // not depend on the model classes keeping their current names or namespaces.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", b =>
                {
                    // Id is the primary key, and through the owned type's key it also identifies
                    // the Request columns stored in the same row.
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<System.Guid>(
                        b.Property<System.Guid>("Id"),
                        "uniqueidentifier");

                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<long>(
                        b.Property<long>("Parameters"),
                        "bigint");

                    // ResponseFields has no IsRequired call, so the column allows NULL, and
                    // nvarchar(max) sets no length limit on it.
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                        b.Property<string>("ResponseFields"),
                        "nvarchar(max)");

                    b.HasKey("Id");

                    Microsoft.EntityFrameworkCore.RelationalEntityTypeBuilderExtensions.ToTable(b, "RestApiDataProviders");

                    // OwnsOne maps RestApiRequestConfiguration as an owned type reached through
                    // the Request property. The b1 builder describes its properties, which live in
                    // the owner's table under the Request_ column names set below.
                    b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiRequestConfiguration", "Request", b1 =>
                        {
                            // RestApiDataProviderId is both the key and the foreign key of the
                            // owned type (see HasKey and WithOwner below), so each provider has at
                            // most one Request, and the Request shares the provider's row.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<System.Guid>(b1.Property<System.Guid>("RestApiDataProviderId"), "uniqueidentifier");

                            // Every property is given an explicit Request_ column name. These
                            // names must match the newName values in Up exactly, or the model
                            // would point at columns the database lacks.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("ApiKeyLocation"), "Request_ApiKeyLocation"),
                                "int");

                            // Length limits and column types are stated together, for example
                            // HasMaxLength(256) with nvarchar(256). Changing one without the
                            // other, or without a migration that alters the column, leaves the
                            // model and the schema out of step.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("ApiKeyName"), "Request_ApiKeyName")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("ApiKeyValue"), "Request_ApiKeyValue")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationPassword"), "Request_AuthenticationPassword")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationToken"), "Request_AuthenticationToken")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("AuthenticationType"), "Request_AuthenticationType"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationUsername"), "Request_AuthenticationUsername")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("Content"), "Request_Content")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // HandleHttpCode is a non-nullable bool stored as bit, so every
                            // provider row holds true or false.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<bool>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<bool>(b1.Property<bool>("HandleHttpCode"), "Request_HandleHttpCode"),
                                "bit");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("HttpHeaders"), "Request_HttpHeaders")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // Only in this mapping is HttpMethod marked required, so here
                            // Request_HttpMethod must hold a value of at most 32 characters; the
                            // notification mapping below leaves it optional.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("HttpMethod"), "Request_HttpMethod")
                                    .IsRequired(true)
                                    .HasMaxLength(32),
                                "nvarchar(32)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<bool>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<bool>(b1.Property<bool>("IgnoreInvalidSsl"), "Request_IgnoreInvalidSsl"),
                                "bit");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("RetryCount"), "Request_RetryCount"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("RetryDelaySeconds"), "Request_RetryDelaySeconds"),
                                "int");

                            // Like RetryCount and RetryDelaySeconds, TimeoutSeconds is a
                            // non-nullable int, and the mapping sets no range for it.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("TimeoutSeconds"), "Request_TimeoutSeconds"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("Uri"), "Request_Uri")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // Keying the owned type on the owner's id is what makes this a
                            // one-to-one split of a single table rather than a separate table.
                            b1.HasKey("RestApiDataProviderId");

                            // Naming the owner's table again keeps the Request columns in
                            // RestApiDataProviders instead of in a table of their own.
                            Microsoft.EntityFrameworkCore.RelationalEntityTypeBuilderExtensions.ToTable(b1, "RestApiDataProviders");

                            // WithOwner ties RestApiDataProviderId back to the provider, so the
                            // owned Request is loaded and deleted together with its provider.
                            b1.WithOwner()
                                .HasForeignKey("RestApiDataProviderId");
                        });

                    // Declares Request as the navigation from a provider to its owned
                    // configuration.
                    b.Navigation("Request");
                });

            // The notification entity follows the same pattern, with its own key column name and
            // the differences noted below.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.RestProductionSetNotification", b =>
                {
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<System.Guid>(
                        b.Property<System.Guid>("Id"),
                        "uniqueidentifier");

                    // ProductionSetId is mapped as a plain Guid column; no relationship to another
                    // entity is configured for it in this model.
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<System.Guid>(
                        b.Property<System.Guid>("ProductionSetId"),
                        "uniqueidentifier");

                    // States is required and unbounded, so every notification row must carry a
                    // non-null value.
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                        b.Property<string>("States")
                            .IsRequired(true),
                        "nvarchar(max)");

                    // NotificationType is required and capped at 34 characters, matching
                    // nvarchar(34).
                    Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                        b.Property<string>("NotificationType")
                            .IsRequired(true)
                            .HasMaxLength(34),
                        "nvarchar(34)");

                    b.HasKey("Id");

                    Microsoft.EntityFrameworkCore.RelationalEntityTypeBuilderExtensions.ToTable(b, "ProductionSetNotifications");

                    // The same owned type as for data providers is mapped again into this entity's
                    // table, so both tables carry an identical set of Request_ columns.
                    b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiRequestConfiguration", "Request", b1 =>
                        {
                            // The key property here is named RestProductionSetNotificationId and
                            // plays the same key-and-foreign-key role as RestApiDataProviderId
                            // above.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<System.Guid>(b1.Property<System.Guid>("RestProductionSetNotificationId"), "uniqueidentifier");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("ApiKeyLocation"), "Request_ApiKeyLocation"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("ApiKeyName"), "Request_ApiKeyName")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("ApiKeyValue"), "Request_ApiKeyValue")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationPassword"), "Request_AuthenticationPassword")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationToken"), "Request_AuthenticationToken")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("AuthenticationType"), "Request_AuthenticationType"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("AuthenticationUsername"), "Request_AuthenticationUsername")
                                    .HasMaxLength(256),
                                "nvarchar(256)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("Content"), "Request_Content")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // The model declares HandleHttpCode as a bool, and Up adds the
                            // column as non-nullable, so existing rows start out false.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<bool>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<bool>(b1.Property<bool>("HandleHttpCode"), "Request_HandleHttpCode"),
                                "bit");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("HttpHeaders"), "Request_HttpHeaders")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // With no IsRequired call here, Request_HttpMethod may be NULL in this
                            // table.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("HttpMethod"), "Request_HttpMethod")
                                    .HasMaxLength(32),
                                "nvarchar(32)");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<bool>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<bool>(b1.Property<bool>("IgnoreInvalidSsl"), "Request_IgnoreInvalidSsl"),
                                "bit");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("RetryCount"), "Request_RetryCount"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("RetryDelaySeconds"), "Request_RetryDelaySeconds"),
                                "int");

                            // TimeoutSeconds is declared as an int here, as is the column added in Up.
                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<int>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<int>(b1.Property<int>("TimeoutSeconds"), "Request_TimeoutSeconds"),
                                "int");

                            Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnType<string>(
                                Microsoft.EntityFrameworkCore.RelationalPropertyBuilderExtensions.HasColumnName<string>(b1.Property<string>("Uri"), "Request_Uri")
                                    .HasMaxLength(4000),
                                "nvarchar(4000)");

                            // The key and the table mirror the provider mapping, so each
                            // notification's Request lives in the notification's own row.
                            b1.HasKey("RestProductionSetNotificationId");

                            Microsoft.EntityFrameworkCore.RelationalEntityTypeBuilderExtensions.ToTable(b1, "ProductionSetNotifications");

                            // Binds the owned Request to its notification through the shared key,
                            // so it is loaded and deleted with the notification.
                            b1.WithOwner()
                                .HasForeignKey("RestProductionSetNotificationId");
                        });

                    b.Navigation("Request");
                });
        }
    }
}
