using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20260923135444_OAuth2")]
    public partial class OAuth2 : Migration
    {
        /// <inheritdoc />
        /// The OpenIddict tables of this step were never written as a migration; databases built
        /// with EnsureCreated hold them.
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }
    }
}
