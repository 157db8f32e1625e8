using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CredentialProvisioningContext))]
    [Migration("20261114121119_AddProductionSetNotificationCollection")]
    public partial class AddProductionSetNotificationCollection : Migration
    {
    }
}
