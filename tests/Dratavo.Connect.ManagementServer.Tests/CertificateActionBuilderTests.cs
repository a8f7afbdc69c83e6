/*
 * Checks what the certificate action builder does when a certificate download fails. A semantic
 * engine loads a one-device model whose deploy action takes a PKCS#12 file and its password, and
 * the test looks up that operation. The builder then gets a deploy list with one PKCS#12
 * certificate and a download delegate that always throws. The test expects no deployment action,
 * no used certificate ids, and the certificate still in the list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.SemanticEngine;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class CertificateActionBuilderTests
{
    // The parser reads an action's children in the namespace its Action class declares.
    private const string CameraModel = """
        <?xml version="1.0" encoding="utf-8"?>
        <Domain xmlns="http://www.dratavo.net/connect-definitions" id="test">
          <Devices>
            <Device id="Camera" name="Camera">
              <Modules>
                <Module id="cam">
                  <Actions>
                    <Action id="deployCert" name="Deploy certificate" semanticType="DeployCertificateDeviceAction">
                      <Args xmlns="http://www.vendor.example/connect-definitions">
                        <Arg name="certificate" semanticType="Pkcs12"><DataType xmlns="http://www.dratavo.net/connect-definitions"><SimpleType type="file"/></DataType></Arg>
                        <Arg name="password" semanticType="CertificatePassword"><DataType xmlns="http://www.dratavo.net/connect-definitions"><SimpleType type="string"/></DataType></Arg>
                      </Args>
                    </Action>
                  </Actions>
                </Module>
              </Modules>
            </Device>
          </Devices>
        </Domain>
        """;

    /// <summary>
    /// When the certificate file cannot be downloaded, the device's deploy operation is not taken
    /// as a deployment action and the certificate stays in the list to deploy.
    /// </summary>
    [Fact]
    public async Task FailedCertificateDownloadDoesNotBuildDeployment()
    {
        var engine = SemanticEngineFactory.CreateSemanticEngine();
        // Loading must succeed and the operation must resolve by module and action id, so that a
        // later failure points at the builder and not at the model.
        Assert.True(engine.TryLoadSemanticModelsFromXmlString(CameraModel));
        Assert.True(engine.GetSemanticEntity("Camera").TryGetOperation("cam#deployCert", out var operation));
        // Two inputs show that the certificate and password arguments were both read, even though
        // their Args element sits in a different namespace.
        Assert.Equal(2, operation.InputsDict.Count);
        // Certificate 7 is keyed by its id, and its Pkcs12 category matches the semantic type of
        // the operation's certificate argument.
        var deployList = new Dictionary<int, CertificateDeployTemplate>
        {
            [7] = new() { CertificateCategory = CertificateCategory.Pkcs12, FileStoreType = new FileStoreType { Name = "camera.p12", Url = "https://fs/camera.p12" } }
        };

        // The file store client throws when a download fails.
        var result = await CertificateActionBuilder.BuildInputsForOperationAsync(operation, deployList,
            (_, _, _, _) => throw new FailedOperationException(ErrorCode.FsFailedToForwardRequest, "unreachable"));

        // All three checks are needed together: the result must not count as a deployment, must
        // name no certificate as used, and must leave key 7 in the caller's list for a later
        // attempt.
        Assert.False(result.IsDeploymentAction);
        Assert.Empty(result.CertificateIds);
        Assert.Contains(7, deployList.Keys);
    }
}
