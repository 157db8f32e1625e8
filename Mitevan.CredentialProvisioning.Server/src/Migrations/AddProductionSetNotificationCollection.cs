/*
 * Adds a ProductionSetNotifications table in which each row belongs to one production set, linked
 * by a cascading foreign key and indexed on that link. Up creates the table with its key and
 * constraint first, then builds the index on the referencing column, so the index step relies on
 * the table already existing.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Mitevan.CredentialProvisioning.Server.Migrations
{
    /// <inheritdoc />
    public partial class AddProductionSetNotificationCollection : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only Id, ProductionSetId, NotificationKey and NotificationType are required; every
            // other column is nullable, so a notification fills only the fields its kind uses.
            // NotificationKey's type is picked per provider: "text" under SQLite, "nvarchar(max)"
            // otherwise. The other columns use fixed SQL Server type names whose sizes match their
            // maxLength, so NotificationType, for example, is capped at 34 characters.
            migrationBuilder.CreateTable(
                name: "ProductionSetNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ProductionSetId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    NotificationKey = table.Column<string>(type: migrationBuilder.IsSqlite() ? "text" : "nvarchar(max)", nullable: false),
                    NotificationType = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    CorrelationId = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    DisplayText = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    TrackingSteps = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    ProductionPath = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    CodeWordCount = table.Column<int>(type: "int", nullable: true),
                    CardAlias = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    CardUid = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    FailureDetails = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    SubscriberZipLabel = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    SubscriberFactoryUidLabel = table.Column<string>(type: "nvarchar(4000)", maxLength: 4000, nullable: true),
                    QrCodeWidth = table.Column<int>(type: "int", nullable: true),
                    HasQrCode = table.Column<bool>(type: "bit", nullable: true),
                    KeyExchangeCodeRunIndex = table.Column<int>(type: "int", nullable: true),
                    KeyExchangeCodeItemIndex = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone forms the primary key and no default is set here, so each inserted
                    // row needs its own unique Guid.
                    table.PrimaryKey("PK_ProductionSetNotifications", x => x.Id);
                    // Deleting a ProductionSets row also removes its notifications, and inserting
                    // a notification whose ProductionSetId matches no ProductionSets.Id fails.
                    table.ForeignKey(
                        name: "FK_ProductionSetNotifications_ProductionSets_ProductionSetId",
                        column: x => x.ProductionSetId,
                        principalTable: "ProductionSets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index is not unique, because one set can have many notifications; it speeds up
            // lookups by set and the cascade delete.
            migrationBuilder.CreateIndex(
                name: "IX_ProductionSetNotifications_ProductionSetId",
                table: "ProductionSetNotifications",
                column: "ProductionSetId");
        }
    }
}
