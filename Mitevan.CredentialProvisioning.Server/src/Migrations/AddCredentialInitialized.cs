/*
 * Adds a nullable bit column named Initialized to the CredentialBase table in Up, removes it in
 * Down, and in BuildTargetModel describes the whole entity model that the database matches once Up
 * has run. Up and Down touch only that one column, so running Down throws away every value the
 * column held. BuildTargetModel first declares each entity's columns, keys and indexes, then the
 * derived types, then relationships and owned types, and last the inverse collection navigations.
 * Each later block reopens an entity by its name string and adds to what an earlier block set up,
 * so an entity's full shape is spread over several blocks. Credential rows share the
 * CredentialBase table through a discriminator, which is why the new column accepts NULL.
 */
#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Microsoft.EntityFrameworkCore;
    using Mitevan.CredentialProvisioning.Server.Data;

    /// <inheritdoc />
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20240617182051_AddCredentialInitialized")]
    public partial class AddCredentialInitialized : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is added to CredentialBase rather than a table of its own because
            // Credential is mapped into that table under table-per-hierarchy. Rows whose
            // discriminator is CredentialBase have no Initialized value, so the column must allow
            // NULL even though the Credential block below declares the property as a plain bool.
            // No default value is passed, so every row already in the table when Up runs holds
            // NULL in the new column afterwards.
            _ = migrationBuilder.AddColumn<bool>(
                name: "Initialized",
                table: "CredentialBase",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards all stored Initialized flags; if Up is applied again
            // later, the column comes back with NULL in every row rather than the old values.
            _ = migrationBuilder.DropColumn(
                name: "Initialized",
                table: "CredentialBase");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // SQL Server identifiers are limited to 128 characters, and EF Core shortens any key,
            // index or constraint name it derives that would run past this limit.
            _ = modelBuilder
                .HasAnnotation("ProductVersion", "8.0.4")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes IDENTITY the default way the database fills integer keys that are generated on
            // add; the DataProtectionKey and Identity claim tables further down also request it on
            // their Id properties one by one.
            _ = SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Join table for the many-to-many between CredentialTemplate and
            // CredentialFragmentTemplate; each row pairs one template with one fragment template.
            // It is named without a namespace, and the relationship block for it near the end
            // gives it no navigations of its own.
            _ = modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
                {
                    _ = b.Property<Guid>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("FragmentTemplatesId")
                        .HasColumnType("uniqueidentifier");

                    // The composite key over both ids means a template and a fragment template can
                    // be linked at most once; inserting the same pair twice fails with a key
                    // violation.
                    _ = b.HasKey("CredentialTemplateId", "FragmentTemplatesId");

                    // The primary key's index already leads with CredentialTemplateId, so only the
                    // second key column needs its own index, which serves lookups from the
                    // fragment template side and the foreign key to it.
                    _ = b.HasIndex("FragmentTemplatesId");

                    _ = b.ToTable("CredentialFragmentTemplateCredentialTemplate");
                });

            // Join table of the same shape for Credential and ProductionSet: a row records that
            // one credential belongs to one production set, a credential can sit in several sets,
            // and the composite key below forbids listing the same pair twice.
            _ = modelBuilder.Entity("CredentialProductionSet", b =>
                {
                    _ = b.Property<Guid>("CredentialsId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("ProductionSetsId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasKey("CredentialsId", "ProductionSetsId");

                    _ = b.HasIndex("ProductionSetsId");

                    _ = b.ToTable("CredentialProductionSet");
                });

            // Root of the credential hierarchy, mapped table-per-hierarchy: base rows and derived
            // Credential rows all live in the single CredentialBase table, told apart by the
            // Discriminator column. Every property the derived type adds becomes one more column
            // of this same table, which must be nullable because base rows leave it empty.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", b =>
                {
                    // Guid keys flagged ValueGeneratedOnAdd get a value from EF Core when an
                    // entity is added with Id still empty, so callers normally do not assign Id
                    // before saving.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // CreationDate is also flagged generated on add: when the property still holds
                    // default(DateTime) at insert, EF leaves the column out of the INSERT and
                    // reads back the value the database stored.
                    _ = b.Property<DateTime>("CreationDate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2");

                    // The discriminator column holds "CredentialBase" or "Credential", as set
                    // below and in the Credential block; it is limited to 21 characters, so any
                    // discriminator value added for a new subtype must fit in that length.
                    _ = b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    // Name is required, so the column is NOT NULL and saving a credential with a
                    // null Name fails in the database; Signature just below may be left null.
                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Signature")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("CredentialBase");

                    // Rows marked "CredentialBase" materialize as the base type; the Credential
                    // block further down registers its own value, so a query over the base set
                    // returns each row as the type its discriminator names.
                    _ = b.HasDiscriminator<string>("Discriminator").HasValue("CredentialBase");

                    // Choosing table-per-hierarchy keeps one table however many derived types
                    // appear, at the cost that non-nullable properties of derived types still
                    // become nullable columns, as with Initialized.
                    _ = b.UseTphMappingStrategy();
                });

            // Data field definitions for credential templates. CredentialTemplateId is nullable,
            // so a field can exist without a template, and the relationship block below deletes a
            // template's fields together with the template.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<bool>("AllowUpdateByClient")
                        .HasColumnType("bit");

                    _ = b.Property<Guid?>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("DataType")
                        .HasColumnType("int");

                    _ = b.Property<string>("DefaultValue")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("OverrideRendering")
                        .HasColumnType("nvarchar(max)");

                    // Each of these entity blocks sets Id as the sole primary key; foreign key
                    // indexes are declared separately after it.
                    _ = b.HasKey("Id");

                    // EF adds an index on each foreign key column not already covered by a key, so
                    // joins from the template side and cascading deletes can find the dependent
                    // rows without scanning the whole table.
                    _ = b.HasIndex("CredentialTemplateId");

                    _ = b.ToTable("CredentialDataFields");
                });

            // Each link ties one data field to at most one data provider and carries a required
            // FieldName string. Conversions attach to a link through the FieldDataConversions
            // table, and deleting the link removes them.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("DataFieldId")
                        .HasColumnType("uniqueidentifier");

                    // DataProviderId is nullable, so a link can exist without a provider; its
                    // relationship below sets no delete rule, so deleting a provider does not
                    // cascade to its links in the database.
                    _ = b.Property<Guid?>("DataProviderId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<string>("FieldName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("DataFieldId");

                    _ = b.HasIndex("DataProviderId");

                    _ = b.ToTable("CredentialDataFieldLinks");
                });

            // Base of the data provider family, mapped table-per-type: the shared columns live in
            // CredentialDataProviders, and each subtype further down keeps only its own columns in
            // a separate table whose Id is also a foreign key back to this table.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid?>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("ExecutionTrigger")
                        .HasColumnType("int");

                    _ = b.Property<string>("ExecutionTriggerParameter")
                        .HasColumnType("nvarchar(max)");

                    // Unlike most LastUpdate columns in this model, this one is generated on add,
                    // so a provider inserted with LastUpdate left at default(DateTime) gets the
                    // value the database writes.
                    _ = b.Property<DateTime>("LastUpdate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<int>("Priority")
                        .HasColumnType("int");

                    _ = b.HasKey("Id");

                    // Providers can hang off a template through this nullable column; the template
                    // relationship below cascades, so deleting a template removes the providers
                    // that name it.
                    _ = b.HasIndex("CredentialTemplateId");

                    _ = b.ToTable("CredentialDataProviders");

                    // Under table-per-type, a query over the base provider set joins this table to
                    // every subtype table to learn each row's type; each new subtype adds another
                    // table and another join.
                    _ = b.UseTptMappingStrategy();
                });

            // Tracker rows pair one credential with one data provider and are also mapped
            // table-per-type, with per-subtype tables holding extra state such as an Index or a
            // GeneratedNumber. Both foreign keys cascade below, so a tracker disappears when
            // either its credential or its provider is deleted.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("CredentialId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("DataProviderId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("CredentialId");

                    _ = b.HasIndex("DataProviderId");

                    // Base tracker table, holding only Id, CredentialId and DataProviderId;
                    // subtype columns go into the tracker tables declared further down.
                    _ = b.ToTable("CredentialDataProviderTrackers");

                    _ = b.UseTptMappingStrategy();
                });

            // Stores one value string for a credential and a data field. The Credential navigation
            // set up below targets CredentialBase rather than Credential, so values can belong to
            // rows of either discriminator.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("CredentialId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("DataFieldId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    // Value is nullable unbounded text, so a stored value may be NULL as well as
                    // empty.
                    _ = b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("CredentialId");

                    _ = b.HasIndex("DataFieldId");

                    _ = b.ToTable("CredentialDataValues");
                });

            // Fragments belong to a credential and optionally to a fragment template. The
            // relationship block below adds an owned FragmentDescription whose columns are placed
            // in this same CredentialFragments table.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragment", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("CredentialId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid?>("FragmentTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<int>("Priority")
                        .HasColumnType("int");

                    _ = b.Property<int>("State")
                        .HasColumnType("int");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("CredentialId");

                    _ = b.HasIndex("FragmentTemplateId");

                    _ = b.ToTable("CredentialFragments");
                });

            // Fragment templates carry two references to Team: OwnerId, required, and TeamId,
            // optional; each has its own index, and the relationship block below gives them
            // different delete behavior.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int?>("DefaultPriority")
                        .HasColumnType("int");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("OwnerId")
                        .HasColumnType("uniqueidentifier");

                    // SerializedContent is nullable unbounded text; nothing in the model
                    // constrains its format.
                    _ = b.Property<string>("SerializedContent")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid?>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("OwnerId");

                    _ = b.HasIndex("TeamId");

                    _ = b.ToTable("CredentialFragmentTemplates");
                });

            // Keys belong to a team through OwnerId, and deleting the team deletes its keys
            // through the cascade set below.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<bool>("DumpFromKeyStore")
                        .HasColumnType("bit");

                    _ = b.Property<string>("KeyStore")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("KeyStoreReference")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("KeyStoreType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("KeyType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("OwnerId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("Scope")
                        .HasColumnType("int");

                    _ = b.Property<string>("ScopeDiversifier")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    // Version is a nullable tinyint, so it accepts whole numbers from 0 to 255 or
                    // NULL; a larger value cannot be stored in it.
                    _ = b.Property<byte?>("Version")
                        .HasColumnType("tinyint");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("OwnerId");

                    _ = b.ToTable("Keys");
                });

            // Lock entries record a lock on one credential, with optional ClientId and UserId
            // strings and a CreationDate; deleting the credential cascades to its lock entries.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // ClientId and UserId are free text with no foreign key, so the database does
                    // not check that they name an existing client or user.
                    _ = b.Property<string>("ClientId")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<DateTime>("CreationDate")
                        .HasColumnType("datetime2");

                    _ = b.Property<Guid>("CredentialId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<string>("UserId")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("CredentialId");

                    _ = b.ToTable("CredentialLocks");
                });

            // Templates are owned by a team and are deleted with it. The data fields, providers,
            // dynamic fragment templates and credentials pointing back at a template are
            // registered as its collections in the last blocks.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("OwnerId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("OwnerId");

                    _ = b.ToTable("CredentialTemplates");
                });

            // Dynamic fragment templates require a CredentialTemplateId and may name a
            // DataFieldId; MatchType is an int and Required a flag. The table name is singular
            // here, unlike most tables in this model, and an owned FragmentDescription is split
            // into it as well.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid?>("DataFieldId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("MatchType")
                        .HasColumnType("int");

                    _ = b.Property<bool>("Required")
                        .HasColumnType("bit");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("CredentialTemplateId");

                    _ = b.HasIndex("DataFieldId");

                    _ = b.ToTable("DynamicFragmentTemplate");
                });

            // Conversions attached to a field link, mapped table-per-hierarchy with conversionType
            // as the discriminator column. Every conversion subtype below adds no properties of
            // its own, so all of them keep their settings in the shared Parameters string.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("FieldLinkId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Parameters")
                        .HasColumnType("nvarchar(max)");

                    // conversionType is capped at 21 characters; the longest value in use,
                    // "FieldDataConversion", has 19, so a new discriminator value must stay within
                    // 21.
                    _ = b.Property<string>("conversionType")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("FieldLinkId");

                    _ = b.ToTable("FieldDataConversions");

                    // Rows whose conversionType is "FieldDataConversion" load as the base type;
                    // each subtype block further down supplies the other values.
                    _ = b.HasDiscriminator<string>("conversionType").HasValue("FieldDataConversion");

                    _ = b.UseTphMappingStrategy();
                });

            // Production records have no foreign keys at all: TargetId and TargetType name the
            // target without a constraint, so the database neither checks that TargetId exists nor
            // removes records when the target is deleted.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionRecord", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("Action")
                        .HasColumnType("int");

                    _ = b.Property<string>("Client")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    // Message and TargetType are required and become NOT NULL columns; Client and
                    // UserId may be NULL.
                    _ = b.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("TargetId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<string>("TargetType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("UserId")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("ProductionRecords");
                });

            // Production sets have CreationDate and LastUpdate both generated on add,
            // CredentialAllocation and State stored as int, and, like fragment templates, both a
            // required OwnerId and an optional TeamId pointing at Team.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("CreationDate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2");

                    _ = b.Property<int>("CredentialAllocation")
                        .HasColumnType("int");

                    // DefaultCredentialTemplateId is nullable and its relationship below uses
                    // SetNull, so deleting the template leaves the production set in place with
                    // this column cleared.
                    _ = b.Property<Guid?>("DefaultCredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("OwnerId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("State")
                        .HasColumnType("int");

                    _ = b.Property<Guid?>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("DefaultCredentialTemplateId");

                    _ = b.HasIndex("OwnerId");

                    _ = b.HasIndex("TeamId");

                    _ = b.ToTable("ProductionSets");
                });

            // Production tokens use a string key mapped to nvarchar(450); 450 UTF-16 characters is
            // 900 bytes, which keeps the key within SQL Server's index key size. The entity maps
            // to a table named AuthTokens, not to its class name.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionToken", b =>
                {
                    _ = b.Property<string>("Id")
                        .HasColumnType("nvarchar(450)");

                    // ExpirationDate and LastUseDate are nullable, so a token can have no expiry
                    // and no recorded use.
                    _ = b.Property<DateTime?>("ExpirationDate")
                        .HasColumnType("datetime2");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<DateTime?>("LastUseDate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("ProductionSetId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("State")
                        .HasColumnType("int");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("ProductionSetId");

                    _ = b.ToTable("AuthTokens");
                });

            // Teams hold only a required Name; everything else that belongs to a team points at it
            // from the other side.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Team", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<DateTime>("LastUpdate")
                        .HasColumnType("datetime2");

                    _ = b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("Teams");
                });

            // Team members have a required Permission string and a required UserId string. UserId
            // is plain nvarchar(max) with no foreign key to AspNetUsers, so the database does not
            // check that the user exists.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.TeamMember", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<string>("Permission")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<Guid>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("TeamId");

                    _ = b.ToTable("TeamMembers");
                });

            // Application user entity mapped to the AspNetUsers table of ASP.NET Core Identity;
            // email and user name columns are limited to 256 characters.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", b =>
                {
                    _ = b.Property<string>("Id")
                        .HasColumnType("nvarchar(450)");

                    _ = b.Property<int>("AccessFailedCount")
                        .HasColumnType("int");

                    // ConcurrencyStamp is a concurrency token: EF adds its original value to the
                    // WHERE clause of each UPDATE and DELETE and throws
                    // DbUpdateConcurrencyException when no row matches.
                    _ = b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Email")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.Property<bool>("EmailConfirmed")
                        .HasColumnType("bit");

                    _ = b.Property<bool>("LockoutEnabled")
                        .HasColumnType("bit");

                    _ = b.Property<DateTimeOffset?>("LockoutEnd")
                        .HasColumnType("datetimeoffset");

                    _ = b.Property<string>("NormalizedEmail")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.Property<string>("NormalizedUserName")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.Property<string>("PasswordHash")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("PhoneNumber")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("PhoneNumberConfirmed")
                        .HasColumnType("bit");

                    _ = b.Property<string>("SecurityStamp")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("TwoFactorEnabled")
                        .HasColumnType("bit");

                    _ = b.Property<string>("UserName")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.HasKey("Id");

                    // EmailIndex is not unique, so the database allows several users with the same
                    // normalized email.
                    _ = b.HasIndex("NormalizedEmail")
                        .HasDatabaseName("EmailIndex");

                    // The filter keeps rows with a NULL NormalizedUserName out of the unique
                    // index; without it, a SQL Server unique index would accept only one NULL.
                    _ = b.HasIndex("NormalizedUserName")
                        .IsUnique()
                        .HasDatabaseName("UserNameIndex")
                        .HasFilter("[NormalizedUserName] IS NOT NULL");

                    // Passing null as the schema leaves the table in the connection's default
                    // schema.
                    _ = b.ToTable("AspNetUsers", (string)null);
                });

            // Table where ASP.NET Core Data Protection keeps its key ring, one XML document per
            // key, with an integer identity key.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // The database fills this identity column on insert, by default counting up
                    // from 1 in steps of 1.
                    _ = SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    _ = b.Property<string>("FriendlyName")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Xml")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("Id");

                    _ = b.ToTable("DataProtectionKeys");
                });

            // Identity roles with a string key; NormalizedName gets a unique index filtered the
            // same way as user names, so only non-NULL names must be distinct.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    _ = b.Property<string>("Id")
                        .HasColumnType("nvarchar(450)");

                    _ = b.Property<string>("ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Name")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.Property<string>("NormalizedName")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("RoleNameIndex")
                        .HasFilter("[NormalizedName] IS NOT NULL");

                    _ = b.ToTable("AspNetRoles", (string)null);
                });

            // Role claims use an integer identity key and a required RoleId; the relationship
            // block below deletes them with their role.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    _ = SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    _ = b.Property<string>("ClaimType")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("ClaimValue")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("RoleId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("RoleId");

                    _ = b.ToTable("AspNetRoleClaims", (string)null);
                });

            // User claims mirror role claims, keyed by an identity integer and tied to a user
            // through a required UserId.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    _ = SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    _ = b.Property<string>("ClaimType")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("ClaimValue")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    _ = b.HasKey("Id");

                    _ = b.HasIndex("UserId");

                    _ = b.ToTable("AspNetUserClaims", (string)null);
                });

            // External logins are keyed by provider and provider key together, each capped at 128
            // characters, so one external account maps to at most one user row.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    _ = b.Property<string>("LoginProvider")
                        .HasMaxLength(128)
                        .HasColumnType("nvarchar(128)");

                    _ = b.Property<string>("ProviderKey")
                        .HasMaxLength(128)
                        .HasColumnType("nvarchar(128)");

                    _ = b.Property<string>("ProviderDisplayName")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    _ = b.HasKey("LoginProvider", "ProviderKey");

                    _ = b.HasIndex("UserId");

                    _ = b.ToTable("AspNetUserLogins", (string)null);
                });

            // User-role pairs use a composite key, so a user holds a role at most once; the
            // separate RoleId index serves lookups from the role side.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    _ = b.Property<string>("UserId")
                        .HasColumnType("nvarchar(450)");

                    _ = b.Property<string>("RoleId")
                        .HasColumnType("nvarchar(450)");

                    _ = b.HasKey("UserId", "RoleId");

                    _ = b.HasIndex("RoleId");

                    _ = b.ToTable("AspNetUserRoles", (string)null);
                });

            // User tokens are keyed by user, login provider and name together, allowing one value
            // per combination.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    _ = b.Property<string>("UserId")
                        .HasColumnType("nvarchar(450)");

                    _ = b.Property<string>("LoginProvider")
                        .HasMaxLength(128)
                        .HasColumnType("nvarchar(128)");

                    _ = b.Property<string>("Name")
                        .HasMaxLength(128)
                        .HasColumnType("nvarchar(128)");

                    _ = b.Property<string>("Value")
                        .HasColumnType("nvarchar(max)");

                    _ = b.HasKey("UserId", "LoginProvider", "Name");

                    _ = b.ToTable("AspNetUserTokens", (string)null);
                });

            // Credential is stored in the CredentialBase table as the derived type of the
            // hierarchy; its properties below, Initialized among them, are columns of that table
            // and are empty on rows whose discriminator is "CredentialBase".
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialBase");

                    _ = b.Property<Guid?>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    // Initialized is the property whose column this migration adds; it is a
                    // non-nullable bool in the model while the column allows NULL, as required by
                    // the shared table.
                    _ = b.Property<bool>("Initialized")
                        .HasColumnType("bit");

                    _ = b.Property<bool>("Locked")
                        .HasColumnType("bit");

                    // OwnerId is a Guid, not nullable in the model, yet in the shared table it too
                    // must accept NULL for base-type rows.
                    _ = b.Property<Guid>("OwnerId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<int>("State")
                        .HasColumnType("int");

                    _ = b.Property<Guid?>("TeamId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasIndex("CredentialTemplateId");

                    _ = b.HasIndex("OwnerId");

                    _ = b.HasIndex("TeamId");

                    // Credential rows are written with "Credential" in the Discriminator column.
                    _ = b.HasDiscriminator().HasValue("Credential");
                });

            // Console provider columns live in ConsoleDataProviders, keyed by the same Id as the
            // base provider row; Parameters is a bigint, as on several other provider types.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<string>("Application")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Arguments")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("HandleReturnCode")
                        .HasColumnType("bit");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.ToTable("ConsoleDataProviders", (string)null);
                });

            // The credential reference provider adds no columns, yet still gets a table holding
            // only Id, because under table-per-type the presence of a row here is what marks a
            // provider as this subtype.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.ToTable("CredentialReferenceDataProviders", (string)null);
                });

            // The crypto provider may point at a key through the nullable, indexed KeyId; its
            // owned CryptoProperties are split into this same table by the relationship block
            // below.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<Guid?>("KeyId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.HasIndex("KeyId");

                    _ = b.ToTable("CryptoDataProviders", (string)null);
                });

            // Database providers keep LatestIndex and the nullable AlwaysRecord as decimal(20,0):
            // whole numbers of up to twenty digits, so a value such as 18446744073709551615 still
            // fits.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<decimal?>("AlwaysRecord")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<string>("ConnectionString")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<int>("Driver")
                        .HasColumnType("int");

                    _ = b.Property<int>("ExecutionType")
                        .HasColumnType("int");

                    _ = b.Property<bool>("FailIfNoDataRetrieved")
                        .HasColumnType("bit");

                    _ = b.Property<decimal>("LatestIndex")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.Property<string>("Query")
                        .HasColumnType("nvarchar(max)");

                    _ = b.ToTable("DatabaseDataProviders", (string)null);
                });

            // Format1 and Format2 are required and become NOT NULL columns; UseUTC and
            // AddDaysOfYear are plain flags.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<bool>("AddDaysOfYear")
                        .HasColumnType("bit");

                    _ = b.Property<string>("Format1")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Format2")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("UseUTC")
                        .HasColumnType("bit");

                    _ = b.ToTable("DateTimeDataProviders", (string)null);
                });

            // Excel providers store AlwaysRecord as a nullable int, unlike the decimal(20,0) used
            // for the database provider, while LatestIndex here is again decimal(20,0).
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<int?>("AlwaysRecord")
                        .HasColumnType("int");

                    _ = b.Property<bool>("FailIfNoDataRetrieved")
                        .HasColumnType("bit");

                    _ = b.Property<string>("File")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("IsFirstRowAsColumnNames")
                        .HasColumnType("bit");

                    _ = b.Property<decimal>("LatestIndex")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.Property<string>("RowFilter")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Worksheet")
                        .HasColumnType("nvarchar(max)");

                    _ = b.ToTable("ExcelDataProviders", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<string>("File")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.Property<bool>("ReadAsText")
                        .HasColumnType("bit");

                    _ = b.ToTable("FileDataProviders", (string)null);
                });

            // LDAP providers require DistinguishedName, Filter, ReadAttributes, Server and
            // WriteAttributes, so these columns are NOT NULL; LatestIndex and AlwaysRecord are int
            // here.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<int?>("AlwaysRecord")
                        .HasColumnType("int");

                    _ = b.Property<string>("CredentialDomain")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("CredentialPassword")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("CredentialUser")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("DistinguishedName")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("FailIfNoDataRetrieved")
                        .HasColumnType("bit");

                    _ = b.Property<string>("Filter")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<int>("LatestIndex")
                        .HasColumnType("int");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.Property<int>("Port")
                        .HasColumnType("int");

                    _ = b.Property<string>("ReadAttributes")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("Server")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("WriteAttributes")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.ToTable("LdapDataProviders", (string)null);
                });

            // Random providers keep their Start and Stop bounds as decimal(20,0) and an
            // AllowDuplicate flag.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<bool>("AllowDuplicate")
                        .HasColumnType("bit");

                    _ = b.Property<decimal>("Start")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<decimal>("Stop")
                        .HasColumnType("decimal(20,0)");

                    _ = b.ToTable("RandomDataProviders", (string)null);
                });

            // REST providers require HttpMethod; Uri and HttpContent may be NULL.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<bool>("HandleHttpCode")
                        .HasColumnType("bit");

                    _ = b.Property<string>("HttpContent")
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<string>("HttpMethod")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    _ = b.Property<bool>("IgnoreInvalidSsl")
                        .HasColumnType("bit");

                    _ = b.Property<long>("Parameters")
                        .HasColumnType("bigint");

                    _ = b.Property<string>("Uri")
                        .HasColumnType("nvarchar(max)");

                    _ = b.ToTable("RestApiDataProviders", (string)null);
                });

            // Sequential providers keep Start, Stop and LatestIndex as decimal(20,0), while Step
            // is a bigint; LatestDate and ResetStrategy are stored alongside.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<DateTime>("LatestDate")
                        .HasColumnType("datetime2");

                    _ = b.Property<decimal>("LatestIndex")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<int>("ResetStrategy")
                        .HasColumnType("int");

                    _ = b.Property<decimal>("Start")
                        .HasColumnType("decimal(20,0)");

                    _ = b.Property<long>("Step")
                        .HasColumnType("bigint");

                    _ = b.Property<decimal>("Stop")
                        .HasColumnType("decimal(20,0)");

                    _ = b.ToTable("SequentialDataProviders", (string)null);
                });

            // Tracker subtypes come from the Server.DataProviders namespace, unlike the providers;
            // like the providers, each gets its own table keyed by the base tracker's Id, even
            // when it adds no columns.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("ConsoleDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("CredentialReferenceDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("CryptoDataProviderTrackers", (string)null);
                });

            // The database tracker's Index is decimal(20,0), the same column type as LatestIndex
            // on the database provider.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.Property<decimal>("Index")
                        .HasColumnType("decimal(20,0)");

                    _ = b.ToTable("DatabaseDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("DateTimeDataProviderTrackers", (string)null);
                });

            // The Excel tracker's Index is an int column.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.Property<int>("Index")
                        .HasColumnType("int");

                    _ = b.ToTable("ExcelDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("FileDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.Property<int>("Index")
                        .HasColumnType("int");

                    _ = b.ToTable("LdapDataProviderTrackers", (string)null);
                });

            // GeneratedNumber is nullable decimal(20,0), so a random tracker can exist before any
            // number is recorded.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.Property<decimal?>("GeneratedNumber")
                        .HasColumnType("decimal(20,0)");

                    _ = b.ToTable("RandomDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable("RestApiDataProviderTrackers", (string)null);
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.Property<decimal>("Index")
                        .HasColumnType("decimal(20,0)");

                    _ = b.ToTable("SequentialDataProviderTrackers", (string)null);
                });

            // Conversion subtypes only set discriminator values; these exact strings are what the
            // conversionType column stores, so renaming one leaves existing rows holding the old
            // value, which then matches no type.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64DecodeDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("base64decode");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64EncodeDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("base64encode");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ConcatDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("concat");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.DecimalAdditionDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("decimalAddition");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.EqualsDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("equals");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToNumberDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("hexStringToNumber");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToStringDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("hexstrtostr");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.InverseHexStringDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("inverseHexString");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.NumberToHexStringDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("numberToHex");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadLeftDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("padLeft");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadRightDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("padRight");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.StringToHexStringDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("strtohexstr");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.SubStringDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("subString");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToLowerDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("toLower");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToUpperDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("toUpper");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.TruncateRightDataConversion", b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    _ = b.HasDiscriminator().HasValue("truncateRight");
                });

            // From here on, blocks add relationships. Both foreign keys of the join table cascade,
            // so deleting either template removes its link rows but leaves the other side
            // untouched.
            _ = modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", null)
                        .WithMany()
                        .HasForeignKey("CredentialTemplateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", null)
                        .WithMany()
                        .HasForeignKey("FragmentTemplatesId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a credential or a production set removes its pairing rows in
            // CredentialProductionSet; neither side deletes the other.
            _ = modelBuilder.Entity("CredentialProductionSet", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", null)
                        .WithMany()
                        .HasForeignKey("CredentialsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", null)
                        .WithMany()
                        .HasForeignKey("ProductionSetsId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The template link is optional but cascades: deleting a template deletes its data
            // fields, while fields with a NULL CredentialTemplateId are unaffected.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany("DataFields")
                        .HasForeignKey("CredentialTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);

                    _ = b.Navigation("CredentialTemplate");
                });

            // A link requires its data field and is deleted with it; the provider side is optional
            // and sets no delete rule.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                        .WithMany("FieldLinks")
                        .HasForeignKey("DataFieldId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // With no delete rule on this optional relationship, EF's default for optional
                    // relationships applies, which does not cascade in the database.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", "DataProvider")
                        .WithMany("FieldLinks")
                        .HasForeignKey("DataProviderId");

                    _ = b.Navigation("DataField");

                    _ = b.Navigation("DataProvider");
                });

            // Deleting a template cascades to its data providers and, through the table-per-type
            // links further down, to their subtype rows.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany("DataProviders")
                        .HasForeignKey("CredentialTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);

                    _ = b.Navigation("CredentialTemplate");
                });

            // Both relationships are required and cascade, so a tracker is removed by deleting
            // either its credential or its provider.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany("DataTrackers")
                        .HasForeignKey("CredentialId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", "DataProvider")
                        .WithMany("DataTrackers")
                        .HasForeignKey("DataProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Credential");

                    _ = b.Navigation("DataProvider");
                });

            // Values cascade from their credential, declared against CredentialBase, and from
            // their data field, so deleting a data field removes its values across all
            // credentials.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", "Credential")
                        .WithMany("Data")
                        .HasForeignKey("CredentialId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                        .WithMany()
                        .HasForeignKey("DataFieldId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Credential");

                    _ = b.Navigation("DataField");
                });

            // Fragments are required to have a credential and are deleted with it; the fragment
            // template reference is optional and sets no delete rule.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragment", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany("Fragments")
                        .HasForeignKey("CredentialId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", "FragmentTemplate")
                        .WithMany()
                        .HasForeignKey("FragmentTemplateId");

                    // FragmentDescription is an owned type split into the CredentialFragments
                    // table; its key CredentialFragmentId maps onto the owner's Id, so a
                    // description shares the fragment's row rather than having one of its own.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            _ = b1.Property<Guid>("CredentialFragmentId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<string>("SubType")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            _ = b1.HasKey("CredentialFragmentId");

                            _ = b1.ToTable("CredentialFragments");

                            _ = b1.WithOwner()
                                .HasForeignKey("CredentialFragmentId");
                        });

                    _ = b.Navigation("Credential");

                    // Marking the owned navigation required makes its Type column NOT NULL in the
                    // shared table.
                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();

                    _ = b.Navigation("FragmentTemplate");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", b =>
                {
                    // Owner uses NoAction, so the database refuses to delete a team while any
                    // fragment template still names it as owner; those templates must be removed
                    // or reassigned first.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    // The second, optional team reference fills Team.FragmentTemplates and is
                    // separate from the owner reference above.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany("FragmentTemplates")
                        .HasForeignKey("TeamId");

                    // Fragment templates carry their own FragmentDescription, split into
                    // CredentialFragmentTemplates the same way as for fragments.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            _ = b1.Property<Guid>("CredentialFragmentTemplateId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<string>("SubType")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            _ = b1.HasKey("CredentialFragmentTemplateId");

                            _ = b1.ToTable("CredentialFragmentTemplates");

                            _ = b1.WithOwner()
                                .HasForeignKey("CredentialFragmentTemplateId");
                        });

                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            // Keys cascade with their owning team; a crypto provider pointing at a deleted key is
            // covered by its own optional relationship further down, which sets no delete rule.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany("Keys")
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            // Lock entries are required to have a credential and are deleted with it.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany("LockEntries")
                        .HasForeignKey("CredentialId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Credential");
                });

            // Deleting a team cascades to its templates and on to their data fields, providers and
            // dynamic fragment templates; credentials are outside this chain, because their link
            // to the template sets no delete rule.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany("CredentialTemplates")
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            // Dynamic fragment templates are deleted with their credential template; the data
            // field reference is optional and sets no delete rule.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany("DynamicFragmentTemplates")
                        .HasForeignKey("CredentialTemplateId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                        .WithMany()
                        .HasForeignKey("DataFieldId");

                    // A third FragmentDescription, split into the DynamicFragmentTemplate table
                    // and keyed by that table's Id.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            _ = b1.Property<Guid>("DynamicFragmentTemplateId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<string>("SubType")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            _ = b1.HasKey("DynamicFragmentTemplateId");

                            _ = b1.ToTable("DynamicFragmentTemplate");

                            _ = b1.WithOwner()
                                .HasForeignKey("DynamicFragmentTemplateId");
                        });

                    _ = b.Navigation("CredentialTemplate");

                    _ = b.Navigation("DataField");

                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();
                });

            // Conversions cascade from their field link, completing the chain template, field,
            // link, conversion: deleting a template removes all four levels.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", "FieldLink")
                        .WithMany("DataConversions")
                        .HasForeignKey("FieldLinkId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("FieldLink");
                });

            // SetNull clears DefaultCredentialTemplateId when the template is deleted, leaving the
            // production set in place.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "DefaultCredentialTemplate")
                        .WithMany()
                        .HasForeignKey("DefaultCredentialTemplateId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Owner uses NoAction, so the database rejects deleting a team that still owns
                    // production sets.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany("ProductionSets")
                        .HasForeignKey("TeamId");

                    _ = b.Navigation("DefaultCredentialTemplate");

                    _ = b.Navigation("Owner");
                });

            // Tokens are deleted together with their production set.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionToken", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", "ProductionSet")
                        .WithMany("ProductionTokens")
                        .HasForeignKey("ProductionSetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("ProductionSet");
                });

            // Team members are deleted together with their team.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.TeamMember", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Team")
                        .WithMany("TeamMembers")
                        .HasForeignKey("TeamId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.Navigation("Team");
                });

            // Identity role claims are deleted with their role.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
                {
                    _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Identity claims, logins, roles and tokens below all cascade from the user, so
            // deleting a user removes its related Identity rows.
            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                        .WithMany()
                        .HasForeignKey("RoleId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                        .WithMany()
                        .HasForeignKey("UserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The template reference on Credential is optional and sets no delete rule, so
            // deleting a template does not cascade to its credentials.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany("Credentials")
                        .HasForeignKey("CredentialTemplateId");

                    // Owner uses NoAction, so a team that still owns credentials cannot be deleted
                    // at the database level.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey("OwnerId")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    // TeamId is the optional link behind Team.Credentials, separate from the owner
                    // reference above.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany("Credentials")
                        .HasForeignKey("TeamId");

                    _ = b.Navigation("CredentialTemplate");

                    _ = b.Navigation("Owner");
                });

            // Each table-per-type subtype gets a one-to-one link from its Id to the base provider
            // row, cascading, so deleting the base row removes the matching subtype row.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The key is optional for a crypto provider; this relationship sets no delete
                    // rule.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId");

                    // CryptoProperties is owned and stored in CryptoDataProviders; CipherMode and
                    // PaddingMode are nullable ints, Operation is a required int, and
                    // HashAlgorithm is nullable text.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.CryptoProperties", "Crypto", b1 =>
                        {
                            _ = b1.Property<Guid>("CryptoDataProviderId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<int?>("CipherMode")
                                .HasColumnType("int");

                            _ = b1.Property<string>("HashAlgorithm")
                                .HasColumnType("nvarchar(max)");

                            _ = b1.Property<int>("Operation")
                                .HasColumnType("int");

                            _ = b1.Property<int?>("PaddingMode")
                                .HasColumnType("int");

                            _ = b1.HasKey("CryptoDataProviderId");

                            _ = b1.ToTable("CryptoDataProviders");

                            _ = b1.WithOwner()
                                .HasForeignKey("CryptoDataProviderId");
                        });

                    // Required owned navigation: Operation and the other columns of
                    // CryptoProperties are present for every crypto provider row.
                    _ = b.Navigation("Crypto")
                        .IsRequired();

                    _ = b.Navigation("Key");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The tracker subtypes link to the base tracker row the same way the provider subtypes
            // do, so deleting a base tracker removes its subtype row.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", b =>
                {
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", "Id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Last come the collection sides of relationships already declared; naming them here
            // ties properties such as Data and FieldLinks to those relationships.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", b =>
                {
                    _ = b.Navigation("Data");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
                {
                    _ = b.Navigation("FieldLinks");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
                {
                    _ = b.Navigation("DataConversions");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
                {
                    _ = b.Navigation("DataTrackers");

                    _ = b.Navigation("FieldLinks");
                });

            // A template's four collections each come from a relationship above; only Credentials
            // has no delete cascade from the template.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
                {
                    _ = b.Navigation("Credentials");

                    _ = b.Navigation("DataFields");

                    _ = b.Navigation("DataProviders");

                    _ = b.Navigation("DynamicFragmentTemplates");
                });

            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
                {
                    _ = b.Navigation("ProductionTokens");
                });

            // Of Team's six collections, Credentials, FragmentTemplates and ProductionSets go
            // through the optional TeamId; CredentialTemplates and Keys go through OwnerId, and
            // TeamMembers through the member's own TeamId.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Team", b =>
                {
                    _ = b.Navigation("CredentialTemplates");

                    _ = b.Navigation("Credentials");

                    _ = b.Navigation("FragmentTemplates");

                    _ = b.Navigation("Keys");

                    _ = b.Navigation("ProductionSets");

                    _ = b.Navigation("TeamMembers");
                });

            // All three Credential collections come from cascading relationships, so deleting a
            // credential also removes its trackers, fragments and lock entries, as well as the
            // values reached through CredentialBase.Data.
            _ = modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
                {
                    _ = b.Navigation("DataTrackers");

                    _ = b.Navigation("Fragments");

                    _ = b.Navigation("LockEntries");
                });
#pragma warning restore 612, 618
        }
    }
}
