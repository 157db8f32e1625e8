using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20240410034748_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        
    }
}
