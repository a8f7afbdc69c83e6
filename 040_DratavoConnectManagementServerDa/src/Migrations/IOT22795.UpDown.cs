/*
 * Changes the schema of dbo.ConnectCertificates as an Entity Framework Core migration. Up lets
 * ExpiryDate hold NULL and makes NULL its default in place of a fixed minimum-date default, then
 * adds a required IsFromTrustStore bit column. Down undoes both steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT22795 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the column's nullability and default change here, so inserts that give no
            // expiry now store NULL rather than the minimum date.
            migrationBuilder.AlterColumn<DateTimeOffset>(
                name: "ExpiryDate",
                table: "ConnectCertificates",
                type: "datetimeoffset",
                schema: "dbo",
                nullable: true,
                defaultValueSql: "NULL",
                oldClrType: typeof(DateTimeOffset),
                oldType: "datetimeoffset",
                oldDefaultValueSql: "('0001-01-01T00:00:00.000+00:00')");
                
            // Because the new column is non-nullable, the false default gives every existing row a
            // value when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsFromTrustStore",
                table: "ConnectCertificates",
                type: "bit",
                schema: "dbo",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removing the added column first mirrors Up in reverse.
            migrationBuilder.DropColumn(
                name: "IsFromTrustStore",
                table: "ConnectCertificates",
                schema: "dbo");
                
            // Makes ExpiryDate required again and brings back the minimum-date default that Up
            // replaced with NULL.
            migrationBuilder.AlterColumn<DateTimeOffset>(
                name: "ExpiryDate",
                table: "ConnectCertificates",
                type: "datetimeoffset",
                schema: "dbo",
                nullable: false,
                defaultValueSql: "('0001-01-01T00:00:00.000+00:00')",
                oldClrType: typeof(DateTimeOffset),
                oldType: "datetimeoffset",
                oldNullable: true,
                oldDefaultValueSql: "NULL");
        }
    }
}
