/*
 * Entity Framework Core context that holds ASP.NET Core Identity tables, Data Protection key
 * storage, OpenIddict's sets and the provisioning model of templates, credentials, fragments, data
 * providers with their trackers, production sets, tokens and teams. ConfigureConventions maps
 * every string[] property through one converter, and OnConfiguring silences two migration warnings
 * before the base setup runs. OnModelCreating sets relationships and delete behaviors, gives each
 * data provider subtype its own table and stores notifications and conversions with string
 * discriminators. As its last step it makes non-required reference-typed columns nullable.
 * CreateDbIfNotExists runs at startup, optionally dropping the database, then migrating and
 * seeding it through DbInitializer in that order.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;


namespace Mitevan.CredentialProvisioning.Server.Data
{
    /// <summary>
    /// This is the DB context that defines our model then is used to 
    /// generate the db via code-first migrations then query it
    /// </summary>
    /// <param name="options"></param>
    public class CredentialProvisioningContext(DbContextOptions
        <CredentialProvisioningContext> options) :
        IdentityDbContext<ApplicationUser, IdentityRole, string>(options),
        IDataProtectionKeyContext
    {
		/// <summary>
		/// Required by IDataProtectionKeyContext so ASP.NET Core Data Protection can persist its
		/// key ring in this same database.
		/// </summary>
		public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
		public DbSet<CredentialTemplate> CredentialTemplates { get; set; }
        public DbSet<CredentialDataField> CredentialDataFields { get; set; }
        public DbSet<CredentialDataFieldLink> CredentialDataFieldLinks { get; set; }
        public DbSet<FieldDataConversion> FieldDataConversions { get; set; }
        public DbSet<CredentialDataValue> CredentialDataValues { get; set; }

        public DbSet<CredentialFragmentTemplate> CredentialFragmentTemplates { get; set; }

        public DbSet<CredentialDataProvider> CredentialDataProviders { get; set; }
        public DbSet<CredentialDataProviderTracker> CredentialDataProviderTrackers { get; set; }

        /// <summary>
        /// The set name differs from the entity name, and by EF convention the table takes the
        /// set's name, Keys.
        /// </summary>
        public DbSet<CredentialKey> Keys { get; set; }
        public DbSet<Credential> Credentials { get; set; }
        public DbSet<CredentialLockEntry> CredentialLocks { get; set; }

        public DbSet<CredentialFragment> CredentialFragments { get; set; }
        public DbSet<ProductionSet> ProductionSets { get; set; }

        /// <summary>
        /// As with Keys, the table follows the set name AuthTokens rather than the ProductionToken
        /// type.
        /// </summary>
        public DbSet<ProductionToken> AuthTokens { get; set; }
        public DbSet<Team> Teams { get; set; }
        public DbSet<TeamMember> TeamMembers { get; set; }
        public DbSet<OAuthClientOwner> OAuthClientOwners { get; set; }
        public DbSet<ProductionRecord> ProductionRecords { get; set; }

		/// <summary>
		/// A convention here reaches every string[] property in the model, so no entity needs its
		/// own mapping; the comparer type is what change tracking uses to snapshot an array and
		/// tell whether its contents changed.
		/// </summary>
		protected override void ConfigureConventions(ModelConfigurationBuilder configBuilder)
		{
			base.ConfigureConventions(configBuilder);

			configBuilder
				.Properties<string[]>()
				.HaveConversion<
					StringArrayConverter,   // TValueConverter
					StringArrayComparer     // TValueComparer
				>();
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
                    // Both warnings are ignored so that migrating is not stopped or flagged when
                    // the model differs from the latest migration snapshot or when a migration
                    // holds operations that cannot run in a transaction.
                    optionsBuilder.ConfigureWarnings(warnings =>
            {
                warnings.Ignore(RelationalEventId.PendingModelChangesWarning);
                warnings.Ignore(RelationalEventId.NonTransactionalMigrationOperationWarning);
            });
            base.OnConfiguring(optionsBuilder);
        }

        /// <summary>
        /// Defines db constraints, helps EF understand how to structure relationships
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call builds Identity's user, role and claim tables first; the relationships
            // below are added on top of that model.
            base.OnModelCreating(modelBuilder);

            // Owned types have no key of their own; by default their properties are stored as
            // columns of the owner's table.
            modelBuilder.Owned<FragmentDescription>();
            modelBuilder.Entity<CredentialFragment>().OwnsOne(c => c.FragmentDescription);

            // Deleting a fragment template clears the link on fragments that used it instead of
            // deleting those fragments.
            modelBuilder.Entity<CredentialFragment>().HasOne(c => c.FragmentTemplateLink).WithMany().OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<Credential>().HasMany(c => c.Fragments).WithOne(f => f.Credential);
            // A many-to-many with no explicit join entity, so EF creates the join table itself.
            modelBuilder.Entity<Credential>().HasMany(c => c.ProductionSets).WithMany(t => t.Credentials);

            // All notification subtypes share one table; the NotificationType column holds "email"
            // or "rest", and a new subtype needs its own value here.
            modelBuilder.Entity<ProductionSetNotification>()
                .HasDiscriminator<string>("NotificationType")
                .HasValue<EmailProductionSetNotification>("email")
                .HasValue<RestProductionSetNotification>("rest");
            // Deleting a production set deletes its notifications with it.
            modelBuilder.Entity<ProductionSet>().HasMany(p => p.Notifications)
                .WithOne(n => n.ProductionSet)
                .HasForeignKey(n => n.ProductionSetId)
                .OnDelete(DeleteBehavior.Cascade);
			modelBuilder.Entity<ProductionSetNotification>(entity =>
			{
				// The jsonb column type ties this mapping to PostgreSQL.
				entity.Property(n => n.Headers)
					.HasJsonConversion()
					.HasColumnType("jsonb");
			});
			// The request settings are owned, so they become columns of the shared notification
			// table.
			modelBuilder.Entity<RestProductionSetNotification>()
                .OwnsOne(notification => notification.Request);

            // NoAction means the database does not cascade, so a user still referenced as a
            // credential's owner cannot be deleted there.
            modelBuilder.Entity<Credential>().HasOne(c => c.Owner).WithMany().OnDelete(DeleteBehavior.NoAction);

            // No OnDelete is given for these two, so EF's default applies, which depends on
            // whether the foreign key is required.
            modelBuilder.Entity<Credential>().HasMany(c => c.DataTrackers).WithOne(d => d.Credential);
            modelBuilder.Entity<Credential>().HasMany(c => c.LockEntries).WithOne(l => l.Credential);

            // TemplateRelationships

            // static fragment templates have an owned relationship with fragment description
            modelBuilder.Entity<CredentialFragmentTemplate>().OwnsOne(c => c.FragmentDescription);
            // Parameters have no navigation back to the template, so the foreign key is named
            // explicitly; deleting the template deletes its parameters.
            modelBuilder.Entity<CredentialFragmentTemplate>()
                .HasMany(c => c.Parameters)
                .WithOne()
                .HasForeignKey(p => p.CredentialFragmentTemplateId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a credential template removes its links to fragment templates, while a
            // fragment template still linked from a credential template cannot be deleted.
            modelBuilder.Entity<CredentialTemplateFragmentTemplate>().HasOne(c => c.CredentialTemplate).WithMany(c => c.FragmentTemplates).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<CredentialTemplateFragmentTemplate>().HasOne(c => c.FragmentTemplate).WithMany().OnDelete(DeleteBehavior.NoAction);
            modelBuilder.Entity<CredentialTemplateFragmentTemplate>()
                .HasMany(c => c.Parameters)
                .WithOne(p => p.CredentialTemplateFragmentTemplate)
                .HasForeignKey(p => p.CredentialTemplateFragmentTemplateId)
                .OnDelete(DeleteBehavior.Cascade);

            // A parameter still referenced by a template link cannot be deleted; the database
            // takes no action.
            modelBuilder.Entity<CredentialTemplateFragmentTemplateParameter>()
                .HasOne(p => p.Parameter)
                .WithMany()
                .HasForeignKey(p => p.CredentialFragmentTemplateParameterId)
                .OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<CredentialFragmentTemplate>().HasOne(c => c.Owner).WithMany().OnDelete(DeleteBehavior.NoAction);

            // Dynamic fragment templates own a description the same way, stored in their own
            // table's columns.
            modelBuilder.Entity<DynamicFragmentTemplate>().OwnsOne(c => c.FragmentDescription);

            // Deleting a credential template deletes its data providers and data fields, yet its
            // credentials survive with a null template reference.
            modelBuilder.Entity<CredentialTemplate>().HasMany(c => c.DataProviders).WithOne(d => d.CredentialTemplate).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<CredentialTemplate>().HasMany(c => c.DynamicFragmentTemplates).WithOne(d => d.CredentialTemplate);
            modelBuilder.Entity<CredentialTemplate>().HasMany(c => c.DataFields).WithOne(d => d.CredentialTemplate).OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<CredentialTemplate>().HasMany(c => c.Credentials).WithOne(d => d.CredentialTemplate).OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<CredentialDataField>().HasMany(c => c.FieldLinks).WithOne(d => d.DataField);
            modelBuilder.Entity<CredentialDataProvider>().HasMany(c => c.FieldLinks).WithOne(d => d.DataProvider);
            modelBuilder.Entity<CredentialDataProvider>().HasMany(c => c.DataTrackers).WithOne(d => d.DataProvider);

            // Removing the default template leaves the production set in place with no default.
            modelBuilder.Entity<ProductionSet>().HasOne(p => p.DefaultCredentialTemplate).WithMany().OnDelete(DeleteBehavior.SetNull);
            modelBuilder.Entity<ProductionSet>().HasOne(c => c.Owner).WithMany().OnDelete(DeleteBehavior.NoAction);

            modelBuilder.Entity<CredentialDataValue>().HasOne(c => c.DataField).WithMany();

            // Adds OpenIddict's application, authorization, scope and token entities to this
            // model.
            modelBuilder.UseOpenIddict();
            // Giving each derived provider and tracker its own table makes EF use table-per-type:
            // shared columns stay in the base table and each subtype row is joined to it by key.
            modelBuilder.Entity<SequentialDataProvider>().ToTable("SequentialDataProviders");
            modelBuilder.Entity<SequentialDataProviderTracker>().ToTable("SequentialDataProviderTrackers");
            modelBuilder.Entity<RandomDataProvider>().ToTable("RandomDataProviders");
            modelBuilder.Entity<RandomDataProviderTracker>().ToTable("RandomDataProviderTrackers");
            modelBuilder.Entity<CredentialReferenceDataProvider>().ToTable("CredentialReferenceDataProviders");
            modelBuilder.Entity<CredentialReferenceDataProviderTracker>().ToTable("CredentialReferenceDataProviderTrackers");
            modelBuilder.Entity<LdapDataProvider>().ToTable("LdapDataProviders");
            modelBuilder.Entity<LdapDataProviderTracker>().ToTable("LdapDataProviderTrackers");
            modelBuilder.Entity<DatabaseDataProvider>().ToTable("DatabaseDataProviders");
            modelBuilder.Entity<DatabaseDataProviderTracker>().ToTable("DatabaseDataProviderTrackers");
            modelBuilder.Entity<FileDataProvider>().ToTable("FileDataProviders");
            modelBuilder.Entity<FileDataProviderTracker>().ToTable("FileDataProviderTrackers");
            modelBuilder.Entity<ExcelDataProvider>().ToTable("ExcelDataProviders");
            modelBuilder.Entity<ExcelDataProviderTracker>().ToTable("ExcelDataProviderTrackers");
			modelBuilder.Entity<DateTimeDataProvider>().ToTable("DateTimeDataProviders");
            modelBuilder.Entity<DateTimeDataProviderTracker>().ToTable("DateTimeDataProviderTrackers");
            modelBuilder.Entity<CryptoDataProvider>().ToTable("CryptoDataProviders");
            // Crypto settings are owned by the crypto provider, so they are stored alongside that
            // provider's row.
            modelBuilder.Entity<CryptoDataProvider>().OwnsOne(c => c.Crypto);
            modelBuilder.Entity<CryptoDataProviderTracker>().ToTable("CryptoDataProviderTrackers");
            modelBuilder.Entity<RestApiDataProvider>().ToTable("RestApiDataProviders");
            modelBuilder.Entity<RestApiDataProvider>()
                .OwnsOne(provider => provider.Request);
            modelBuilder.Entity<RestApiDataProviderTracker>().ToTable("RestApiDataProviderTrackers");
            modelBuilder.Entity<SoapApiDataProvider>().ToTable("SoapApiDataProviders");
            modelBuilder.Entity<SoapApiDataProviderTracker>().ToTable("SoapApiDataProviderTrackers");
            modelBuilder.Entity<ConsoleDataProvider>().ToTable("ConsoleDataProviders");
            modelBuilder.Entity<ConsoleDataProviderTracker>().ToTable("ConsoleDataProviderTrackers");
			// FieldDataConversion inheritance
			modelBuilder.Entity<FieldDataConversion>()
                .HasDiscriminator<string>("conversionType")
                .HasValue<HexStringToNumberDataConversion>("hexStringToNumber")
                .HasValue<InverseHexStringDataConversion>("inverseHexString")
                .HasValue<NumberToHexStringDataConversion>("numberToHex")
                .HasValue<ToLowerDataConversion>("toLower")
                .HasValue<ToUpperDataConversion>("toUpper")
                .HasValue<ConcatDataConversion>("concat")
                .HasValue<SubStringDataConversion>("subString")
                .HasValue<PadLeftDataConversion>("padLeft")
                .HasValue<PadRightDataConversion>("padRight")
                .HasValue<EqualsDataConversion>("equals")
                .HasValue<Base64EncodeDataConversion>("base64encode")
                .HasValue<Base64DecodeDataConversion>("base64decode")
                .HasValue<StringToHexStringDataConversion>("strtohexstr")
                .HasValue<HexStringToStringDataConversion>("hexstrtostr")
                .HasValue<TruncateRightDataConversion>("truncateRight")
                .HasValue<DecimalAdditionDataConversion>("decimalAddition")
                .HasValue<DateTimeFormatDataConversion>("datetimeFormat");

            // The model's classes compile with nullable annotations, which would make each of
            // their string (and string array) columns NOT NULL; as in the migrations, only
            // [Required] ones are.
            foreach (var property in modelBuilder.Model.GetEntityTypes()
                         .Where(t => t.ClrType.Namespace?.StartsWith("Mitevan.") == true)
                         .SelectMany(t => t.GetDeclaredProperties())
                         .Where(p => !p.ClrType.IsValueType && p.PropertyInfo != null && !p.IsKey() && !p.IsForeignKey()
                                     && p.PropertyInfo.GetCustomAttribute<System.ComponentModel.DataAnnotations.RequiredAttribute>() == null))
            {
                // Only entity types in Mitevan namespaces are touched, so Identity and OpenIddict
                // keep their own rules; keys, foreign keys, value types and [Required] properties
                // are skipped. GetDeclaredProperties visits each inherited property only once, on
                // the type that declares it. Running last, this setting overrides nullability set
                // earlier in this method; for example, a non-[Required] string Name becomes a
                // nullable column.
                property.IsNullable = true;
            }
        }

        /// <summary>
        /// The context is resolved from a new scope because it is a scoped service and no request
        /// scope exists at startup. A true force drops all data first. Any exception is logged and
        /// not rethrown, so the caller cannot tell from this method whether the database is ready.
        /// </summary>
        public static async Task CreateDbIfNotExists(IHost host, bool force = false)
        {
            // Disposing the scope at the end of the method also disposes the context it created.
            using var scope = host.Services.CreateScope();
            var services = scope.ServiceProvider;
            try
            {
                CredentialProvisioningContext context = services.GetRequiredService<CredentialProvisioningContext>();
                if (force)
                {
                    // Drops the whole database, including Identity users, OpenIddict records and
                    // the data protection keys.
                    await context.Database.EnsureDeletedAsync();
                }
                // Schema creation or migration must finish before Initialize seeds data into those
                // tables.
                await DbInitializer.CreateOrMigrate(context, services);
                await DbInitializer.Initialize(services);
            }
            catch (Exception ex)
            {
                // The logger comes from the same scope, so logging still works when the failure
                // happened while resolving or using the context.
                var logger = services.GetRequiredService<ILogger<CredentialProvisioningContext>>();
                logger.LogError(ex, "An error occurred creating the DB.");
            }
        }
    }

}
