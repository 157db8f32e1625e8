/*
 * Adds a required bit column DumpFromKeyStore to the Keys table and records the full EF Core model
 * that results, so the database can move between the states before and after this step. Up adds
 * the column with a default of false, and Down drops it again. BuildTargetModel rebuilds every
 * entity, table, key, index, inheritance mapping and relationship by name through ModelBuilder,
 * describing the model this migration ends in. The three methods share no state. The only tie
 * between them is that the column Up adds matches the DumpFromKeyStore property declared on the
 * CredentialKey entity in the target model.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
using System;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace Mitevan.CredentialProvisioning.Server.Migrations;
/// <summary>
/// The DbContext attribute binds this step to CredentialProvisioningContext. The Migration
/// attribute's id is the string EF Core writes to the migrations history table and uses to order
/// migrations. Changing the id would make a database that already ran this step treat it as new and
/// try to add the column a second time.
/// </summary>
[DbContext(typeof(CredentialProvisioningContext))]
[Migration("20240616092654_DumpKeyFromKeyStore")]
public class DumpKeyFromKeyStore : Migration
{
    /// <summary>
    /// The column is non-nullable, so SQL Server needs a value for rows that already exist. The
    /// default of false fills every existing key row, which means the flag starts off for all keys
    /// present when the migration runs. New rows inserted without a value also get false from the
    /// database default.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // "bit" is SQL Server's boolean type. Matching it with bool here and with Property<bool>
        // in the target model lets the column round-trip without a converter. Renaming the column
        // means changing both this call and the name in Down, or rolling back would target a
        // column that does not exist.
        migrationBuilder.AddColumn<bool>(
            name: "DumpFromKeyStore",
            table: "Keys",
            type: "bit",
            nullable: false,
            defaultValue: false);
    }

    /// <summary>
    /// Rolling back removes the column together with every stored flag value. If Up is applied
    /// again afterwards, each key gets false once more, so any flag set before the rollback cannot
    /// be recovered.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(
            name: "DumpFromKeyStore",
            table: "Keys");
    }

    /// <summary>
    /// Describes the whole model as it stands once this migration is applied, not just the Keys
    /// change. Entities are named by string, so the model is built from names alone and does not
    /// bind to the current CLR classes; later edits to those classes do not alter it. The body
    /// first declares the entities, then their relationships, then the remaining principal-side
    /// navigations. Warnings 612 and 618 (use of obsolete members) are silenced around it.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // MaxIdentifierLength 128 is SQL Server's limit on identifier length. EF Core shortens any
        // name it builds for keys, indexes or constraints that would run past 128 characters.
        modelBuilder
            .HasAnnotation("ProductVersion", "8.0.4")
            .HasAnnotation("Relational:MaxIdentifierLength", 128);

        // Makes SQL Server IDENTITY the default way to generate integer keys. In this model that
        // applies to the int Id keys of DataProtectionKey and the two Identity claim tables; Guid
        // and string keys are not affected.
        SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

        // Join table for the many-to-many link between credential templates and fragment
        // templates. It has only the two foreign key columns and no Id of its own, so one template
        // pair can be linked at most once.
        modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
        {
            _ = b.Property<Guid>("CredentialTemplateId")
                .HasColumnType("uniqueidentifier");

            _ = b.Property<Guid>("FragmentTemplatesId")
                .HasColumnType("uniqueidentifier");

            // The composite primary key leads with CredentialTemplateId, so lookups from the
            // template side already use the key's index. A separate index is therefore needed only
            // on FragmentTemplatesId, for lookups from the fragment-template side.
            _ = b.HasKey("CredentialTemplateId", "FragmentTemplatesId");

            _ = b.HasIndex("FragmentTemplatesId");

            _ = b.ToTable("CredentialFragmentTemplateCredentialTemplate");
        });

        // Join table for the many-to-many link between credentials and production sets. It follows
        // the same shape as the table above: a composite key over both foreign keys, plus an extra
        // index on the second column. A credential can belong to several production sets, but only
        // once to each.
        modelBuilder.Entity("CredentialProductionSet", b =>
        {
            _ = b.Property<Guid>("CredentialsId")
                .HasColumnType("uniqueidentifier");

            _ = b.Property<Guid>("ProductionSetsId")
                .HasColumnType("uniqueidentifier");

            _ = b.HasKey("CredentialsId", "ProductionSetsId");

            _ = b.HasIndex("ProductionSetsId");

            _ = b.ToTable("CredentialProductionSet");
        });

        // Root of a table-per-hierarchy mapping. CredentialBase and its subtype Credential share
        // the single CredentialBase table, and the Discriminator column records which type each
        // row holds.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", b =>
        {
            // A Guid key marked ValueGeneratedOnAdd gets its value from EF Core when the entity is
            // added, so code does not have to assign Id before saving. This holds for every Guid
            // Id declared this way in the model.
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

            // CreationDate is flagged as generated on add. EF Core therefore expects a generator
            // to supply it on insert and reads the value back, rather than treating a default
            // DateTime as ordinary input. LastUpdate on the next lines has no such flag, so
            // callers must set it themselves.
            _ = b.Property<DateTime>("CreationDate")
                .ValueGeneratedOnAdd()
                .HasColumnType("datetime2");

            // The discriminator is capped at 21 characters. Any new subtype must use a
            // discriminator value that fits, or inserts of that type fail at the column length
            // limit.
            _ = b.Property<string>("Discriminator")
                .IsRequired()
                .HasMaxLength(21)
                .HasColumnType("nvarchar(21)");

            _ = b.Property<DateTime>("LastUpdate")
                .HasColumnType("datetime2");

            _ = b.Property<string>("Name")
                .IsRequired()
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("Signature")
                .HasColumnType("nvarchar(max)");

            _ = b.HasKey("Id");

            _ = b.ToTable("CredentialBase");

            // Base-type rows store "CredentialBase" in the discriminator; the Credential subtype
            // near the end stores "Credential". Rows whose discriminator matches neither value
            // cannot be materialized as either type.
            _ = b.HasDiscriminator<string>("Discriminator").HasValue("CredentialBase");

            _ = b.UseTphMappingStrategy();
        });

        // A data field links to an optional credential template through a nullable
        // CredentialTemplateId. The index on that column serves queries that load all fields of
        // one template.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
        {
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

            _ = b.Property<bool>("AllowUpdateByClient")
                .HasColumnType("bit");

            _ = b.Property<Guid?>("CredentialTemplateId")
                .HasColumnType("uniqueidentifier");

            // DataType is kept as a plain int column. The database places no check on its range,
            // so the meaning of each number is fixed only by the code that reads it.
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

            _ = b.HasKey("Id");

            _ = b.HasIndex("CredentialTemplateId");

            _ = b.ToTable("CredentialDataFields");
        });

        // A field link always points to a data field (DataFieldId is non-nullable), but its data
        // provider is optional. Both foreign keys are indexed, so loading links from either side
        // avoids a table scan.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
        {
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

            _ = b.Property<Guid>("DataFieldId")
                .HasColumnType("uniqueidentifier");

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

        // Root of a table-per-type hierarchy. Columns shared by all data providers live in
        // CredentialDataProviders, and each subtype adds its own table keyed by the same Id.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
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

            // Unlike most LastUpdate columns in this model, this one is marked as generated on
            // add. On insert EF Core reads its value back instead of taking the value held on the
            // entity.
            _ = b.Property<DateTime>("LastUpdate")
                .ValueGeneratedOnAdd()
                .HasColumnType("datetime2");

            _ = b.Property<string>("Name")
                .IsRequired()
                .HasColumnType("nvarchar(max)");

            // Priority is a plain int with no index. Any ordering of providers by priority happens
            // in queries, not in the schema.
            _ = b.Property<int>("Priority")
                .HasColumnType("int");

            _ = b.HasKey("Id");

            _ = b.HasIndex("CredentialTemplateId");

            _ = b.ToTable("CredentialDataProviders");

            // TPT means loading a provider joins the base table with its subtype table. Removing a
            // subtype's mapping would leave its rows in the base table with no matching subtype
            // row.
            _ = b.UseTptMappingStrategy();
        });

        // Trackers link one credential to one data provider. Both foreign key indexes are
        // non-unique, so the schema allows several trackers for the same credential and provider
        // pair.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", b =>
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

            _ = b.ToTable("CredentialDataProviderTrackers");

            // Trackers also use table-per-type: each tracker subtype keeps its extra columns, such
            // as Index or GeneratedNumber, in its own table keyed by the base Id.
            _ = b.UseTptMappingStrategy();
        });

        // A data value holds one field's value for one credential. CredentialId and DataFieldId
        // are both required, and neither index is unique, so the database does not stop two values
        // for the same field on the same credential.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue", b =>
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

            _ = b.Property<string>("Value")
                .HasColumnType("nvarchar(max)");

            _ = b.HasKey("Id");

            _ = b.HasIndex("CredentialId");

            _ = b.HasIndex("DataFieldId");

            _ = b.ToTable("CredentialDataValues");
        });

        // A fragment always belongs to a credential but may have no fragment template. Its
        // descriptive part, FragmentDescription, is an owned type configured in the relationships
        // section below and stored in this same table.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragment", b =>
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

        // A fragment template carries two team references. OwnerId is required; TeamId is optional
        // and is the column behind Team's FragmentTemplates collection. Both columns are indexed.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", b =>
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

            _ = b.Property<string>("SerializedContent")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<Guid?>("TeamId")
                .HasColumnType("uniqueidentifier");

            _ = b.HasKey("Id");

            _ = b.HasIndex("OwnerId");

            _ = b.HasIndex("TeamId");

            _ = b.ToTable("CredentialFragmentTemplates");
        });

        // CredentialKey maps to the Keys table, the table Up alters. Its Owner relationship to a
        // team is required and is configured further down.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", b =>
        {
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

            // This property matches the column Up creates. A non-nullable bool maps to a NOT NULL
            // bit, so every key row carries an explicit true or false.
            _ = b.Property<bool>("DumpFromKeyStore")
                .HasColumnType("bit");

            _ = b.Property<string>("KeyStore")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("KeyStoreReference")
                .HasColumnType("nvarchar(max)");

            // KeyStoreType and KeyType are required strings, while KeyStore and KeyStoreReference
            // above may be null. Inserting a key with either required value unset fails.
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

            // Version is a nullable tinyint, so it holds 0 to 255 or null. A byte value outside
            // that range cannot be represented in it.
            _ = b.Property<byte?>("Version")
                .HasColumnType("tinyint");

            _ = b.HasKey("Id");

            _ = b.HasIndex("OwnerId");

            _ = b.ToTable("Keys");
        });

        // A lock entry records which client and user hold a lock on a credential. CreationDate
        // here has no generation flag, so the caller must supply it.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry", b =>
        {
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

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

        // A credential template is owned by a required team through OwnerId. Its collections (data
        // fields, data providers, dynamic fragment templates, credentials) are configured from the
        // dependent side below.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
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

        // Unlike most tables in this model, this one is named in the singular. Queries or scripts
        // that use raw SQL must use DynamicFragmentTemplate as written.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate", b =>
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

        // Root of a table-per-hierarchy mapping for data conversions. Every conversion subtype
        // shares FieldDataConversions, and conversionType tells them apart.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion", b =>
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

            // The discriminator column allows at most 21 characters. The values shown all fit; for
            // example, the base value "FieldDataConversion" is 19 characters long.
            _ = b.Property<string>("conversionType")
                .IsRequired()
                .HasMaxLength(21)
                .HasColumnType("nvarchar(21)");

            _ = b.HasKey("Id");

            _ = b.HasIndex("FieldLinkId");

            _ = b.ToTable("FieldDataConversions");

            _ = b.HasDiscriminator<string>("conversionType").HasValue("FieldDataConversion");

            _ = b.UseTphMappingStrategy();
        });

        // A production record refers to its target only through TargetId and the required
        // TargetType string. No relationship or index is configured on them, so the database does
        // not check that TargetId names an existing row.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionRecord", b =>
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

        // A production set marks both CreationDate and LastUpdate as generated on add, and its
        // Name is optional. It has three indexed foreign keys: the default template, the owning
        // team and the optional TeamId.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
        {
            _ = b.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uniqueidentifier");

            _ = b.Property<DateTime>("CreationDate")
                .ValueGeneratedOnAdd()
                .HasColumnType("datetime2");

            _ = b.Property<int>("CredentialAllocation")
                .HasColumnType("int");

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

        // The key is a string that EF Core does not generate, so each token must be given an Id
        // before it is saved. The entity is stored in a table named AuthTokens rather than after
        // the type name.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionToken", b =>
        {
            // nvarchar(450) keeps the key within SQL Server's 900-byte index key limit, since each
            // nvarchar character takes two bytes. A longer maximum would not fit in the primary
            // key index.
            _ = b.Property<string>("Id")
                .HasColumnType("nvarchar(450)");

            // ExpirationDate and LastUseDate are nullable, so a token may have no expiry and no
            // recorded use. Whatever checks these values happens in code outside the schema.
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

        // Teams hold only a name. Their links to members, keys, templates, credentials and
        // production sets are all defined from the dependent side in the relationships section.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Team", b =>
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

        // A team member pairs a team with a user and a required Permission string. UserId has no
        // relationship to AspNetUsers configured here, so the database does not check that the
        // user exists.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.TeamMember", b =>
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

        // This block and the Identity ones after it use the standard ASP.NET Core Identity shape:
        // string keys of nvarchar(450) and normalized name and email columns of 256 characters.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", b =>
        {
            _ = b.Property<string>("Id")
                .HasColumnType("nvarchar(450)");

            _ = b.Property<int>("AccessFailedCount")
                .HasColumnType("int");

            // As a concurrency token, ConcurrencyStamp's original value is included in the WHERE
            // clause of updates. If another save changed it first, no row matches and EF Core
            // raises a concurrency exception instead of overwriting.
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

            // EmailIndex is not unique, so the schema itself allows two users with the same
            // normalized email.
            _ = b.HasIndex("NormalizedEmail")
                .HasDatabaseName("EmailIndex");

            // SQL Server treats NULLs as equal in a unique index. Filtering out NULL keeps
            // usernames unique while still allowing any number of rows whose NormalizedUserName is
            // null.
            _ = b.HasIndex("NormalizedUserName")
                .IsUnique()
                .HasDatabaseName("UserNameIndex")
                .HasFilter("[NormalizedUserName] IS NOT NULL");

            // A null schema puts the table in the connection's default schema rather than a named
            // one.
            _ = b.ToTable("AspNetUsers", (string)null);
        });

        // Stores ASP.NET Core Data Protection keys. Id is an int filled by an IDENTITY column, and
        // the key material sits in the Xml column.
        modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
        {
            _ = b.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("int");

            // Sets IDENTITY explicitly on this key, so SQL Server assigns Id on insert and the
            // application never supplies it.
            _ = SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

            _ = b.Property<string>("FriendlyName")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("Xml")
                .HasColumnType("nvarchar(max)");

            _ = b.HasKey("Id");

            _ = b.ToTable("DataProtectionKeys");
        });

        // Role names follow the same filtered unique index pattern as usernames: unique when
        // present, any number of NULLs allowed.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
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

        // Role claims use an identity int key and a required RoleId. The relationship to the role
        // is configured further down.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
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

        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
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

        // External logins are keyed by provider plus provider key, each capped at 128 characters
        // so the two fit together in the composite key. One external account can therefore be
        // linked to only one user.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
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

        // A user-role link is keyed by both ids, so a user holds a given role at most once. RoleId
        // gets its own index for lookups by role.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
        {
            _ = b.Property<string>("UserId")
                .HasColumnType("nvarchar(450)");

            _ = b.Property<string>("RoleId")
                .HasColumnType("nvarchar(450)");

            _ = b.HasKey("UserId", "RoleId");

            _ = b.HasIndex("RoleId");

            _ = b.ToTable("AspNetUserRoles", (string)null);
        });

        // Tokens are keyed by user, provider and name together, so each user has one value per
        // provider and token name.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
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

        // Credential is the TPH subtype of CredentialBase, so its columns are added to the
        // CredentialBase table. Rows of the base type leave them empty, which is why those columns
        // are nullable in the database even where the property type is not.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialBase");

            _ = b.Property<Guid?>("CredentialTemplateId")
                .HasColumnType("uniqueidentifier");

            _ = b.Property<bool>("Locked")
                .HasColumnType("bit");

            _ = b.Property<Guid>("OwnerId")
                .HasColumnType("uniqueidentifier");

            _ = b.Property<int>("State")
                .HasColumnType("int");

            _ = b.Property<Guid?>("TeamId")
                .HasColumnType("uniqueidentifier");

            _ = b.HasIndex("CredentialTemplateId");

            _ = b.HasIndex("OwnerId");

            _ = b.HasIndex("TeamId");

            // Rows with "Credential" in the Discriminator column load as Credential; the
            // relationships, fragments, trackers and locks below attach to this subtype, not to
            // CredentialBase.
            _ = b.HasDiscriminator().HasValue("Credential");
        });

        // Each data provider subtype from here on gets its own table via ToTable. Its Id is both
        // the primary key and a foreign key to CredentialDataProviders, as configured in the
        // relationships section.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            _ = b.Property<string>("Application")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("Arguments")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<bool>("HandleReturnCode")
                .HasColumnType("bit");

            // Parameters appears as a bigint on several provider subtypes. The schema gives it no
            // further structure, so how its bits are read is decided by the code that uses it.
            _ = b.Property<long>("Parameters")
                .HasColumnType("bigint");

            _ = b.ToTable("ConsoleDataProviders", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            _ = b.ToTable("CredentialReferenceDataProviders", (string)null);
        });

        // A crypto provider may reference a key through the nullable KeyId, which is indexed. Its
        // cipher settings live in the owned Crypto part configured below, stored in this same
        // table.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            _ = b.Property<Guid?>("KeyId")
                .HasColumnType("uniqueidentifier");

            _ = b.HasIndex("KeyId");

            _ = b.ToTable("CryptoDataProviders", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            // decimal(20,0) stores integers of up to 20 digits with no fraction, so values up to
            // 99,999,999,999,999,999,999 fit. The same type is used for LatestIndex and for the
            // Start, Stop and Index columns below.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            _ = b.Property<bool>("AddDaysOfYear")
                .HasColumnType("bit");

            // Both format strings are required, so a date-time provider cannot be saved with
            // either left null.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", b =>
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", b =>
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            // On the LDAP provider, AlwaysRecord is a nullable int and LatestIndex a plain int,
            // unlike the decimal(20,0) columns of the database provider. Values must fit in 32
            // bits here.
            _ = b.Property<int?>("AlwaysRecord")
                .HasColumnType("int");

            _ = b.Property<string>("CredentialDomain")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("CredentialPassword")
                .HasColumnType("nvarchar(max)");

            _ = b.Property<string>("CredentialUser")
                .HasColumnType("nvarchar(max)");

            // DistinguishedName, Filter, ReadAttributes, Server and WriteAttributes are all
            // required, so an LDAP provider row must have every one set before saving.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

            // A random provider keeps its range as two decimal(20,0) columns, Start and Stop, plus
            // an AllowDuplicate flag. The schema does not enforce any order between Start and
            // Stop.
            _ = b.Property<bool>("AllowDuplicate")
                .HasColumnType("bit");

            _ = b.Property<decimal>("Start")
                .HasColumnType("decimal(20,0)");

            _ = b.Property<decimal>("Stop")
                .HasColumnType("decimal(20,0)");

            _ = b.ToTable("RandomDataProviders", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", b =>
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

        // A sequential provider stores its range (Start, Stop), its increment (Step, a bigint) and
        // the last issued position (LatestIndex with LatestDate). ResetStrategy is a plain int
        // whose meaning is set by the code that reads it.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", b =>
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

        // Tracker subtypes follow the same table-per-type pattern as providers. Subtypes that add
        // no columns, like this one, still get their own table holding just the Id.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("ConsoleDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("CredentialReferenceDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("CryptoDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            // Each tracker's Index column type differs by subtype: decimal(20,0) for the database
            // and sequential trackers, int for the Excel and LDAP trackers.
            _ = b.Property<decimal>("Index")
                .HasColumnType("decimal(20,0)");

            _ = b.ToTable("DatabaseDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("DateTimeDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.Property<int>("Index")
                .HasColumnType("int");

            _ = b.ToTable("ExcelDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("FileDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.Property<int>("Index")
                .HasColumnType("int");

            _ = b.ToTable("LdapDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            // GeneratedNumber is nullable, so a random tracker row may exist before any number is
            // recorded for it.
            _ = b.Property<decimal?>("GeneratedNumber")
                .HasColumnType("decimal(20,0)");

            _ = b.ToTable("RandomDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.ToTable("RestApiDataProviderTrackers", (string)null);
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

            _ = b.Property<decimal>("Index")
                .HasColumnType("decimal(20,0)");

            _ = b.ToTable("SequentialDataProviderTrackers", (string)null);
        });

        // Each conversion subtype adds no columns and differs only in the string stored in
        // conversionType. Changing a value after rows exist would leave those rows unmatched to
        // any subtype when loaded.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64DecodeDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            // The value is stored exactly as written. Some values here use camel case and others
            // lower case, for example "base64decode" and "hexStringToNumber", so the exact
            // spelling matters.
            _ = b.HasDiscriminator().HasValue("base64decode");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64EncodeDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("base64encode");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ConcatDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("concat");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.DecimalAdditionDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("decimalAddition");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.EqualsDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("equals");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToNumberDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("hexStringToNumber");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToStringDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("hexstrtostr");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.InverseHexStringDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("inverseHexString");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.NumberToHexStringDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("numberToHex");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadLeftDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("padLeft");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadRightDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("padRight");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.StringToHexStringDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("strtohexstr");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.SubStringDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("subString");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToLowerDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("toLower");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToUpperDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("toUpper");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataConversion.TruncateRightDataConversion", b =>
        {
            _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

            _ = b.HasDiscriminator().HasValue("truncateRight");
        });

        // Relationships begin here. The join table's two foreign keys are required and use
        // Restrict, so a credential template or fragment template cannot be deleted while a join
        // row still points at it.
        modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", null)
                .WithMany()
                .HasForeignKey("CredentialTemplateId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", null)
                .WithMany()
                .HasForeignKey("FragmentTemplatesId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        // Deleting a credential or a production set fails while any join row links them. Those
        // links must be removed first.
        modelBuilder.Entity("CredentialProductionSet", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", null)
                .WithMany()
                .HasForeignKey("CredentialsId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", null)
                .WithMany()
                .HasForeignKey("ProductionSetsId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        // The template link here is optional yet set to Restrict. Deleting a template that still
        // has data fields fails instead of clearing their CredentialTemplateId.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                .WithMany("DataFields")
                .HasForeignKey("CredentialTemplateId")
                .OnDelete(DeleteBehavior.Restrict);

            _ = b.Navigation("CredentialTemplate");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                .WithMany("FieldLinks")
                .HasForeignKey("DataFieldId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // No delete behavior is given, so EF Core uses its default for an optional
            // relationship, ClientSetNull. Tracked links get DataProviderId cleared when their
            // provider is deleted, but the database itself takes no action, so untracked links
            // still block the delete.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", "DataProvider")
                .WithMany("FieldLinks")
                .HasForeignKey("DataProviderId");

            _ = b.Navigation("DataField");

            _ = b.Navigation("DataProvider");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                .WithMany("DataProviders")
                .HasForeignKey("CredentialTemplateId")
                .OnDelete(DeleteBehavior.Restrict);

            _ = b.Navigation("CredentialTemplate");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", b =>
        {
            // A tracker needs both its credential and its provider, and both relations are
            // Restrict. Trackers must be removed before either principal can be deleted.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                .WithMany("DataTrackers")
                .HasForeignKey("CredentialId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", "DataProvider")
                .WithMany("DataTrackers")
                .HasForeignKey("DataProviderId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Credential");

            _ = b.Navigation("DataProvider");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue", b =>
        {
            // Data values point at CredentialBase, not at Credential, so values can attach to rows
            // of either type in the hierarchy. The inverse collection is Data on CredentialBase.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", "Credential")
                .WithMany("Data")
                .HasForeignKey("CredentialId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // WithMany() with no name means data fields have no collection of their values.
            // Finding the values of a field takes a query on DataFieldId.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                .WithMany()
                .HasForeignKey("DataFieldId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Credential");

            _ = b.Navigation("DataField");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragment", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                .WithMany("Fragments")
                .HasForeignKey("CredentialId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", "FragmentTemplate")
                .WithMany()
                .HasForeignKey("FragmentTemplateId");

            // FragmentDescription is an owned type with no table of its own. Its columns are
            // stored in CredentialFragments, and it shares the fragment's key through
            // CredentialFragmentId.
            _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
            {
                _ = b1.Property<Guid>("CredentialFragmentId")
                    .HasColumnType("uniqueidentifier");

                _ = b1.Property<string>("SubType")
                    .HasColumnType("nvarchar(max)");

                _ = b1.Property<string>("Tags")
                    .HasColumnType("nvarchar(max)");

                // Type is required inside the description, so every fragment row must carry a Type
                // value.
                _ = b1.Property<string>("Type")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b1.HasKey("CredentialFragmentId");

                _ = b1.ToTable("CredentialFragments");

                _ = b1.WithOwner()
                    .HasForeignKey("CredentialFragmentId");
            });

            _ = b.Navigation("Credential");

            // Marking the owned navigation as required means EF Core expects every fragment to
            // have a FragmentDescription. A fragment saved without one is rejected.
            _ = b.Navigation("FragmentDescription")
                .IsRequired();

            _ = b.Navigation("FragmentTemplate");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", b =>
        {
            // Owner is required with NoAction. At the database this, like Restrict, creates a
            // foreign key with no delete action, so deleting a team that still owns fragment
            // templates fails.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                .WithMany()
                .HasForeignKey("OwnerId")
                .OnDelete(DeleteBehavior.NoAction)
                .IsRequired();

            // This second link to Team runs through TeamId and backs Team's FragmentTemplates
            // collection. That collection therefore lists templates by TeamId, not by OwnerId; a
            // template with a null TeamId will not appear in it.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                .WithMany("FragmentTemplates")
                .HasForeignKey("TeamId");

            // Fragment templates own their own copy of FragmentDescription in the
            // CredentialFragmentTemplates table, keyed by CredentialFragmentTemplateId. It is a
            // separate mapping from the one on CredentialFragment.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", b =>
        {
            // Unlike templates and credentials, keys attach Team's Keys collection to the required
            // OwnerId itself. Deleting a team that still owns keys fails under Restrict.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                .WithMany("Keys")
                .HasForeignKey("OwnerId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Owner");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                .WithMany("LockEntries")
                .HasForeignKey("CredentialId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Credential");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                .WithMany("CredentialTemplates")
                .HasForeignKey("OwnerId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Owner");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate", b =>
        {
            // A dynamic fragment template must belong to a credential template, with Restrict on
            // delete. Its data field link below is optional and uses the default behavior.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                .WithMany("DynamicFragmentTemplates")
                .HasForeignKey("CredentialTemplateId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                .WithMany()
                .HasForeignKey("DataFieldId");

            // Dynamic fragment templates also own a FragmentDescription, stored in the
            // DynamicFragmentTemplate table and keyed by DynamicFragmentTemplateId.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion", b =>
        {
            // Conversions hang off a required field link, and DataConversions is the inverse
            // collection. Deleting a field link that still has conversions fails.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", "FieldLink")
                .WithMany("DataConversions")
                .HasForeignKey("FieldLinkId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("FieldLink");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
        {
            // SetNull means deleting a credential template clears DefaultCredentialTemplateId on
            // any production set that used it, instead of blocking the delete.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "DefaultCredentialTemplate")
                .WithMany()
                .HasForeignKey("DefaultCredentialTemplateId")
                .OnDelete(DeleteBehavior.SetNull);

            // Production sets follow the same pair of team links as fragment templates: a required
            // OwnerId with NoAction, plus an optional TeamId that backs Team's ProductionSets
            // collection.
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

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionToken", b =>
        {
            // A token cannot exist without its production set, and the set cannot be deleted while
            // it still has tokens.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", "ProductionSet")
                .WithMany("ProductionTokens")
                .HasForeignKey("ProductionSetId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("ProductionSet");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.TeamMember", b =>
        {
            // Team members require their team. Deleting a team with members fails until the
            // members are removed.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Team")
                .WithMany("TeamMembers")
                .HasForeignKey("TeamId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.Navigation("Team");
        });

        // The Identity relationships here all use Restrict and have no navigation. Deleting a role
        // or user that still has claims, logins, role links or tokens fails until those rows are
        // removed.
        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", b =>
        {
            _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                .WithMany()
                .HasForeignKey("RoleId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                .WithMany()
                .HasForeignKey("UserId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                .WithMany()
                .HasForeignKey("UserId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
        {
            _ = b.HasOne("Microsoft.AspNetCore.Identity.IdentityRole", null)
                .WithMany()
                .HasForeignKey("RoleId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                .WithMany()
                .HasForeignKey("UserId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser", null)
                .WithMany()
                .HasForeignKey("UserId")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
        {
            // The template link on Credential is optional and given no delete behavior, so it uses
            // ClientSetNull. The credential's Owner team is required with NoAction, and the
            // separate TeamId link backs Team's Credentials collection.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                .WithMany("Credentials")
                .HasForeignKey("CredentialTemplateId");

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                .WithMany()
                .HasForeignKey("OwnerId")
                .OnDelete(DeleteBehavior.NoAction)
                .IsRequired();

            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                .WithMany("Credentials")
                .HasForeignKey("TeamId");

            _ = b.Navigation("CredentialTemplate");

            _ = b.Navigation("Owner");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", b =>
        {
            // Each subtype row's Id is a foreign key to the base provider row, one-to-one and
            // required. Restrict means the base row cannot be deleted on its own while the subtype
            // row exists.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();

            // The key link is optional with the default behavior, so deleting a key clears KeyId
            // on tracked crypto providers. The database still blocks the delete if untracked rows
            // refer to it.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", "Key")
                .WithMany()
                .HasForeignKey("KeyId");

            // CryptoProperties is owned and stored in the CryptoDataProviders table, keyed by
            // CryptoDataProviderId. CipherMode and PaddingMode are nullable, while Operation is
            // always set.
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

            // A crypto provider must have its Crypto part; EF Core rejects saving one without it.
            _ = b.Navigation("Crypto")
                .IsRequired();

            _ = b.Navigation("Key");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", b =>
        {
            // Tracker subtypes link to the base tracker table in the same one-to-one way as
            // provider subtypes. Deleting the base tracker row is blocked while its subtype row
            // remains.
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", b =>
        {
            _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                .WithOne()
                .HasForeignKey("Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker", "Id")
                .OnDelete(DeleteBehavior.Restrict)
                .IsRequired();
        });

        // These closing blocks register the principal-side collection navigations whose
        // relationships were configured from the dependent side above, so both ends of each
        // relationship are part of the model.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", b =>
        {
            _ = b.Navigation("Data");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
        {
            _ = b.Navigation("FieldLinks");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink", b =>
        {
            _ = b.Navigation("DataConversions");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", b =>
        {
            _ = b.Navigation("DataTrackers");

            _ = b.Navigation("FieldLinks");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
        {
            _ = b.Navigation("Credentials");

            _ = b.Navigation("DataFields");

            _ = b.Navigation("DataProviders");

            _ = b.Navigation("DynamicFragmentTemplates");
        });

        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
        {
            _ = b.Navigation("ProductionTokens");
        });

        // Team exposes six collections. CredentialTemplates and Keys follow OwnerId, while
        // Credentials, FragmentTemplates and ProductionSets follow TeamId, and TeamMembers follows
        // its required TeamId.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Team", b =>
        {
            _ = b.Navigation("CredentialTemplates");

            _ = b.Navigation("Credentials");

            _ = b.Navigation("FragmentTemplates");

            _ = b.Navigation("Keys");

            _ = b.Navigation("ProductionSets");

            _ = b.Navigation("TeamMembers");
        });

        // Credential's collections of trackers, fragments and lock entries belong to the TPH
        // subtype, so they are available only on rows loaded as Credential.
        modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Credential", b =>
        {
            _ = b.Navigation("DataTrackers");

            _ = b.Navigation("Fragments");

            _ = b.Navigation("LockEntries");
        });
#pragma warning restore 612, 618
    }
}
