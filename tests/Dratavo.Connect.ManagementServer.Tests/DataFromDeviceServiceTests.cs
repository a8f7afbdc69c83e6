/*
 * Checks that emailing a file saved from a device fetches it through the file store client at the
 * URL stored when the file was saved. A SQLite-backed context holds one device, and the file is
 * recorded for it with AddAsync. The fake file store records the requested URL and answers Not
 * Found, so the assertion rests only on what was requested.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.WebEntities;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DataFromDeviceServiceTests
{
    [Fact]
    public async Task EmailingAFileSavedFromADeviceFetchesItFromTheFileStore()
    {
        using var context = SqliteTables.Create(typeof(Device), typeof(DataFromDevice));
        context.Devices.Add(new Device { Id = 1, Name = "Printer A", InternalId = "printer-a" });
        context.SaveChanges();
        // Only the two configuration reads are answered and any other call throws, so an
        // unexpected dependency on configuration shows up as a failure.
        var config = Fake<IApplicationConfigService>.Create((method, args) => method.Name switch
        {
            nameof(IApplicationConfigService.GetMsFqdnAsync) => Task.FromResult("ms.local"),
            nameof(IApplicationConfigService.GetFileStoreConfigurationAsync) => Task.FromResult(new FileStoreConfiguration("fs.local", "4443", "4080")),
            _ => throw new NotSupportedException(method.Name)
        });
        // The File Store service is not here: the request it would receive is caught, and it
        // answers that the file is gone.
        string? requested = null;
        var fileStore = Fake<IFileStoreClient>.Create((method, args) =>
        {
            // The URL the service asks for is the second argument of the file store call.
            requested = (string)args[1]!;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
        });
        var notifications = Fake<IBrowserNotificationService>.Create((method, args) => null);
        var service = new DataFromDeviceService(new DataFromDeviceDatabaseService(), fileStore, null!, null!, null!, notifications, new MsUrlService(config));
        const string url = "https://fs.local:4443/cm/api/download/0f8fad5b-d9cb-469f-a165-70867728950e";
        // The file is tied to the device through its internal id printer-a, matching the row added
        // above; its URL uses the fs.local host and port 4443 that the configuration reports.
        await service.AddAsync(context, new FileStoreType { Name = "log.csv", Url = url, Size = 10, LastModified = DateTimeOffset.UtcNow }, "logs", "text/csv", 1, null, "printer-a");

        // The row id is read back from the table because it is assigned when the file is added.
        await service.EmailFileFromFileStoreAsync(context, new EmailDataFromDeviceView { Id = context.DataFromDevice.Single().Id, FileName = "log.csv", EmailRecipients = ["ops@example.com"] });

        // Comparing against the same constant shows the stored URL is requested unchanged, with no
        // rewrite of host or port.
        Assert.Equal(url, requested);
    }
}
