/*
 * Adds a nullable Preview column to the CredentialFragmentTemplates table and records the entity
 * model that CredentialProvisioningContext maps once that column exists. Up creates the column,
 * using "text" when the migration runs on SQLite and "nvarchar(max)" on any other provider. Down
 * drops the column again, so any stored previews are lost on rollback. BuildTargetModel never
 * touches the database; it rebuilds, through string-named entity types, the model EF exposes as
 * this migration's target model. It declares every entity's columns, keys and indexes first, then
 * the relationships and owned types, and last the collection navigations. The DbContext attribute
 * binds the migration to that context, and the Migration attribute's ID places it in the ordered
 * migration history.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    using System;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(Mitevan.CredentialProvisioning.Server.Data.CredentialProvisioningContext))]
    [Migration("20241101080415_AddOptionalFragmentTemplatePreview")]
    public class AddOptionalFragmentTemplatePreview : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so it can be added to a table that already holds rows;
            // existing templates get NULL and no default value is needed. IsSqlite checks the
            // provider that is running the migration. SQLite gets "text" and every other provider,
            // such as SQL Server, gets "nvarchar(max)", while the snapshot below records only the
            // nvarchar(max) form. The column name here is the literal "Preview" and does not
            // follow the nameof used in BuildTargetModel.
            migrationBuilder.AddColumn<string>(
                name:
                    "Preview",
                table:
                    "CredentialFragmentTemplates",
                type:
                    migrationBuilder.IsSqlite()
                        ? "text"
                        : "nvarchar(max)",
                nullable:
                    true);
        }

        /// <inheritdoc />
        protected override void Down(
            MigrationBuilder migrationBuilder)
        {
            // Reverses Up by removing the Preview column. Any preview text stored since Up ran is
            // discarded, and applying Up again brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name:
                    "Preview",
                table:
                    "CredentialFragmentTemplates");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            #pragma warning disable 612, 618
            // ProductVersion records which EF Core release built this model. MaxIdentifierLength
            // 128 is the SQL Server limit on table, column and index names, and EF uses it when it
            // has to shorten long generated names such as foreign key or index names.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes identity (auto-increment) columns the model-wide strategy for integer keys
            // that are generated on add. The int Id properties of DataProtectionKey and the two
            // Identity claim tables also opt in explicitly further down.
            SqlServerModelBuilderExtensions.UseIdentityColumns(
                modelBuilder);

            // Join table for the many-to-many link between CredentialTemplate and
            // CredentialFragmentTemplate. It is a shared-type entity with no CLR class of its own,
            // and its two foreign keys are configured later with the other relationships.
            modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
                {
                    // Each fluent call's result is assigned to a discard because nothing further
                    // is chained on the returned builder; the same pattern runs through the whole
                    // method.
                    _ = b.Property<Guid>("CredentialTemplateId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("FragmentTemplatesId")
                        .HasColumnType("uniqueidentifier");

                    // The composite key makes each template and fragment-template pair unique, so
                    // inserting the same pairing twice fails with a key violation. Its leading
                    // column, CredentialTemplateId, already serves lookups by template.
                    _ = b.HasKey(
                        "CredentialTemplateId",
                        "FragmentTemplatesId");

                    // Lookups from the fragment-template side can't use the composite key, because
                    // FragmentTemplatesId is its second column, so that column gets its own index.
                    _ = b.HasIndex(
                        new[]{ "FragmentTemplatesId" });

                    // A null schema keeps the table in the provider's default schema. The cast
                    // selects the ToTable overload that takes a schema argument, and every ToTable
                    // call below repeats it.
                    _ = b.ToTable(
                        "CredentialFragmentTemplateCredentialTemplate",
                        (string?)null);
                });

            // Join table for the many-to-many link between Credential and ProductionSet, built the
            // same way as the template join table above.
            modelBuilder.Entity("CredentialProductionSet", b =>
                {
                    _ = b.Property<Guid>("CredentialsId")
                        .HasColumnType("uniqueidentifier");

                    _ = b.Property<Guid>("ProductionSetsId")
                        .HasColumnType("uniqueidentifier");

                    // With this composite key a credential can sit in many production sets and a
                    // set can hold many credentials, but each pairing is stored only once.
                    _ = b.HasKey(
                        "CredentialsId",
                        "ProductionSetsId");

                    // Secondary index on the non-leading key column, so queries that start from a
                    // production set can find its credentials without scanning the join table.
                    _ = b.HasIndex(
                        new[]{ "ProductionSetsId" });

                    _ = b.ToTable(
                        "CredentialProductionSet",
                        (string?)null);
                });

            // Root of a table-per-hierarchy mapping. CredentialBase and the derived Credential
            // share the CredentialBase table, and the Discriminator column records which type each
            // row is.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialBase",
                    b =>
                {
                    // The Guid key is generated on add, so EF supplies a value when an entity is
                    // inserted with Guid.Empty. Every Guid Id in this model that carries
                    // ValueGeneratedOnAdd behaves the same way.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Because CreationDate is generated on add, EF leaves it out of the INSERT
                    // when the property still holds default(DateTime) and reads the stored value
                    // back. A value the application sets explicitly is written as given.
                    _ = b.Property<DateTime>(
                            "CreationDate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType(
                            "datetime2");

                    // Discriminator for the hierarchy, required and limited to 21 characters. The
                    // values used in this model are "CredentialBase" (14 characters) and
                    // "Credential" (10 characters), so both fit.
                    _ = b.Property<string>(
                            "Discriminator")
                        .IsRequired()
                        .HasMaxLength(
                            21)
                        .HasColumnType(
                            "nvarchar(21)");

                    // LastUpdate has no generation setting, unlike CreationDate, so whatever the
                    // application assigns is written unchanged, including default(DateTime) if
                    // nothing was set.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Name is required, so the column is NOT NULL and saving a credential whose
                    // Name is null fails.
                    _ = b.Property<string>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Signature is nullable text of unbounded length, so a credential row can be
                    // stored without one.
                    _ = b.Property<string?>(
                            "Signature")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Id alone is the primary key for the whole hierarchy, so no two rows of any
                    // type in the CredentialBase table can share an Id.
                    _ = b.HasKey(
                        "Id");

                    _ = b.ToTable(
                        "CredentialBase",
                        (string?)null);

                    // Rows for a plain CredentialBase store "CredentialBase" in Discriminator; the
                    // derived Credential's value, "Credential", is set further down.
                    _ = b.HasDiscriminator()
                        .HasValue("CredentialBase");

                    // Table-per-hierarchy is set explicitly. Properties that only Credential
                    // declares, such as OwnerId and State, become columns of this same table, and
                    // EF makes them nullable in the database so that CredentialBase rows can leave
                    // them empty, even where the CLR property is non-nullable.
                    _ = RelationalEntityTypeBuilderExtensions.UseTphMappingStrategy(b);
                });

            // Data field definitions. A field may belong to a credential template through the
            // nullable CredentialTemplateId, and CredentialDataFieldLink rows tie it to data
            // providers.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // AllowUpdateByClient maps to bit, so the stored value is 0 or 1 and an unset
                    // flag is stored as 0.
                    _ = b.Property<bool>(
                            "AllowUpdateByClient")
                        .HasColumnType(
                            "bit");

                    // Nullable foreign key, so a field can exist without a template. When it is
                    // set, deleting that template cascades to the field (see the relationship
                    // further down).
                    _ = b.Property<Guid?>(
                            "CredentialTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Only the integer is stored, so if the application changes what a given
                    // DataType number stands for, existing rows will be read with the new meaning.
                    _ = b.Property<int>(
                            "DataType")
                        .HasColumnType(
                            "int");

                    // DefaultValue is nullable text, so a field may be stored with no default
                    // value at all.
                    _ = b.Property<string?>(
                            "DefaultValue")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Plain datetime2 with no generation setting; the application's value is
                    // written as given.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Declared as string? but marked IsRequired, so the column is NOT NULL
                    // whatever the nullable annotation says; the same pattern recurs on several
                    // Name properties below.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // OverrideRendering is optional text and stays NULL when nothing is assigned.
                    _ = b.Property<string?>(
                            "OverrideRendering")
                        .HasColumnType(
                            "nvarchar(max)");

                    // The single Guid Id is the key; fields are never identified by name.
                    _ = b.HasKey(
                        "Id");

                    // Index that backs the template foreign key. It serves loading a template's
                    // DataFields collection and finding the fields to remove when a template
                    // delete cascades.
                    _ = b.HasIndex(
                        new[]{ "CredentialTemplateId" });

                    // Table name is the plural CredentialDataFields, while the entity type is
                    // singular.
                    _ = b.ToTable(
                        "CredentialDataFields",
                        (string?)null);
                });

            // Link rows connect a data field to the data provider that feeds it, hold the
            // provider-side FieldName, and own a set of FieldDataConversion rows.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink",
                    b =>
                {
                    // Guid key generated on add, as for the other entities.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Required foreign key to the data field (a non-nullable Guid); deleting the
                    // field deletes its links.
                    _ = b.Property<Guid>(
                            "DataFieldId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Nullable provider reference, so a link may exist without a provider. Its
                    // relationship further down sets no delete behavior, so EF's default for
                    // optional relationships applies and the database does not cascade.
                    _ = b.Property<Guid?>(
                            "DataProviderId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // FieldName is required, so a link cannot be saved while its FieldName is
                    // null.
                    _ = b.Property<string>(
                            "FieldName")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // LastUpdate is written exactly as the application sets it.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Single-column Guid key.
                    _ = b.HasKey(
                        "Id");

                    // The field-side foreign key gets its own index for loading
                    // CredentialDataField.FieldLinks and for cascade deletes from a field.
                    _ = b.HasIndex(
                        new[]{ "DataFieldId" });

                    // The provider-side foreign key is indexed separately so that
                    // CredentialDataProvider.FieldLinks can be loaded by key as well.
                    _ = b.HasIndex(
                        new[]{ "DataProviderId" });

                    // Links live in their own table, CredentialDataFieldLinks.
                    _ = b.ToTable(
                        "CredentialDataFieldLinks",
                        (string?)null);
                });

            // Root of a table-per-type hierarchy. The shared columns live in
            // CredentialDataProviders, and each provider kind further down adds its own table
            // keyed by the same Id.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                    b =>
                {
                    // Every provider subtype shares this Guid, so a subtype's Id is always the Id
                    // of its base row.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Optional template reference; a provider that points at a template is deleted
                    // with it (see below).
                    _ = b.Property<Guid?>(
                            "CredentialTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // ExecutionTrigger is stored as its int value, and ExecutionTriggerParameter
                    // next to it is optional text.
                    _ = b.Property<int>(
                            "ExecutionTrigger")
                        .HasColumnType(
                            "int");

                    _ = b.Property<string?>(
                            "ExecutionTriggerParameter")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Unlike most LastUpdate columns in this model, this one is generated on add,
                    // so EF leaves a default(DateTime) value out of the INSERT.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType(
                            "datetime2");

                    // string? with IsRequired, so the column is NOT NULL.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Priority has no generation setting or default, so a provider saved without
                    // setting it stores 0.
                    _ = b.Property<int>(
                            "Priority")
                        .HasColumnType(
                            "int");

                    // Key shared by the base row and its subtype row.
                    _ = b.HasKey(
                        "Id");

                    // Index on the template foreign key, used to load
                    // CredentialTemplate.DataProviders.
                    _ = b.HasIndex(
                        new[]{ "CredentialTemplateId" });

                    // The base table for all provider kinds; subtype tables are named after each
                    // kind.
                    _ = b.ToTable(
                        "CredentialDataProviders",
                        (string?)null);

                    // Table-per-type: a ConsoleDataProvider, for example, is one row here plus one
                    // row in ConsoleDataProviders with the same Id, and EF joins the two tables to
                    // load it. Deleting the base row cascades to the subtype row through the
                    // one-to-one keys declared further down.
                    _ = b.UseTptMappingStrategy();
                });

            // Each base tracker row ties one credential to one data provider. Derived tracker
            // types add their own tables, and some of those hold an Index or GeneratedNumber
            // column.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", b =>
                {
                    // Guid key generated on add, shared with the derived tracker row.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Both foreign keys are required. No unique index covers the pair, so the
                    // schema permits several trackers for the same credential and provider.
                    _ = b.Property<Guid>(
                            "CredentialId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Required provider reference; deleting the provider deletes its trackers.
                    _ = b.Property<Guid>(
                            "DataProviderId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Id is the key, not the credential and provider pair.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading Credential.DataTrackers and for cascades from a
                    // credential.
                    _ = b.HasIndex(
                        new[]{ "CredentialId" });

                    // Index for loading CredentialDataProvider.DataTrackers and for cascades from
                    // a provider.
                    _ = b.HasIndex(
                        new[]{ "DataProviderId" });

                    // Base table for the tracker hierarchy.
                    _ = b.ToTable(
                        "CredentialDataProviderTrackers",
                        (string?)null);

                    // Table-per-type, as for the providers: each derived tracker table holds only
                    // its extra columns plus the shared Id.
                    _ = b.UseTptMappingStrategy();
                });

            // Stored value of one data field for one credential.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue",
                    b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // This key points into the CredentialBase table rather than at Credential
                    // alone, so values can belong to any row of the credential hierarchy.
                    _ = b.Property<Guid>(
                            "CredentialId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Required field reference; deleting the field deletes every value stored for
                    // it.
                    _ = b.Property<Guid>(
                            "DataFieldId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Written as set by the application, with no generation.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Nullable, so a value row can exist with no content.
                    _ = b.Property<string?>(
                            "Value")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Id is the key; nothing in the schema prevents two values for the same
                    // credential and field.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading CredentialBase.Data.
                    _ = b.HasIndex(
                        new[]{ "CredentialId" });

                    // Index for cascades and lookups from a data field, which has no collection of
                    // its values.
                    _ = b.HasIndex(
                        new[]{ "DataFieldId" });

                    // Values are stored in CredentialDataValues.
                    _ = b.ToTable(
                        "CredentialDataValues",
                        (string?)null);
                });

            // Fragment rows belong to a credential, and each one also carries an owned
            // FragmentDescription stored in the same CredentialFragments row (see OwnsOne below).
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialFragment", b =>
                {
                    // Guid key generated on add; the owned description reuses it as its own key.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Required credential reference; fragments are deleted with their credential.
                    _ = b.Property<Guid>(
                            "CredentialId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Optional reference to a fragment template; the template side has no
                    // collection of its fragments.
                    _ = b.Property<Guid?>(
                            "FragmentTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Priority is a non-nullable int and stores 0 when unset.
                    _ = b.Property<int>(
                            "Priority")
                        .HasColumnType(
                            "int");

                    // Only the State number is stored, and the application assigns its meaning.
                    _ = b.Property<int>(
                            "State")
                        .HasColumnType(
                            "int");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading Credential.Fragments.
                    _ = b.HasIndex(
                        new[]{ "CredentialId" });

                    // Index for the optional template reference.
                    _ = b.HasIndex(
                        new[]{ "FragmentTemplateId" });

                    // CredentialFragments also holds the owned description's columns.
                    _ = b.ToTable(
                        "CredentialFragments",
                        (string?)null);
                });

            // Fragment templates: this is the table whose Preview column this migration adds. An
            // owned FragmentDescription is stored in the same rows.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate",
                    b =>
                {
                    // Guid key generated on add, also used as the key of the owned description.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Nullable, so a template may store no default priority (NULL), whereas the
                    // Priority columns of providers and fragments always hold a number.
                    _ = b.Property<int?>(
                            "DefaultPriority")
                        .HasColumnType(
                            "int");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // string? with IsRequired, so the column is NOT NULL.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // OwnerId is a required Team reference with NoAction on delete. TeamId below
                    // is a separate, optional Team reference, and nothing requires the two to name
                    // the same team.
                    _ = b.Property<Guid>(
                            "OwnerId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // The column that Up adds. nameof yields "Preview" at compile time from the
                    // CLR property, so this file stops compiling if that property is removed. If
                    // the property is renamed, this entry follows the new name while the column
                    // that Up created stays "Preview".
                    _ = b.Property<string?>(
                        nameof(Mitevan
                            .CredentialProvisioning
                            .Core
                            .Models
                            .CredentialFragmentTemplate
                            .Preview))
                        .HasColumnType(
                            "nvarchar(max)");

                    // SerializedContent is nullable text of unbounded length.
                    _ = b.Property<string?>(
                            "SerializedContent")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Optional team reference. Team.FragmentTemplates is filled through this
                    // column, not through OwnerId.
                    _ = b.Property<Guid?>(
                            "TeamId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for the owner reference, which the database checks when a team is
                    // deleted.
                    _ = b.HasIndex(
                        new[]{ "OwnerId" });

                    // Separate index for the optional TeamId reference.
                    _ = b.HasIndex(
                        new[]{ "TeamId" });

                    // Both this entity and its owned FragmentDescription map to
                    // CredentialFragmentTemplates, so one row holds both.
                    _ = b.ToTable(
                        "CredentialFragmentTemplates",
                        (string?)null);
                });

            // Key records are mapped to a table named Keys, not to one named after the entity.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // DumpFromKeyStore and Exportable are separate bit flags and store 0 when
                    // unset.
                    _ = b.Property<bool>(
                            "DumpFromKeyStore")
                        .HasColumnType(
                            "bit");

                    _ = b.Property<bool>(
                            "Exportable")
                        .HasColumnType(
                            "bit");

                    // KeyStore and KeyStoreReference are both optional text.
                    _ = b.Property<string?>(
                            "KeyStore")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "KeyStoreReference")
                        .HasColumnType(
                            "nvarchar(max)");

                    // KeyStoreType is required text, NOT NULL.
                    _ = b.Property<string>(
                            "KeyStoreType")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // KeyType is likewise required text.
                    _ = b.Property<string>(
                            "KeyType")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // string? with IsRequired, so NOT NULL.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required owner; keys are deleted with their owning team (see below).
                    _ = b.Property<Guid>(
                            "OwnerId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Scope is stored as its int value, with optional ScopeDiversifier text beside
                    // it.
                    _ = b.Property<int>(
                            "Scope")
                        .HasColumnType(
                            "int");

                    _ = b.Property<string?>(
                            "ScopeDiversifier")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Value is nullable text of unbounded length.
                    _ = b.Property<string?>(
                            "Value")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Nullable byte stored as tinyint, so Version ranges from 0 to 255, or is
                    // NULL.
                    _ = b.Property<byte?>(
                            "Version")
                        .HasColumnType(
                            "tinyint");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index backing the owner foreign key and Team.Keys.
                    _ = b.HasIndex(
                        new[]{ "OwnerId" });

                    // Table name Keys differs from the entity name.
                    _ = b.ToTable(
                        "Keys",
                        (string?)null);
                });

            // Each lock entry points to one credential and carries optional ClientId and UserId
            // text plus a CreationDate; the table is named CredentialLocks.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // ClientId is nullable text with no foreign key.
                    _ = b.Property<string?>(
                            "ClientId")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Unlike CredentialBase.CreationDate, this one is not generated on add, so the
                    // application's value, or default(DateTime), is always written.
                    _ = b.Property<DateTime>(
                            "CreationDate")
                        .HasColumnType(
                            "datetime2");

                    // Required credential reference; entries are deleted with their credential.
                    _ = b.Property<Guid>(
                            "CredentialId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // UserId is plain nullable text; the schema does not link it to AspNetUsers.
                    _ = b.Property<string?>(
                            "UserId")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading Credential.LockEntries.
                    _ = b.HasIndex(
                        new[]{ "CredentialId" });

                    // Table name CredentialLocks differs from the entity name.
                    _ = b.ToTable(
                        "CredentialLocks",
                        (string?)null);
                });

            // Credential templates are owned by a Team through OwnerId with cascade delete, and
            // they parent data fields, data providers, dynamic fragment templates and credentials.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // string? with IsRequired, so NOT NULL.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required owner reference; templates are deleted with their team.
                    _ = b.Property<Guid>(
                            "OwnerId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading Team.CredentialTemplates and for cascades from a team.
                    _ = b.HasIndex(
                        new[]{ "OwnerId" });

                    // Stored in CredentialTemplates.
                    _ = b.ToTable(
                        "CredentialTemplates",
                        (string?)null);
                });

            // Dynamic fragment templates use a singular table name, DynamicFragmentTemplate, and
            // also hold an owned FragmentDescription.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate", b =>
                {
                    // Guid key generated on add, reused as the owned description's key.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Required template reference; these rows are deleted with the template.
                    _ = b.Property<Guid>(
                            "CredentialTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Optional data field reference. Its relationship sets no delete behavior, so
                    // the database does not cascade when the field is deleted.
                    _ = b.Property<Guid?>(
                            "DataFieldId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // MatchType is stored as its int value.
                    _ = b.Property<int>(
                            "MatchType")
                        .HasColumnType(
                            "int");

                    // Required is a bit flag and stores 0 when unset.
                    _ = b.Property<bool>(
                            "Required")
                        .HasColumnType(
                            "bit");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading CredentialTemplate.DynamicFragmentTemplates.
                    _ = b.HasIndex(
                        new[]{ "CredentialTemplateId" });

                    // Index for the optional data field reference.
                    _ = b.HasIndex(
                        new[]{ "DataFieldId" });

                    // Table name is singular, unlike most tables here.
                    _ = b.ToTable(
                        "DynamicFragmentTemplate",
                        (string?)null);
                });

            // Conversions applied to a field link, kept in one table as a table-per-hierarchy
            // keyed on the conversionType column.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion",
                    b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Required link reference; deleting the link removes its conversions.
                    _ = b.Property<Guid>(
                            "FieldLinkId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Parameters is nullable free-form text shared by every conversion subtype,
                    // since they all live in one table.
                    _ = b.Property<string?>(
                            "Parameters")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Discriminator column named conversionType, required and at most 21
                    // characters. "FieldDataConversion" is 19 characters and the longest subtype
                    // value, "hexStringToNumber", is 17, so all of them fit; a new value longer
                    // than 21 would not.
                    _ = b.Property<string>(
                            "conversionType")
                        .IsRequired()
                        .HasMaxLength(
                            21)
                        .HasColumnType(
                            "nvarchar(21)");

                    // Id alone is the key for every conversion subtype.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading CredentialDataFieldLink.DataConversions.
                    _ = b.HasIndex(
                        new[]{ "FieldLinkId" });

                    // All conversion subtypes share FieldDataConversions.
                    _ = b.ToTable(
                        "FieldDataConversions",
                        (string?)null);

                    // The generic call names the discriminator property, because it is
                    // conversionType rather than EF's default Discriminator. The base type itself
                    // uses the value "FieldDataConversion".
                    _ = b.HasDiscriminator<string>("conversionType")
                        .HasValue("FieldDataConversion");

                    // Table-per-hierarchy. No conversion subtype below adds columns, so each one
                    // only sets its discriminator value.
                    _ = RelationalEntityTypeBuilderExtensions.UseTphMappingStrategy(b);
                });

            // A production record names its target only by TargetId plus TargetType text. There is
            // no relationship or foreign key, so no cascade reaches these rows and a record can
            // outlive its target.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionRecord", b =>
                {
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Action is stored as its int value.
                    _ = b.Property<int>(
                            "Action")
                        .HasColumnType(
                            "int");

                    // Client is optional text.
                    _ = b.Property<string?>(
                            "Client")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // Message is required, NOT NULL.
                    _ = b.Property<string>(
                            "Message")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // TargetId is a plain Guid with no foreign key constraint.
                    _ = b.Property<Guid>(
                            "TargetId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // TargetType is required text that pairs with TargetId.
                    _ = b.Property<string>(
                            "TargetType")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // UserId is optional text with no foreign key.
                    _ = b.Property<string?>(
                            "UserId")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Single Guid key; no other index is declared on this table.
                    _ = b.HasKey(
                        "Id");

                    // Stored in ProductionRecords.
                    _ = b.ToTable(
                        "ProductionRecords",
                        (string?)null);
                });

            // Production sets group credentials through the CredentialProductionSet join table and
            // own production tokens.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // CreationDate and LastUpdate are both generated on add here, so EF leaves
                    // default(DateTime) values out of the INSERT.
                    _ = b.Property<DateTime>(
                            "CreationDate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType(
                            "datetime2");

                    // CredentialAllocation is stored as its int value.
                    _ = b.Property<int>(
                            "CredentialAllocation")
                        .HasColumnType(
                            "int");

                    // Optional default template. Deleting that template sets this column to NULL
                    // (SetNull below), and the set itself is kept.
                    _ = b.Property<Guid?>(
                            "DefaultCredentialTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Generated on add, like CreationDate above.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType(
                            "datetime2");

                    // Name is typed string but has no IsRequired, so in this model the column
                    // accepts NULL.
                    _ = b.Property<string>(
                            "Name")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required owner with NoAction on delete (see below).
                    _ = b.Property<Guid>(
                            "OwnerId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // State is stored as its int value.
                    _ = b.Property<int>(
                            "State")
                        .HasColumnType(
                            "int");

                    // Optional team reference that fills Team.ProductionSets.
                    _ = b.Property<Guid?>(
                            "TeamId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Index for the SetNull relationship to the default template.
                    _ = b.HasIndex(
                        new[]{ "DefaultCredentialTemplateId" });

                    // Index for the owner reference.
                    _ = b.HasIndex(
                        new[]{ "OwnerId" });

                    // Index for the optional TeamId reference.
                    _ = b.HasIndex(
                        new[]{ "TeamId" });

                    // Stored in ProductionSets.
                    _ = b.ToTable(
                        "ProductionSets",
                        (string?)null);
                });

            // Production tokens are stored in AuthTokens, and their key is a string rather than a
            // Guid.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.ProductionToken", b =>
                {
                    // The string key is not generated on add, so each token's Id must be set
                    // before insert. nvarchar(450) keeps the key within 900 bytes (450 characters
                    // at 2 bytes each), the SQL Server limit for a clustered index key.
                    _ = b.Property<string>("Id")
                        .HasColumnType(
                            "nvarchar(450)");

                    // ExpirationDate is nullable, so a token can be stored with no expiry.
                    _ = b.Property<DateTime?>(
                            "ExpirationDate")
                        .HasColumnType(
                            "datetime2");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // LastUseDate is nullable and stays NULL until something sets it.
                    _ = b.Property<DateTime?>(
                            "LastUseDate")
                        .HasColumnType(
                            "datetime2");

                    // Name is optional text.
                    _ = b.Property<string?>(
                            "Name")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required set reference; tokens are deleted with their production set.
                    _ = b.Property<Guid>(
                            "ProductionSetId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // State is stored as its int value.
                    _ = b.Property<int>(
                            "State")
                        .HasColumnType(
                            "int");

                    // The string Id is the primary key.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading ProductionSet.ProductionTokens.
                    _ = b.HasIndex(
                        new[]{ "ProductionSetId" });

                    // Table name AuthTokens differs from the entity name.
                    _ = b.ToTable(
                        "AuthTokens",
                        (string?)null);
                });

            // Teams hold only a name and an update time; members, keys, templates, credentials,
            // fragment templates and production sets all point at them.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.Team", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Written as set by the application.
                    _ = b.Property<DateTime>(
                            "LastUpdate")
                        .HasColumnType(
                            "datetime2");

                    // string? with IsRequired, so NOT NULL.
                    _ = b.Property<string?>(
                            "Name")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Single Guid key.
                    _ = b.HasKey(
                        "Id");

                    // Stored in Teams.
                    _ = b.ToTable(
                        "Teams",
                        (string?)null);
                });

            // Team membership rows. UserId is text with no foreign key to AspNetUsers, so the
            // schema does not check that the user exists.
            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.TeamMember", b =>
                {
                    // Guid key generated on add.
                    _ = b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    // Permission is required text, NOT NULL.
                    _ = b.Property<string>(
                            "Permission")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required team reference with cascade delete, so removing a team removes its
                    // membership rows.
                    _ = b.Property<Guid>(
                            "TeamId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // string? with IsRequired, so NOT NULL.
                    _ = b.Property<string?>(
                            "UserId")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Single Guid key; nothing prevents the same user from appearing twice in one
                    // team.
                    _ = b.HasKey(
                        "Id");

                    // Index for loading Team.TeamMembers.
                    _ = b.HasIndex(
                        new[]{ "TeamId" });

                    // Stored in TeamMembers.
                    _ = b.ToTable(
                        "TeamMembers",
                        (string?)null);
                });

            // The application's user type, mapped to the standard Identity users table
            // AspNetUsers.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser",
                    b =>
                {
                    // The string key is not generated on add, and nvarchar(450) keeps it within
                    // the 900-byte index key limit; the Identity tables' UserId columns use the
                    // same type.
                    _ = b.Property<string>("Id")
                        .HasColumnType(
                            "nvarchar(450)");

                    // AccessFailedCount is an int and stores 0 when unset.
                    _ = b.Property<int>(
                            "AccessFailedCount")
                        .HasColumnType(
                            "int");

                    // Concurrency token: EF adds the stored value to the WHERE clause of updates
                    // and deletes, so a change made with a stale stamp affects zero rows and
                    // raises a concurrency exception.
                    _ = b.Property<string?>(
                            "ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Email is capped at 256 characters, and NormalizedEmail below holds the
                    // indexed form.
                    _ = b.Property<string?>(
                            "Email")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // EmailConfirmed is a bit flag.
                    _ = b.Property<bool>(
                            "EmailConfirmed")
                        .HasColumnType(
                            "bit");

                    // LockoutEnabled is a bit flag.
                    _ = b.Property<bool>(
                            "LockoutEnabled")
                        .HasColumnType(
                            "bit");

                    // datetimeoffset keeps the UTC offset with the time, and NULL means no lockout
                    // end is stored.
                    _ = b.Property<DateTimeOffset?>(
                            "LockoutEnd")
                        .HasColumnType(
                            "datetimeoffset");

                    // Capped at 256 characters, which keeps it indexable.
                    _ = b.Property<string?>(
                            "NormalizedEmail")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // Same 256-character cap; this column carries the unique filtered index below.
                    _ = b.Property<string?>(
                            "NormalizedUserName")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // PasswordHash is nullable, so a user row can exist without one.
                    _ = b.Property<string?>(
                            "PasswordHash")
                        .HasColumnType(
                            "nvarchar(max)");

                    // PhoneNumber is optional, unbounded text.
                    _ = b.Property<string?>(
                            "PhoneNumber")
                        .HasColumnType(
                            "nvarchar(max)");

                    // PhoneNumberConfirmed is a bit flag.
                    _ = b.Property<bool>(
                            "PhoneNumberConfirmed")
                        .HasColumnType(
                            "bit");

                    // SecurityStamp is nullable unbounded text.
                    _ = b.Property<string?>(
                            "SecurityStamp")
                        .HasColumnType(
                            "nvarchar(max)");

                    // TwoFactorEnabled is a bit flag.
                    _ = b.Property<bool>(
                            "TwoFactorEnabled")
                        .HasColumnType(
                            "bit");

                    // UserName is capped at 256 characters, like its normalized form.
                    _ = b.Property<string?>(
                            "UserName")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // The string Id is the primary key.
                    _ = b.HasKey(
                        "Id");

                    // EmailIndex on NormalizedEmail is not unique, so as far as the database is
                    // concerned two users may share an email.
                    _ = RelationalIndexBuilderExtensions
                        .HasDatabaseName(
                        b.HasIndex(
                            new[]{ "NormalizedEmail" }),
                        "EmailIndex");

                    // UserNameIndex is unique and filtered to non-NULL values. Any number of users
                    // may have a NULL NormalizedUserName, but two non-NULL values must differ. The
                    // filter text uses SQL Server bracket quoting.
                    _ = RelationalIndexBuilderExtensions
                        .HasFilter(
                        RelationalIndexBuilderExtensions
                            .HasDatabaseName(b.HasIndex(
                                new[]{ "NormalizedUserName" })
                                .IsUnique(),
                                "UserNameIndex"),
                        "[NormalizedUserName] IS NOT NULL");

                    // Stored in AspNetUsers.
                    _ = b.ToTable(
                        "AspNetUsers",
                        (string?)null);
                });

            // Storage for ASP.NET Core Data Protection keys: each row holds one key's Xml text and
            // an optional FriendlyName.
            modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                {
                    // The int Id is generated on add.
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // The Id is an identity column, so the database assigns 1, 2, 3 and so on as
                    // rows are inserted.
                    _ = SqlServerPropertyBuilderExtensions
                        .UseIdentityColumn(
                        b.Property<int>("Id"));

                    // FriendlyName is optional text.
                    _ = b.Property<string?>(
                            "FriendlyName")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Xml is nullable, unbounded text.
                    _ = b.Property<string?>(
                            "Xml")
                        .HasColumnType(
                            "nvarchar(max)");

                    // The int Id is the key.
                    _ = b.HasKey(
                        "Id");

                    // Stored in DataProtectionKeys.
                    _ = b.ToTable(
                        "DataProtectionKeys",
                        (string?)null);
                });

            // Identity roles, stored in AspNetRoles.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityRole", b =>
                {
                    // String key of 450 characters, not generated on add, matching the RoleId
                    // columns that reference it.
                    _ = b.Property<string>("Id")
                        .HasColumnType(
                            "nvarchar(450)");

                    // Concurrency token, with the same stale-stamp behavior as on the users table.
                    _ = b.Property<string?>(
                            "ConcurrencyStamp")
                        .IsConcurrencyToken()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Name is capped at 256 characters.
                    _ = b.Property<string?>(
                            "Name")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // NormalizedName is capped at 256 characters and carries the unique index.
                    _ = b.Property<string?>(
                            "NormalizedName")
                        .HasMaxLength(
                            256)
                        .HasColumnType(
                            "nvarchar(256)");

                    // The string Id is the key.
                    _ = b.HasKey(
                        "Id");

                    // Role names must be unique among non-NULL normalized names, enforced by the
                    // filtered RoleNameIndex; rows with a NULL NormalizedName are not constrained.
                    _ = RelationalIndexBuilderExtensions
                        .HasFilter(
                        RelationalIndexBuilderExtensions
                            .HasDatabaseName(
                                b.HasIndex(
                                    new[]{ "NormalizedName" })
                                .IsUnique(),
                                "RoleNameIndex"),
                        "[NormalizedName] IS NOT NULL");

                    // Stored in AspNetRoles.
                    _ = b.ToTable(
                        "AspNetRoles",
                        (string?)null);
                });

            // Role claims, with int identity keys.
            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>",
                    b =>
                {
                    // The int Id is generated on add.
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // The database assigns these Ids as identity values.
                    _ = SqlServerPropertyBuilderExtensions
                        .UseIdentityColumn(
                        b.Property<int>("Id"));

                    // ClaimType and ClaimValue are both optional text.
                    _ = b.Property<string?>(
                            "ClaimType")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "ClaimValue")
                        .HasColumnType(
                            "nvarchar(max)");

                    // RoleId is required and typed nvarchar(450) to match AspNetRoles.Id.
                    _ = b.Property<string>(
                            "RoleId")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(450)");

                    // The int Id is the key.
                    _ = b.HasKey(
                        "Id");

                    // Index for finding a role's claims and for cascades from a role.
                    _ = b.HasIndex(
                        new[]{ "RoleId" });

                    // Stored in AspNetRoleClaims.
                    _ = b.ToTable(
                        "AspNetRoleClaims",
                        (string?)null);
                });

            // User claims, the user-side counterpart of role claims.
            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserClaim<string>",
                    b =>
                {
                    // The int Id is generated on add.
                    _ = b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // The database assigns these Ids as identity values.
                    _ = SqlServerPropertyBuilderExtensions
                        .UseIdentityColumn(
                        b.Property<int>("Id"));

                    // Claim type and value are both nullable.
                    _ = b.Property<string?>(
                            "ClaimType")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "ClaimValue")
                        .HasColumnType(
                            "nvarchar(max)");

                    // UserId is required and matches AspNetUsers.Id at nvarchar(450).
                    _ = b.Property<string>(
                            "UserId")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(450)");

                    // The int Id is the key.
                    _ = b.HasKey(
                        "Id");

                    // Index for finding a user's claims and for cascades from a user.
                    _ = b.HasIndex(
                        new[]{ "UserId" });

                    // Stored in AspNetUserClaims.
                    _ = b.ToTable(
                        "AspNetUserClaims",
                        (string?)null);
                });

            // External logins are keyed by provider and provider key together, so one external
            // account maps to at most one row and therefore to one user.
            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserLogin<string>",
                    b =>
                {
                    // 128 characters keeps the composite key indexable: two 128-character columns
                    // come to 256 characters, or 512 bytes.
                    _ = b.Property<string>("LoginProvider")
                        .HasMaxLength(
                            128)
                        .HasColumnType(
                            "nvarchar(128)");

                    _ = b.Property<string>("ProviderKey")
                        .HasMaxLength(
                            128)
                        .HasColumnType(
                            "nvarchar(128)");

                    // The display name is optional and not part of the key.
                    _ = b.Property<string?>(
                            "ProviderDisplayName")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Required user reference at nvarchar(450).
                    _ = b.Property<string>(
                            "UserId")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(450)");

                    // The composite primary key is LoginProvider then ProviderKey.
                    _ = b.HasKey(
                        "LoginProvider",
                        "ProviderKey");

                    // Index for listing a user's logins.
                    _ = b.HasIndex(
                        new[]{ "UserId" });

                    // Stored in AspNetUserLogins.
                    _ = b.ToTable(
                        "AspNetUserLogins",
                        (string?)null);
                });

            // User-role join: the composite key (UserId, RoleId) prevents duplicate assignments.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", b =>
                {
                    // The UserId part of the key, typed to match AspNetUsers.Id.
                    _ = b.Property<string>("UserId")
                        .HasColumnType(
                            "nvarchar(450)");

                    // The RoleId part of the key, typed to match AspNetRoles.Id.
                    _ = b.Property<string>("RoleId")
                        .HasColumnType(
                            "nvarchar(450)");

                    // UserId leads the key, so lookups by user use it directly.
                    _ = b.HasKey(
                        "UserId",
                        "RoleId");

                    // The extra RoleId index serves lookups from the role side.
                    _ = b.HasIndex(
                        new[]{ "RoleId" });

                    // Stored in AspNetUserRoles.
                    _ = b.ToTable(
                        "AspNetUserRoles",
                        (string?)null);
                });

            // User tokens: the three-part key allows one stored value per user, provider and token
            // name.
            modelBuilder.Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", b =>
                {
                    // UserId is part of the key and is also the foreign key to the user.
                    _ = b.Property<string>("UserId")
                        .HasColumnType(
                            "nvarchar(450)");

                    // LoginProvider is capped at 128 characters.
                    _ = b.Property<string>(
                            "LoginProvider")
                        .HasMaxLength(
                            128)
                        .HasColumnType(
                            "nvarchar(128)");

                    // Name is capped at 128 characters.
                    _ = b.Property<string>("Name")
                        .HasMaxLength(
                            128)
                        .HasColumnType(
                            "nvarchar(128)");

                    // Value is nullable, unbounded text.
                    _ = b.Property<string?>(
                            "Value")
                        .HasColumnType(
                            "nvarchar(max)");

                    // The composite key is (UserId, LoginProvider, Name), so writing the same
                    // triple again replaces rather than adds, if the caller updates the existing
                    // row.
                    _ = b.HasKey(
                        "UserId",
                        "LoginProvider",
                        "Name");

                    // Stored in AspNetUserTokens.
                    _ = b.ToTable(
                        "AspNetUserTokens",
                        (string?)null);
                });

            // Credential is the derived type of the CredentialBase hierarchy, and its extra
            // columns go into the CredentialBase table.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.Credential",
                    b =>
                {
                    // HasBaseType joins it to CredentialBase's table-per-hierarchy mapping instead
                    // of giving it a table of its own.
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialBase");

                    // Optional template reference; its relationship further down sets no delete
                    // behavior.
                    _ = b.Property<Guid?>(
                            "CredentialTemplateId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Initialized and Locked are bit flags, stored as NULL for CredentialBase rows
                    // in the shared table.
                    _ = b.Property<bool>(
                            "Initialized")
                        .HasColumnType(
                            "bit");

                    _ = b.Property<bool>(
                            "Locked")
                        .HasColumnType(
                            "bit");

                    // OwnerId is a required Team reference with NoAction on delete, and TeamId
                    // below is a separate, optional Team reference that fills Team.Credentials.
                    _ = b.Property<Guid>(
                            "OwnerId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // State is stored as its int value.
                    _ = b.Property<int>(
                            "State")
                        .HasColumnType(
                            "int");

                    // Optional team reference.
                    _ = b.Property<Guid?>(
                            "TeamId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Index for loading CredentialTemplate.Credentials.
                    _ = b.HasIndex(
                        new[]{ "CredentialTemplateId" });

                    // Index for the owner reference.
                    _ = b.HasIndex(
                        new[]{ "OwnerId" });

                    // Index for the TeamId reference.
                    _ = b.HasIndex(
                        new[]{ "TeamId" });

                    // Rows whose Discriminator is "Credential" are read back as Credential.
                    _ = b.HasDiscriminator().HasValue("Credential");
                });

            // Table-per-type subtype: each console provider has a row in ConsoleDataProviders
            // holding these columns and keyed by the same Id as its CredentialDataProviders row.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider",
                    b =>
                {
                    // Links this subtype to the provider hierarchy's table-per-type mapping.
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<string?>(
                            "Application")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "Arguments")
                        .HasColumnType(
                            "nvarchar(max)");

                    // HandleReturnCode is a bit flag.
                    _ = b.Property<bool>(
                            "HandleReturnCode")
                        .HasColumnType(
                            "bit");

                    // Parameters is a 64-bit integer (bigint). A column with the same name and
                    // type also appears on the database, Excel, file, LDAP and REST providers,
                    // each in its own table.
                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    // Stored in ConsoleDataProviders.
                    _ = b.ToTable(
                        "ConsoleDataProviders",
                        (string?)null);
                });

            // This subtype has no columns of its own, so its table holds only the Id it shares
            // with the base row.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.ToTable(
                        "CredentialReferenceDataProviders",
                        (string?)null);
                });

            // Crypto providers add an optional key reference and an owned CryptoProperties block
            // that is stored in this same table.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // Optional key reference; deleting the key is not cascaded here.
                    _ = b.Property<Guid?>(
                            "KeyId")
                        .HasColumnType(
                            "uniqueidentifier");

                    // Index for the key reference.
                    _ = b.HasIndex(
                        new[]{ "KeyId" });

                    // Stored in CryptoDataProviders, which also holds the owned crypto columns.
                    _ = b.ToTable(
                        "CryptoDataProviders",
                        (string?)null);
                });

            // Database provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // AlwaysRecord is decimal(20,0) here but int on the Excel and LDAP providers;
                    // each one sits in its own table, so the types don't clash.
                    _ = b.Property<decimal?>(
                            "AlwaysRecord")
                        .HasColumnType(
                            "decimal(20,0)");

                    // ConnectionString is nullable text.
                    _ = b.Property<string?>(
                            "ConnectionString")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Driver and ExecutionType are stored as their int values.
                    _ = b.Property<int>(
                            "Driver")
                        .HasColumnType(
                            "int");

                    _ = b.Property<int>(
                            "ExecutionType")
                        .HasColumnType(
                            "int");

                    // FailIfNoDataRetrieved is a bit flag.
                    _ = b.Property<bool>(
                            "FailIfNoDataRetrieved")
                        .HasColumnType(
                            "bit");

                    // decimal(20,0) holds whole numbers of up to 20 digits, enough for the full
                    // unsigned 64-bit range from 0 to 18,446,744,073,709,551,615. The same type is
                    // used for several LatestIndex, Start, Stop and Index columns.
                    _ = b.Property<decimal>(
                            "LatestIndex")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    // Query is nullable, unbounded text.
                    _ = b.Property<string?>(
                            "Query")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Stored in DatabaseDataProviders.
                    _ = b.ToTable(
                        "DatabaseDataProviders",
                        (string?)null);
                });

            // Date-time provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // AddDaysOfYear is a bit flag.
                    _ = b.Property<bool>(
                            "AddDaysOfYear")
                        .HasColumnType(
                            "bit");

                    // Both Format columns are required, so every date-time provider row must store
                    // two format texts.
                    _ = b.Property<string>(
                            "Format1")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string>(
                            "Format2")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // UseUTC is a bit flag.
                    _ = b.Property<bool>(
                            "UseUTC")
                        .HasColumnType(
                            "bit");

                    // Stored in DateTimeDataProviders.
                    _ = b.ToTable(
                        "DateTimeDataProviders",
                        (string?)null);
                });

            // Excel provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // Nullable int here, unlike the database provider's decimal column of the same
                    // name.
                    _ = b.Property<int?>(
                            "AlwaysRecord")
                        .HasColumnType(
                            "int");

                    // FailIfNoDataRetrieved is a bit flag.
                    _ = b.Property<bool>(
                            "FailIfNoDataRetrieved")
                        .HasColumnType(
                            "bit");

                    // File is nullable text.
                    _ = b.Property<string?>(
                            "File")
                        .HasColumnType(
                            "nvarchar(max)");

                    // nameof ties this entry to the CLR property name at compile time, the same
                    // way as Preview above.
                    _ = b.Property<bool>(
                        nameof(Mitevan
                            .CredentialProvisioning
                            .Core
                            .Models
                            .DataProvider
                            .ExcelDataProvider
                            .IsFirstRowAsColumnNames))
                        .HasColumnType(
                            "bit");

                    // LatestIndex is a whole number of up to 20 digits.
                    _ = b.Property<decimal>(
                            "LatestIndex")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    // RowFilter and Worksheet are both optional text.
                    _ = b.Property<string?>(
                            "RowFilter")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "Worksheet")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Stored in ExcelDataProviders.
                    _ = b.ToTable(
                        "ExcelDataProviders",
                        (string?)null);
                });

            // File provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    _ = b.Property<string?>(
                            "File")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    // ReadAsText is a bit flag.
                    _ = b.Property<bool>(
                            "ReadAsText")
                        .HasColumnType(
                            "bit");

                    // Stored in FileDataProviders.
                    _ = b.ToTable(
                        "FileDataProviders",
                        (string?)null);
                });

            // LDAP provider subtype, the subtype with the most required columns.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // Nullable int.
                    _ = b.Property<int?>(
                            "AlwaysRecord")
                        .HasColumnType(
                            "int");

                    // CredentialDomain, CredentialPassword and CredentialUser are each nullable
                    // text.
                    _ = b.Property<string?>(
                            "CredentialDomain")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "CredentialPassword")
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string?>(
                            "CredentialUser")
                        .HasColumnType(
                            "nvarchar(max)");

                    // DistinguishedName, Filter, ReadAttributes, Server and WriteAttributes are
                    // required, so an LDAP provider row can't be saved while any of them is null.
                    _ = b.Property<string>(
                            "DistinguishedName")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<bool>(
                            "FailIfNoDataRetrieved")
                        .HasColumnType(
                            "bit");

                    _ = b.Property<string>(
                            "Filter")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // LatestIndex is an int here, whereas the database, Excel and sequential
                    // providers use decimal(20,0).
                    _ = b.Property<int>(
                            "LatestIndex")
                        .HasColumnType(
                            "int");

                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    // Port is a plain int and stores 0 when unset.
                    _ = b.Property<int>("Port")
                        .HasColumnType(
                            "int");

                    _ = b.Property<string>(
                            "ReadAttributes")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string>("Server")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<string>(
                            "WriteAttributes")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    // Stored in LdapDataProviders.
                    _ = b.ToTable(
                        "LdapDataProviders",
                        (string?)null);
                });

            // Random provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // AllowDuplicate is a bit flag.
                    _ = b.Property<bool>(
                            "AllowDuplicate")
                        .HasColumnType(
                            "bit");

                    // Start and Stop are whole-number decimal(20,0) columns.
                    _ = b.Property<decimal>(
                            "Start")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.Property<decimal>(
                            "Stop")
                        .HasColumnType(
                            "decimal(20,0)");

                    // Stored in RandomDataProviders.
                    _ = b.ToTable(
                        "RandomDataProviders",
                        (string?)null);
                });

            // REST API provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // HandleHttpCode and IgnoreInvalidSsl are bit flags.
                    _ = b.Property<bool>(
                            "HandleHttpCode")
                        .HasColumnType(
                            "bit");

                    _ = b.Property<string?>(
                            "HttpContent")
                        .HasColumnType(
                            "nvarchar(max)");

                    // HttpMethod is required text, while Uri and HttpContent may be NULL.
                    _ = b.Property<string>(
                            "HttpMethod")
                        .IsRequired()
                        .HasColumnType(
                            "nvarchar(max)");

                    _ = b.Property<bool>(
                            "IgnoreInvalidSsl")
                        .HasColumnType(
                            "bit");

                    _ = b.Property<long>(
                            "Parameters")
                        .HasColumnType(
                            "bigint");

                    _ = b.Property<string?>(
                            "Uri")
                        .HasColumnType(
                            "nvarchar(max)");

                    // Stored in RestApiDataProviders.
                    _ = b.ToTable(
                        "RestApiDataProviders",
                        (string?)null);
                });

            // Sequential provider subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider");

                    // LatestDate is a non-nullable datetime2.
                    _ = b.Property<DateTime>(
                            "LatestDate")
                        .HasColumnType(
                            "datetime2");

                    _ = b.Property<decimal>(
                            "LatestIndex")
                        .HasColumnType(
                            "decimal(20,0)");

                    // ResetStrategy is stored as its int value.
                    _ = b.Property<int>(
                            "ResetStrategy")
                        .HasColumnType(
                            "int");

                    _ = b.Property<decimal>(
                            "Start")
                        .HasColumnType(
                            "decimal(20,0)");

                    // Step is a bigint, while Start, Stop and LatestIndex are decimal(20,0).
                    _ = b.Property<long>(
                            "Step")
                        .HasColumnType(
                            "bigint");

                    _ = b.Property<decimal>(
                            "Stop")
                        .HasColumnType(
                            "decimal(20,0)");

                    // Stored in SequentialDataProviders.
                    _ = b.ToTable(
                        "SequentialDataProviders",
                        (string?)null);
                });

            // Console tracker subtype: it adds no columns, so its table holds just the shared Id.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "ConsoleDataProviderTrackers",
                        (string?)null);
                });

            // Credential-reference tracker: no extra columns, only the shared Id.
            modelBuilder.Entity(
                "Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker",
                b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "CredentialReferenceDataProviderTrackers",
                        (string?)null);
                });

            // Crypto tracker: no extra columns.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "CryptoDataProviderTrackers",
                        (string?)null);
                });

            // Database tracker subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    // Index is decimal(20,0), the same type as the database provider's
                    // LatestIndex.
                    _ = b.Property<decimal>(
                            "Index")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.ToTable(
                        "DatabaseDataProviderTrackers",
                        (string?)null);
                });

            // Date-time tracker: no extra columns.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "DateTimeDataProviderTrackers",
                        (string?)null);
                });

            // Excel tracker subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    // Index is an int column here.
                    _ = b.Property<int>(
                            "Index")
                        .HasColumnType(
                            "int");

                    _ = b.ToTable(
                        "ExcelDataProviderTrackers",
                        (string?)null);
                });

            // File tracker: no extra columns.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "FileDataProviderTrackers",
                        (string?)null);
                });

            // LDAP tracker subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    // Index is an int, like the LDAP provider's LatestIndex.
                    _ = b.Property<int>(
                            "Index")
                        .HasColumnType(
                            "int");

                    _ = b.ToTable(
                        "LdapDataProviderTrackers",
                        (string?)null);
                });

            // Random tracker subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    // Nullable decimal(20,0), so a random tracker row can hold NULL instead of a
                    // number.
                    _ = b.Property<decimal?>(
                            "GeneratedNumber")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.ToTable(
                        "RandomDataProviderTrackers",
                        (string?)null);
                });

            // REST tracker: no extra columns.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    _ = b.ToTable(
                        "RestApiDataProviderTrackers",
                        (string?)null);
                });

            // Sequential tracker subtype.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker");

                    // Index is decimal(20,0), like the sequential provider's numeric columns.
                    _ = b.Property<decimal>(
                            "Index")
                        .HasColumnType(
                            "decimal(20,0)");

                    _ = b.ToTable(
                        "SequentialDataProviderTrackers",
                        (string?)null);
                });

            // Conversion subtypes add no columns, and each one only sets the string written to
            // conversionType.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64DecodeDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // A Base64DecodeDataConversion is stored with conversionType "base64decode",
                    // and a row holding that string is materialized as this type. Changing the
                    // string would leave existing rows with a value that no type claims.
                    _ = b.HasDiscriminator().HasValue("base64decode");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.Base64EncodeDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Same mechanism, with the value "base64encode".
                    _ = b.HasDiscriminator().HasValue("base64encode");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.ConcatDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Concat conversions are stored as "concat".
                    _ = b.HasDiscriminator().HasValue("concat");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.DecimalAdditionDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Decimal addition conversions use "decimalAddition" (15 characters).
                    _ = b.HasDiscriminator().HasValue("decimalAddition");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.EqualsDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Equals conversions use "equals".
                    _ = b.HasDiscriminator().HasValue("equals");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToNumberDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // "hexStringToNumber", at 17 characters, is the longest subtype value and
                    // stays within the 21-character limit.
                    _ = b.HasDiscriminator().HasValue("hexStringToNumber");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.HexStringToStringDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // The values mix styles ("hexstrtostr" versus "hexStringToNumber"), so each
                    // must be kept exactly as written to keep reading existing rows.
                    _ = b.HasDiscriminator().HasValue("hexstrtostr");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.InverseHexStringDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Inverse hex string conversions use "inverseHexString" (16 characters).
                    _ = b.HasDiscriminator().HasValue("inverseHexString");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.NumberToHexStringDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Number-to-hex conversions use "numberToHex".
                    _ = b.HasDiscriminator().HasValue("numberToHex");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadLeftDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Pad-left conversions use "padLeft".
                    _ = b.HasDiscriminator().HasValue("padLeft");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.PadRightDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Pad-right conversions use "padRight".
                    _ = b.HasDiscriminator().HasValue("padRight");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.StringToHexStringDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // String-to-hex conversions use "strtohexstr", the lower-case counterpart of
                    // "hexstrtostr".
                    _ = b.HasDiscriminator()
                        .HasValue("strtohexstr");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.SubStringDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Substring conversions use "subString".
                    _ = b.HasDiscriminator()
                        .HasValue("subString");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToLowerDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Lower-case conversions use "toLower".
                    _ = b.HasDiscriminator().HasValue("toLower");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.ToUpperDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Upper-case conversions use "toUpper".
                    _ = b.HasDiscriminator().HasValue("toUpper");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataConversion.TruncateRightDataConversion",
                    b =>
                {
                    _ = b.HasBaseType("Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion");

                    // Right-truncation conversions use "truncateRight".
                    _ = b.HasDiscriminator()
                        .HasValue("truncateRight");
                });

            // The relationship section starts here. Every entity type has been declared above, and
            // these blocks add foreign keys, delete behaviors and navigations to them by name.
            modelBuilder.Entity("CredentialFragmentTemplateCredentialTemplate", b =>
                {
                    // Both sides of the template join cascade: deleting a credential template or a
                    // fragment template removes its join rows and leaves the other side intact.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", null)
                        .WithMany()
                        .HasForeignKey("CredentialTemplateId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // The null navigation name means the join entity has no navigation property to
                    // the fragment template.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", null)
                        .WithMany()
                        .HasForeignKey("FragmentTemplatesId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("CredentialProductionSet", b =>
                {
                    // Deleting a credential removes its production-set memberships but not the
                    // sets.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", null)
                        .WithMany()
                        .HasForeignKey("CredentialsId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // Deleting a production set removes its memberships but not the credentials.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.ProductionSet", null)
                        .WithMany()
                        .HasForeignKey("ProductionSetsId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", b =>
                {
                    // Optional (no IsRequired) but cascading. A field with a NULL
                    // CredentialTemplateId is unaffected, while a field that points at a template
                    // is deleted with it. The inverse collection is CredentialTemplate.DataFields.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany(
                            "DataFields")
                        .HasForeignKey(
                            "CredentialTemplateId")
                        .OnDelete(DeleteBehavior
                            .Cascade);

                    _ = b.Navigation("CredentialTemplate");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink",
                    b =>
                {
                    // Deleting a data field cascades to its links, and from there (see
                    // FieldDataConversion below) to their conversions.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataField",
                            "DataField")
                        .WithMany(
                            "FieldLinks")
                        .HasForeignKey(
                            "DataFieldId")
                        .OnDelete(
                            DeleteBehavior
                                .Cascade)
                        .IsRequired();

                    // Optional provider side with no OnDelete, so the database does not cascade. A
                    // provider still referenced by links can only be deleted if EF has those links
                    // loaded and clears their DataProviderId first.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            "DataProvider")
                        .WithMany(
                            "FieldLinks")
                        .HasForeignKey(
                            "DataProviderId");

                    // DataField and DataProvider are the reference navigations for the two
                    // relationships above.
                    _ = b.Navigation("DataField");

                    _ = b.Navigation("DataProvider");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                    b =>
                {
                    // Providers attached to a template are deleted with it, and through their
                    // trackers' cascade the trackers go too.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "CredentialTemplate")
                        .WithMany(
                            "DataProviders")
                        .HasForeignKey(
                            "CredentialTemplateId")
                        .OnDelete(DeleteBehavior
                            .Cascade);

                    _ = b.Navigation("CredentialTemplate");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                    b =>
                {
                    // Deleting a credential deletes its trackers, and so does deleting a provider;
                    // both are required, cascading relationships.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany(
                            "DataTrackers")
                        .HasForeignKey(
                            "CredentialId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider", "DataProvider")
                        .WithMany(
                            "DataTrackers")
                        .HasForeignKey(
                            "DataProviderId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // Both reference navigations are mapped.
                    _ = b.Navigation("Credential");

                    _ = b.Navigation("DataProvider");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataValue",
                    b =>
                {
                    // The Data collection is declared on CredentialBase, so values attach to any
                    // row of the credential hierarchy and are deleted with it.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialBase", "Credential")
                        .WithMany("Data")
                        .HasForeignKey(
                            "CredentialId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // The field has no inverse collection here, yet deleting it still cascades to
                    // every value stored for it.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataField", "DataField")
                        .WithMany()
                        .HasForeignKey(
                            "DataFieldId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("Credential");

                    _ = b.Navigation("DataField");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialFragment",
                    b =>
                {
                    // Fragments are deleted with their credential and fill Credential.Fragments.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany(
                            "Fragments")
                        .HasForeignKey(
                            "CredentialId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // Optional, with no delete behavior set, so deleting a fragment template is
                    // not cascaded to fragments by the database.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate", "FragmentTemplate")
                        .WithMany()
                        .HasForeignKey(
                            "FragmentTemplateId");

                    // FragmentDescription is owned: it has no table or key of its own and is
                    // stored in columns of CredentialFragments.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            // The owned type's key doubles as its foreign key to the owning
                            // fragment.
                            _ = b1.Property<Guid>("CredentialFragmentId")
                                .HasColumnType("uniqueidentifier");

                            // SubType and Tags are optional within the owned block.
                            _ = b1.Property<string>("SubType")
                                .HasColumnType(
                                    "nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType(
                                    "nvarchar(max)");

                            // Type is required within the owned block.
                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType(
                                    "nvarchar(max)");

                            // Keying the owned type by the owner foreign key makes the link
                            // strictly one-to-one.
                            _ = b1.HasKey("CredentialFragmentId");

                            // Same table as the owner, so the description's columns sit in the
                            // fragment row (table splitting).
                            _ = b1.ToTable(
                                "CredentialFragments");

                            // WithOwner uses CredentialFragmentId as the foreign key back to the
                            // owning fragment.
                            _ = b1.WithOwner()
                                .HasForeignKey(
                                    "CredentialFragmentId");
                        });

                    _ = b.Navigation("Credential");

                    // Marked required, so each fragment must have a FragmentDescription instance
                    // when saved.
                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();

                    _ = b.Navigation("FragmentTemplate");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialFragmentTemplate",
                    b =>
                {
                    // Owner uses NoAction, so the database refuses to delete a Team while fragment
                    // templates still name it as owner; those templates must be removed or
                    // reassigned first. Team has no inverse collection for this relationship.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey(
                            "OwnerId")
                        .OnDelete(DeleteBehavior
                            .NoAction)
                        .IsRequired();

                    // The second Team reference, through TeamId, fills Team.FragmentTemplates and
                    // has no navigation on this side (null name).
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany(
                            "FragmentTemplates")
                        .HasForeignKey(
                            "TeamId");

                    // Owned description stored in the CredentialFragmentTemplates row, shaped the
                    // same as the fragment's.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            _ = b1.Property<Guid>("CredentialFragmentTemplateId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<string>("SubType")
                                .HasColumnType(
                                    "nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType(
                                    "nvarchar(max)");

                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType(
                                    "nvarchar(max)");

                            // Keyed by the owner foreign key.
                            _ = b1.HasKey("CredentialFragmentTemplateId");

                            // Table splitting into CredentialFragmentTemplates.
                            _ = b1.ToTable(
                                "CredentialFragmentTemplates");

                            _ = b1.WithOwner()
                                .HasForeignKey(
                                    "CredentialFragmentTemplateId");
                        });

                    // Each fragment template must carry a description when saved.
                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialKey",
                    b =>
                {
                    // Keys cascade from their owning team, and Team.Keys is filled through
                    // OwnerId.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany(
                            "Keys")
                        .HasForeignKey(
                            "OwnerId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialLockEntry",
                    b =>
                {
                    // Lock entries are deleted with their credential and fill
                    // Credential.LockEntries.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Credential", "Credential")
                        .WithMany("LockEntries")
                        .HasForeignKey(
                            "CredentialId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("Credential");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate",
                    b =>
                {
                    // Templates cascade from their owning team. Deleting a team therefore goes on
                    // to each template's data fields, data providers, dynamic fragment templates
                    // and join rows, while the owner references from credentials, fragment
                    // templates and production sets use NoAction and are not cascaded.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany(
                            "CredentialTemplates")
                        .HasForeignKey(
                            "OwnerId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("Owner");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DynamicFragmentTemplate",
                    b =>
                {
                    // Dynamic fragment templates are deleted with their credential template.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate",
                            "CredentialTemplate")
                        .WithMany(
                            "DynamicFragmentTemplates")
                        .HasForeignKey(
                            "CredentialTemplateId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // Optional DataField with no delete behavior, so the database does not cascade
                    // from the field.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataField",
                            "DataField")
                        .WithMany()
                        .HasForeignKey(
                            "DataFieldId");

                    // Owned description stored in DynamicFragmentTemplate rows.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.FragmentDescription", "FragmentDescription", b1 =>
                        {
                            _ = b1.Property<Guid>("DynamicFragmentTemplateId")
                                .HasColumnType("uniqueidentifier");

                            _ = b1.Property<string>("SubType")
                                .HasColumnType(
                                    "nvarchar(max)");

                            _ = b1.Property<string>("Tags")
                                .HasColumnType(
                                    "nvarchar(max)");

                            _ = b1.Property<string>("Type")
                                .IsRequired()
                                .HasColumnType(
                                    "nvarchar(max)");

                            // Keyed by the owner foreign key.
                            _ = b1.HasKey("DynamicFragmentTemplateId");

                            // Table splitting into the singular DynamicFragmentTemplate table.
                            _ = b1.ToTable(
                                "DynamicFragmentTemplate");

                            _ = b1.WithOwner()
                                .HasForeignKey(
                                    "DynamicFragmentTemplateId");
                        });

                    _ = b.Navigation("CredentialTemplate");

                    _ = b.Navigation("DataField");

                    // A description is required here as well.
                    _ = b.Navigation("FragmentDescription")
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.FieldDataConversion",
                    b =>
                {
                    // Conversions are deleted with their field link and fill
                    // CredentialDataFieldLink.DataConversions.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink",
                            "FieldLink")
                        .WithMany(
                            "DataConversions")
                        .HasForeignKey(
                            "FieldLinkId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("FieldLink");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.ProductionSet",
                    b =>
                {
                    // SetNull: deleting the default template clears DefaultCredentialTemplateId on
                    // the sets that used it, and the sets themselves stay. The template has no
                    // inverse collection for this.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate", "DefaultCredentialTemplate")
                        .WithMany()
                        .HasForeignKey(
                            "DefaultCredentialTemplateId")
                        .OnDelete(
                            DeleteBehavior.SetNull);

                    // NoAction: a team cannot be deleted by the database while production sets
                    // name it as owner.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey(
                            "OwnerId")
                        .OnDelete(DeleteBehavior
                            .NoAction)
                        .IsRequired();

                    // The TeamId reference fills Team.ProductionSets and has no navigation on this
                    // side.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany(
                            "ProductionSets")
                        .HasForeignKey(
                            "TeamId");

                    _ = b.Navigation("DefaultCredentialTemplate");

                    _ = b.Navigation("Owner");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.ProductionToken",
                    b =>
                {
                    // Tokens are deleted with their production set.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.ProductionSet",
                            "ProductionSet")
                        .WithMany(
                            "ProductionTokens")
                        .HasForeignKey(
                            "ProductionSetId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("ProductionSet");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.TeamMember",
                    b =>
                {
                    // Members are deleted with their team.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Team")
                        .WithMany(
                            "TeamMembers")
                        .HasForeignKey(
                            "TeamId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    _ = b.Navigation("Team");
                });

            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>",
                    b =>
                {
                    // Role claims are removed with their role; the role type has no navigation to
                    // them.
                    _ = b.HasOne(
                            "Microsoft.AspNetCore.Identity.IdentityRole",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "RoleId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserClaim<string>",
                    b =>
                {
                    // User claims are removed with their user.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "UserId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserLogin<string>",
                    b =>
                {
                    // External logins are removed with their user.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "UserId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserRole<string>",
                    b =>
                {
                    // The user-role join cascades from the role side.
                    _ = b.HasOne(
                            "Microsoft.AspNetCore.Identity.IdentityRole",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "RoleId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // It also cascades from the user side, so deleting either one removes the
                    // assignment.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "UserId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Microsoft.AspNetCore.Identity.IdentityUserToken<string>",
                    b =>
                {
                    // User tokens are removed with their user.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Server.Shared.ApplicationUser",
                            null)
                        .WithMany()
                        .HasForeignKey(
                            "UserId")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.Credential",
                    b =>
                {
                    // Optional, with no delete behavior, so the database does not cascade from a
                    // template to its credentials. A template still referenced by credentials can
                    // only be deleted if EF nulls the loaded credentials' CredentialTemplateId
                    // first.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate",
                            "CredentialTemplate")
                        .WithMany(
                            "Credentials")
                        .HasForeignKey(
                            "CredentialTemplateId");

                    // NoAction: the database refuses to delete a team while credentials name it as
                    // owner.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", "Owner")
                        .WithMany()
                        .HasForeignKey(
                            "OwnerId")
                        .OnDelete(DeleteBehavior
                            .NoAction)
                        .IsRequired();

                    // The TeamId reference fills Team.Credentials.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.Team", null)
                        .WithMany(
                            "Credentials")
                        .HasForeignKey(
                            "TeamId");

                    _ = b.Navigation("CredentialTemplate");

                    _ = b.Navigation("Owner");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider",
                    b =>
                {
                    // One-to-one from the base provider row to this subtype row on the shared Id,
                    // with cascade: deleting the CredentialDataProviders row removes the
                    // ConsoleDataProviders row. The same shape repeats for every provider and
                    // tracker subtype below.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ConsoleDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider",
                    b =>
                {
                    // Shared-Id link for the credential-reference subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CredentialReferenceDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider",
                    b =>
                {
                    // Shared-Id link for the crypto subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.CryptoDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();

                    // Optional key reference, with no inverse collection on CredentialKey.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId");

                    // CryptoProperties is owned and table-split into CryptoDataProviders, so its
                    // columns sit beside KeyId in the subtype row.
                    _ = b.OwnsOne("Mitevan.CredentialProvisioning.Core.Models.CryptoProperties", "Crypto", b1 =>
                        {
                            _ = b1.Property<Guid>("CryptoDataProviderId")
                                .HasColumnType("uniqueidentifier");

                            // CipherMode and PaddingMode are nullable ints.
                            _ = b1.Property<int?>("CipherMode")
                                .HasColumnType(
                                    "int");

                            // HashAlgorithm is text.
                            _ = b1.Property<string>("HashAlgorithm")
                                .HasColumnType(
                                    "nvarchar(max)");

                            // Operation is a non-nullable int.
                            _ = b1.Property<int>("Operation")
                                .HasColumnType(
                                    "int");

                            _ = b1.Property<int?>("PaddingMode")
                                .HasColumnType(
                                    "int");

                            // Keyed by the owning provider's Id.
                            _ = b1.HasKey("CryptoDataProviderId");

                            // Same table as the owning subtype.
                            _ = b1.ToTable(
                                "CryptoDataProviders");

                            _ = b1.WithOwner()
                                .HasForeignKey(
                                    "CryptoDataProviderId");
                        });

                    // Each crypto provider must carry its CryptoProperties when saved.
                    _ = b.Navigation("Crypto")
                        .IsRequired();

                    _ = b.Navigation("Key");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider",
                    b =>
                {
                    // Shared-Id link for the database subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DatabaseDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider",
                    b =>
                {
                    // Shared-Id link for the date-time subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.DateTimeDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider",
                    b =>
                {
                    // Shared-Id link for the Excel subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.ExcelDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider",
                    b =>
                {
                    // Shared-Id link for the file subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.FileDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider",
                    b =>
                {
                    // Shared-Id link for the LDAP subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.LdapDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider",
                    b =>
                {
                    // Shared-Id link for the random subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RandomDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider",
                    b =>
                {
                    // Shared-Id link for the REST subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.RestApiDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider",
                    b =>
                {
                    // Shared-Id link for the sequential subtype.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Core.Models.DataProvider.SequentialDataProvider",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker",
                    b =>
                {
                    // Tracker subtypes use the same shared-Id, cascading one-to-one link to the
                    // base tracker row, so deleting a credential or provider removes both tracker
                    // rows.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.ConsoleDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the credential-reference tracker.
                    _ = b.HasOne("Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker", null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.CredentialReferenceDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the crypto tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.CryptoDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the database tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.DatabaseDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the date-time tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.DateTimeDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the Excel tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.ExcelDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the file tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.FileDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the LDAP tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.LdapDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the random tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.RandomDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the REST tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.RestApiDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker",
                    b =>
                {
                    // Shared-Id link for the sequential tracker.
                    _ = b.HasOne(
                            "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProviderTracker",
                            null)
                        .WithOne()
                        .HasForeignKey(
                            "Mitevan.CredentialProvisioning.Server.DataProviders.SequentialDataProviderTracker",
                            "Id")
                        .OnDelete(DeleteBehavior
                            .Cascade)
                        .IsRequired();
                });

            // The closing section maps the inverse collection navigations named in the
            // relationships above.
            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialBase",
                    b =>
                {
                    // CredentialBase.Data holds the values of any credential row.
                    _ = b.Navigation("Data");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataField",
                    b =>
                {
                    // FieldLinks on a data field comes from the required DataFieldId.
                    _ = b.Navigation("FieldLinks");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataFieldLink",
                    b =>
                {
                    // DataConversions comes from FieldLinkId.
                    _ = b.Navigation("DataConversions");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialDataProvider",
                    b =>
                {
                    // A provider exposes both its trackers and its field links.
                    _ = b.Navigation("DataTrackers");

                    _ = b.Navigation("FieldLinks");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.CredentialTemplate",
                    b =>
                {
                    // Template collections: Credentials and DataFields come from
                    // CredentialTemplateId columns, as do DataProviders and
                    // DynamicFragmentTemplates.
                    _ = b.Navigation("Credentials");

                    _ = b.Navigation("DataFields");

                    _ = b.Navigation("DataProviders");

                    _ = b.Navigation("DynamicFragmentTemplates");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.ProductionSet",
                    b =>
                {
                    // ProductionTokens comes from ProductionSetId.
                    _ = b.Navigation("ProductionTokens");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.Team",
                    b =>
                {
                    // Six collections on Team: Credentials, FragmentTemplates, ProductionSets and
                    // TeamMembers are filled through a TeamId column, while CredentialTemplates
                    // and Keys are filled through OwnerId.
                    _ = b.Navigation("CredentialTemplates");

                    _ = b.Navigation("Credentials");

                    _ = b.Navigation("FragmentTemplates");

                    _ = b.Navigation("Keys");

                    _ = b.Navigation("ProductionSets");

                    _ = b.Navigation("TeamMembers");
                });

            modelBuilder.Entity(
                    "Mitevan.CredentialProvisioning.Core.Models.Credential",
                    b =>
                {
                    // Credential's collections are DataTrackers, Fragments and LockEntries, and
                    // each of them cascades from the credential.
                    _ = b.Navigation("DataTrackers");

                    _ = b.Navigation("Fragments");

                    _ = b.Navigation("LockEntries");
                });
            #pragma warning restore 612, 618
        }
    }
}
