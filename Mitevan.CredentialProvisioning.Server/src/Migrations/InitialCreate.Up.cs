/*
 * Builds two many-to-many link tables, each holding nothing but a pair of non-null uuid keys. Each
 * table's primary key spans both columns, and each column is a foreign key to another table with
 * cascade delete, so removing a row on either side also removes its link rows. The tables named as
 * principals must exist when these statements run.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Joins credential templates to fragment templates, so one template can list many
            // fragments and one fragment can serve many templates.
            migrationBuilder.CreateTable(
                name: "CredentialFragmentTemplateCredentialTemplate",
                columns: table => new
                {
                    CredentialTemplateId = table.Column<Guid>(type: "uuid", nullable: false),
                    FragmentTemplatesId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Because the key covers both columns, a given template and fragment pair can
                    // be stored only once; a repeated insert of the same pair fails.
                    table.PrimaryKey("PK_CredentialFragmentTemplateCredentialTemplate", x => new { x.CredentialTemplateId, x.FragmentTemplatesId });
                    // Deleting a fragment template removes only its link rows here, not the
                    // credential templates it was linked to.
                    table.ForeignKey(
                        name: "FK_CredentialFragmentTemplateCredentialTemplate_CredentialFragmentTemplates_FragmentTemplatesId",
                        column: x => x.FragmentTemplatesId,
                        principalTable: "CredentialFragmentTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_CredentialFragmentTemplateCredentialTemplate_CredentialTemplates_CredentialTemplateId",
                        column: x => x.CredentialTemplateId,
                        principalTable: "CredentialTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Joins rows of CredentialBase to production sets, following the same pattern as the
            // table above.
            migrationBuilder.CreateTable(
                name: "CredentialProductionSet",
                columns: table => new
                {
                    CredentialsId = table.Column<Guid>(type: "uuid", nullable: false),
                    ProductionSetsId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Key order puts CredentialsId first, so each credential and production set
                    // pair is stored at most once.
                    table.PrimaryKey("PK_CredentialProductionSet", x => new { x.CredentialsId, x.ProductionSetsId });
                    table.ForeignKey(
                        name: "FK_CredentialProductionSet_CredentialBase_CredentialsId",
                        column: x => x.CredentialsId,
                        principalTable: "CredentialBase",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a production set removes its link rows while the credentials
                    // themselves stay.
                    table.ForeignKey(
                        name: "FK_CredentialProductionSet_ProductionSets_ProductionSetsId",
                        column: x => x.ProductionSetsId,
                        principalTable: "ProductionSets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
