using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20261002042734_AddCredentialFragmentTemplateParameters")]
    public partial class AddCredentialFragmentTemplateParameters : Migration
    {
    }
}
