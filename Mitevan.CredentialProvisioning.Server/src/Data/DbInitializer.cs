/*
 * Prepares the database schema and seeds a fresh database once. CreateOrMigrate either applies
 * migrations or creates the schema directly, depending on DatabaseSettings.UseMigration.
 * Initialize stops early if any user exists. Otherwise it creates every role, then an admin user
 * holding four roles, then a team owned by that user, and finally default credential keys and
 * imported templates owned by that team. All helpers resolve their services from the same
 * IServiceProvider, and the team id returned by EnsureTeam is passed on as the owner for the key
 * and template steps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mitevan.CredentialProvisioning.Server.Services;

namespace Mitevan.CredentialProvisioning.Server.Data
{
    public static class DbInitializer
    {
        public static async Task CreateOrMigrate(CredentialProvisioningContext context, IServiceProvider services)
        {
            var dbSettings = services.GetRequiredService<IOptions<DatabaseSettings>>().Value;
            // Use this if you are using migration files.
            if (dbSettings.UseMigration)
                await context.Database.MigrateAsync();
            else
                await context.Database.EnsureCreatedAsync();

        }
        public static async Task Initialize(IServiceProvider? services)
        {
            using (var context = new CredentialProvisioningContext(
                       services.GetRequiredService<DbContextOptions<CredentialProvisioningContext>>()))
            {
                // Any existing user counts as a seeded database, so roles, team, keys and
                // templates are all skipped even if some of them are absent.
                if (context.Users.Any())
                    return;

                var logger =
                    services.GetService<ILogger<CredentialProvisioningContext>>();
                // GetService returns null when no logger is registered, so logging is simply
                // skipped rather than failing.
                if(logger != null)
                    logger.LogInformation("Seeding Database...");

                // Roles are created before the user so the role assignments below find them; each
                // assignment also creates its role if it is missing.
                await InitializeRoles(services);

                // The returned value is the user's Id as a string, used both for role assignment
                // and as the team member's UserId.
                var adminID = await EnsureUser(services, "P@ssword1", "demo@vendor.example");
                await EnsureRole(services, adminID, "Administrator");
                await EnsureRole(services, adminID, "TemplateManager");
                await EnsureRole(services, adminID, "CredentialManager");
                await EnsureRole(services, adminID, "User");

                // If any team already exists it is reused and the admin is not added to it.
                var teamId = await EnsureTeam(services, "My Company", new[] { adminID });

                await InitializeDefaultKeys(teamId, services);
                await ImportTemplates(teamId, services);
            }
        }

        private static async Task InitializeDefaultKeys(Guid teamId, IServiceProvider? services)
        {
            var keyService = services.GetService<ICredentialKeyService>();

            // Nothing is seeded when no ICredentialKeyService is registered. The fixed Ids give
            // these keys the same identity in every seeded database.
            if (keyService != null)
            {
                await keyService.Create(new CredentialKey()
                {
                    Id = Guid.Parse("b3c7c11d-4bf2-414a-f33f-08dba8bbb74f"),
                    Name = "Default 2K3DES",
                    KeyType = "2k3des",
                    KeyStoreType = "database",
                    Value = "00000000000000000000000000000000",
                    OwnerId = teamId,
                    Tags = new[] { "default", }
                });
                await keyService.Create(new CredentialKey()
                {
                    Id = Guid.Parse("929ea4b4-57ee-4b48-f33e-08dba8bbb74f"),
                    Name = "Default AES128",
                    KeyType = "aes128",
                    KeyStoreType = "database",
                    Value = "00000000000000000000000000000000",
                    OwnerId = teamId,
                    Tags = new[] { "default", }
                });
            }
        }

        private static async Task InitializeRoles(IServiceProvider? services)
        {
            // This should be synced with the list in Authorization/Definitions/Roles.cs
            var roleNames = Roles.GetAll();

            foreach (var role in roleNames)
            {
                // EnsureRole creates only missing roles, so a repeated name in the list does no
                // harm.
                await EnsureRole(services, role);
            }
        }
        
        private static async Task ImportTemplates(Guid teamId, IServiceProvider? services)
        {
            var importService = services.GetService<ExportService>();
            var dbSettings = services?.GetService<IOptions<DatabaseSettings>>()?.Value;
            var importPath = dbSettings?.ImportPath;
            
            // Import runs only when ImportPath is non-empty, the directory exists and
            // ExportService is registered; otherwise the method does nothing.
            if (!string.IsNullOrEmpty(importPath)
                && System.IO.Directory.Exists(importPath)
                && importService != null)
            {
                // Only top-level files are read. An exception from Import propagates and stops the
                // remaining files.
                var files = System.IO.Directory.GetFiles(importPath);
                
                foreach (var file in files)
                {
                    // The using block disposes the stream even if Import throws.
                    using (var stream = System.IO.File.OpenRead(file))
                    {
                        if (stream != null)
                        {
                            await importService.Import(stream, teamId, new ImportOptions());
                            stream.Close();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks the user up by name and creates one only if none is found. The same value becomes
        /// both UserName and Email, and EmailConfirmed is set so no confirmation step is needed.
        /// </summary>
        private static async Task<string> EnsureUser(IServiceProvider? services, string testUserPw, string UserName)
        {
            var userManager = services.GetService<UserManager<ApplicationUser>>();
            if (userManager == null) {
                throw new Exception("userManager is null");
            }

            var user = await userManager.FindByNameAsync(UserName);
            if (user == null)
            {
                user = new ApplicationUser
                {
                    UserName = UserName,
                    Email = UserName,
                    EmailConfirmed = true
                };
                await userManager.CreateAsync(user, testUserPw);
            }

            if (user == null)
            {
                throw new Exception("The password is probably not strong enough!");
            }

            return user.Id.ToString();
        }

        /// <summary>
        /// Makes sure the role exists, then adds the user found by id to it. AddToRoleAsync reports
        /// failure in the returned IdentityResult rather than throwing, and the callers here ignore
        /// that result.
        /// </summary>
        private static async Task<IdentityResult> EnsureRole(IServiceProvider? services, string userId, string role)
        {
            await EnsureRole(services, role);

            var userManager = services.GetService<UserManager<ApplicationUser>>();
            if (userManager == null) {
                throw new Exception("userManager is null");
            }

            var user = await userManager.FindByIdAsync(userId);

            if (user == null) {
                throw new Exception("The user's password was probably not strong enough!");
            }

            return await userManager.AddToRoleAsync(user, role);
        }

        private static async Task<IdentityResult> EnsureRole(IServiceProvider services, string role)
        {
            var roleManager = services.GetService<RoleManager<IdentityRole>>();
            if (roleManager == null)
            {
                throw new Exception("roleManager null");
            }

            // IR stays null when the role already exists, so callers cannot rely on a non-null
            // result.
            IdentityResult IR = null;
            var roleExist = await roleManager.RoleExistsAsync(role);
            if (!roleExist)
            {
                IR = await roleManager.CreateAsync(new IdentityRole(role));
            }

            return IR;
        }

        static async Task<Guid> EnsureTeam(IServiceProvider? services, string teamName, string[] members = null)
        {
            var teamSvc = services.GetService<ITeamService>();
            if (teamSvc == null)
            {
                throw new Exception("Team service is null");
            }

            // This checks only whether any team exists, not whether one has this name. If one is
            // found, its Id is returned and teamName and members are ignored.
            var team = teamSvc.GetAll(null).FirstOrDefault();

            if (team == null)
            {
                team = new Team() { Name = teamName };
                await teamSvc.Create(team);

                if (members != null)
                {
                    foreach (var user in members)
                    {
                        // Every listed member is added with Owner permission.
                        await teamSvc.AddMember(new TeamMember() { TeamId = team.Id, Team = team, UserId = user, Permission = Permissions.Owner });
                    }
                }
            }

            return team.Id;
        }
    }
}
