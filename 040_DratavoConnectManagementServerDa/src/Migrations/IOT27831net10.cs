/*
 * Applies an Entity Framework Core migration that overwrites the stored value of ten
 * ApplicationConfigs settings, matched by Key, with paths that start two directories up
 * ('../../'). Down is empty, so reverting this migration leaves the new values in place.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20251208210033_IOT-27831-net-10")]
public partial class IOT27831net10 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The ten UPDATE statements are separated only by line breaks. A key that has no row
        // updates nothing and raises no error.
        var sql = @"
Update ApplicationConfigs set value ='../../Canvases/' Where [Key] = 'canvasesBaseDir'
Update ApplicationConfigs set value ='../../CertifiedDevices/CertifiedDeviceList.xml' Where [Key] = 'certifiedDevicesFile'
Update ApplicationConfigs set value ='../../DeviceImages' Where [Key] = 'deviceImagesDir'
Update ApplicationConfigs set value ='../../DeviceViews/' Where [Key] = 'deviceViewsBaseDir'
Update ApplicationConfigs set value ='../../PropertyRendererDefinitions/' Where [Key] = 'propertyRendererDefinitionsBaseDir'
Update ApplicationConfigs set value ='../../ProtocolDefinitions/' Where [Key] = 'ProtocolBaseDir'
Update ApplicationConfigs set value ='../../SemanticConverters/' Where [Key] = 'semanticConvertersBaseDir'
Update ApplicationConfigs set value ='../../SemanticInterpreters/' Where [Key] = 'semanticInterpretersBaseDir'
Update ApplicationConfigs set value ='../../SemanticModels/' Where [Key] = 'semanticModelsBaseDir'
Update ApplicationConfigs set value ='../../Translations/' Where [Key] = 'translationsBaseDir'";
        
        // The batch is passed as raw SQL with no parameters, and the migration makes no schema
        // change.
        migrationBuilder.Sql(sql);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
