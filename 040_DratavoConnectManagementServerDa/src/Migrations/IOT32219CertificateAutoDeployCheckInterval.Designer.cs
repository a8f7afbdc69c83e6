using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
public partial class IOT32219CertificateAutoDeployCheckInterval : Migration
{
}
