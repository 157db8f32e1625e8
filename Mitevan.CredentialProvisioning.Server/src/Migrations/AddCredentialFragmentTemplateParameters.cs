#nullable disable

using System;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    public partial class AddCredentialFragmentTemplateParameters : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // On SQLite, foreign key enforcement is switched off for the connection while the
            // schema is reshaped and switched back on at the end of the method.
            if (migrationBuilder.IsSqlite())
            {
                migrationBuilder.Sql("PRAGMA foreign_keys = OFF;", suppressTransaction: true);
            }

            // CredentialFragments.FragmentTemplateId is repurposed to reference the new link
            // table: declare the link rows for existing data first, then point the columns at
            // them. The implicit join table is dropped at the end.
            migrationBuilder.DropForeignKey(
                name: "FK_CredentialFragments_CredentialFragmentTemplates_FragmentTemplateId",
                table: "CredentialFragments");

            // A rename keeps the stored values. Until the update statements below run,
            // FragmentTemplateLinkId still holds each fragment's old fragment template id, which
            // is the value those statements join on.
            migrationBuilder.RenameColumn(
                name: "FragmentTemplateId",
                table: "CredentialFragments",
                newName: "FragmentTemplateLinkId");

            // The index moves with the column under its new name, so no index is dropped or
            // rebuilt here.
            migrationBuilder.RenameIndex(
                name: "IX_CredentialFragments_FragmentTemplateId",
                table: "CredentialFragments",
                newName: "IX_CredentialFragments_FragmentTemplateLinkId");

            // Parameter definitions that belong to a fragment template. The owning template id is
            // nullable, and deleting a fragment template deletes its parameters through the
            // cascade below.
            migrationBuilder.CreateTable(
                name: "CredentialFragmentTemplateParameter",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    DefaultValue = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    CredentialFragmentTemplateId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CredentialFragmentTemplates_Parameters", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CredentialFragmentTemplateParameter_CredentialFragmentTemplates_CredentialFragmentTemplateId",
                        column: x => x.CredentialFragmentTemplateId,
                        principalTable: "CredentialFragmentTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The link gets its own Id rather than a composite key. No unique index is put on the
            // (CredentialTemplateId, FragmentTemplateId) pair, so the schema lets one credential
            // template list the same fragment template more than once.
            migrationBuilder.CreateTable(
                name: "CredentialTemplateFragmentTemplate",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CredentialTemplateId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FragmentTemplateId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Position = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    LastUpdate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Rows copied from the old join table do not set Position, so every existing
                    // link starts at the default 0.
                    table.PrimaryKey("PK_CredentialTemplateFragmentTemplate", x => x.Id);
                    // With NoAction, deleting a fragment template that is still linked to a
                    // credential template is refused while foreign keys are enforced.
                    table.ForeignKey(
                        name: "FK_CredentialTemplateFragmentTemplate_CredentialFragmentTemplates_FragmentTemplateId",
                        column: x => x.FragmentTemplateId,
                        principalTable: "CredentialFragmentTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                    // Deleting a credential template removes its links. Through the cascade on the
                    // parameter value table and the SetNull key added at the end, it also removes
                    // their parameter values and clears the fragments that pointed at them.
                    table.ForeignKey(
                        name: "FK_CredentialTemplateFragmentTemplate_CredentialTemplates_CredentialTemplateId",
                        column: x => x.CredentialTemplateId,
                        principalTable: "CredentialTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds the value a given link assigns to one parameter definition of its fragment
            // template.
            migrationBuilder.CreateTable(
                name: "CredentialTemplateFragmentTemplateParameter",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CredentialTemplateFragmentTemplateId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CredentialFragmentTemplateParameterId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(4000)", nullable: true),
                    LastUpdate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CredentialTemplateFragmentTemplate_Parameters", x => x.Id);
                    // Parameter values live and die with their link.
                    table.ForeignKey(
                        name: "FK_CredentialTemplateFragmentTemplateParameter_CredentialTemplateFragmentTemplate_CredentialTemplateFragmentTemplateId",
                        column: x => x.CredentialTemplateFragmentTemplateId,
                        principalTable: "CredentialTemplateFragmentTemplate",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // With NoAction, a parameter definition that still has values on some link
                    // cannot be deleted while foreign keys are enforced.
                    table.ForeignKey(
                        name: "FK_CredentialTemplateFragmentTemplateParameter_CredentialFragmentTemplateParameter_CredentialFragmentTemplateParameterId",
                        column: x => x.CredentialFragmentTemplateParameterId,
                        principalTable: "CredentialFragmentTemplateParameter",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.NoAction);
                });

            // Each of these indexes covers one foreign key column of the new tables, so joins and
            // cascades on those keys do not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_CredentialFragmentTemplateParameter_CredentialFragmentTemplateId",
                table: "CredentialFragmentTemplateParameter",
                column: "CredentialFragmentTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_CredentialTemplateFragmentTemplate_CredentialTemplateId",
                table: "CredentialTemplateFragmentTemplate",
                column: "CredentialTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_CredentialTemplateFragmentTemplate_FragmentTemplateId",
                table: "CredentialTemplateFragmentTemplate",
                column: "FragmentTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_CredentialTemplateFragmentTemplateParameter_CredentialFragmentTemplateParameterId",
                table: "CredentialTemplateFragmentTemplateParameter",
                column: "CredentialFragmentTemplateParameterId");

            migrationBuilder.CreateIndex(
                name: "IX_CredentialTemplateFragmentTemplateParameter_CredentialTemplateFragmentTemplateId",
                table: "CredentialTemplateFragmentTemplateParameter",
                column: "CredentialTemplateFragmentTemplateId");

            // Populate the new link rows from the implicit join data.
            if (migrationBuilder.IsSqlite())
            {
                // Creates one link per row of the old join table, with its Id and LastUpdate
                // generated inside SQLite. The Id is random text in the 8-4-4-4-12 hyphenated
                // layout, with '4' at the start of the third group, upper-cased to match how EF
                // Core's SQLite provider writes Guid text. CURRENT_TIMESTAMP supplies the UTC
                // time.
                migrationBuilder.Sql(
                    "INSERT INTO CredentialTemplateFragmentTemplate (Id, CredentialTemplateId, FragmentTemplateId, LastUpdate) " +
                    "SELECT upper(lower(hex(randomblob(4))) || '-' || lower(hex(randomblob(2))) || '-4' || substr(lower(hex(randomblob(2))), 2) || '-' || substr('89ab', abs(random()) % 4 + 1, 1) || substr(lower(hex(randomblob(2))), 2) || '-' || lower(hex(randomblob(6)))), CredentialTemplateId, FragmentTemplatesId, CURRENT_TIMESTAMP " +
                    "FROM CredentialFragmentTemplateCredentialTemplate");

                // A correlated subquery finds the link whose credential template is the fragment's
                // credential's template and whose fragment template is the id still in the column.
                // For example, a fragment of credential C (template T) holding F gets the Id of
                // the link (T, F). The EXISTS filter leaves unmatched fragments untouched for the
                // clearing statement below. If several links match, the subquery keeps whichever
                // row SQLite returns first.
                migrationBuilder.Sql(
                    "UPDATE CredentialFragments SET FragmentTemplateLinkId = (" +
                    "SELECT l.Id FROM CredentialBase c INNER JOIN CredentialTemplateFragmentTemplate l " +
                    "ON l.CredentialTemplateId = c.CredentialTemplateId AND l.FragmentTemplateId = CredentialFragments.FragmentTemplateLinkId " +
                    "WHERE c.Id = CredentialFragments.CredentialId) " +
                    "WHERE EXISTS (SELECT 1 FROM CredentialBase c INNER JOIN CredentialTemplateFragmentTemplate l " +
                    "ON l.CredentialTemplateId = c.CredentialTemplateId AND l.FragmentTemplateId = CredentialFragments.FragmentTemplateLinkId " +
                    "WHERE c.Id = CredentialFragments.CredentialId)");
            }
            else
            {
                // The SQL Server path does the same copy, with NEWID() and SYSUTCDATETIME()
                // supplying the Id and UTC timestamp.
                migrationBuilder.Sql(
                    "INSERT INTO CredentialTemplateFragmentTemplate (Id, CredentialTemplateId, FragmentTemplateId, LastUpdate) " +
                    "SELECT NEWID(), CredentialTemplateId, FragmentTemplatesId, SYSUTCDATETIME() " +
                    "FROM CredentialFragmentTemplateCredentialTemplate");

                // An inner-join UPDATE touches only fragments with a matching link, and those
                // without one are cleared by the statement below. If one credential template listed
                // the same fragment template twice, the join would match several rows and the
                // result would not be deterministic.
                migrationBuilder.Sql(
                    "UPDATE cf SET FragmentTemplateLinkId = l.Id " +
                    "FROM CredentialFragments cf " +
                    "INNER JOIN CredentialBase c ON cf.CredentialId = c.Id " +
                    "INNER JOIN CredentialTemplateFragmentTemplate l ON l.CredentialTemplateId = c.CredentialTemplateId AND l.FragmentTemplateId = cf.FragmentTemplateLinkId");
            }

            // A fragment with no matching link still holds an old fragment template id, which is
            // not a link id, so its reference is cleared as if its link had been deleted.
            migrationBuilder.Sql(
                "UPDATE CredentialFragments SET FragmentTemplateLinkId = NULL " +
                "WHERE FragmentTemplateLinkId NOT IN (SELECT Id FROM CredentialTemplateFragmentTemplate)");

            // The old join table is dropped only after its rows have been copied into links.
            // Dropping it earlier would leave the insert statements above with nothing to read.
            migrationBuilder.DropTable(
                name: "CredentialFragmentTemplateCredentialTemplate");

            // The key is added only after every non-null value has been turned into an existing
            // link id or cleared, so existing rows already satisfy it. SetNull means that deleting
            // a link leaves its fragments in place with no link.
            migrationBuilder.AddForeignKey(
                name: "FK_CredentialFragments_CredentialTemplateFragmentTemplate_FragmentTemplateLinkId",
                table: "CredentialFragments",
                column: "FragmentTemplateLinkId",
                principalTable: "CredentialTemplateFragmentTemplate",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Enforcement is restored only after the new key exists and the data matches it.
            if (migrationBuilder.IsSqlite())
            {
                migrationBuilder.Sql("PRAGMA foreign_keys = ON;", suppressTransaction: true);
            }
        }
    }
}
