using System.Linq;
using Dratavo.Scim.Models.Schema;
using Dratavo.Scim.Models.Schema.Error;
using Newtonsoft.Json.Linq;
using ScimJson;
using Xunit;

public class ScimJsonTests
{
    private const string CoreUser = "urn:ietf:params:scim:schemas:core:2.0:User";

    [Fact]
    public void UserFromAProvisioningClientReadsAndWritesWithScimNames()
    {
        // The wire names are SCIM's own: externalId maps to ExternalIdentifier.
        const string body = "{\"schemas\":[\"" + CoreUser + "\"],\"externalId\":\"ext-1\",\"userName\":\"jdoe\"," +
            "\"name\":{\"givenName\":\"John\",\"familyName\":\"Doe\"},\"emails\":[{\"primary\":true,\"value\":\"j@x.test\"}]," +
            "\"roles\":[{\"value\":\"7\",\"display\":\"Admin\"}],\"active\":true}";

        User user = NewtonsoftScimWrapper.Deserialize<User>(body);
        JObject written = JObject.Parse(NewtonsoftScimWrapper.Serialize(user));

        Assert.Equal(("ext-1", "jdoe", "Doe", "j@x.test", "7"),
            (user.ExternalIdentifier, user.UserName, user.Name.FamilyName, user.Emails.Single().Value, user.Roles.Single().Value));
        Assert.Equal(new[] { CoreUser }, written["schemas"].ToObject<string[]>());
        Assert.Equal("jdoe", (string)written["userName"]);
        // meta.resourceType is written even though the input had no meta.
        Assert.Equal("User", (string)written["meta"]["resourceType"]);
    }

    [Fact]
    public void ExtensionAttributesTravelUnderTheirSchemaName()
    {
        var group = new Group { DisplayName = "Ops" };
        // The value is keyed by its schema URN, and after the round trip it is read back under
        // that same name.
        group.CustomAttributes = NewtonsoftScimWrapper.ToJTokenDictionary("urn:ext:roles", new[] { 1, 2 });

        Group read = NewtonsoftScimWrapper.Deserialize<Group>(NewtonsoftScimWrapper.Serialize(group));

        Assert.True(NewtonsoftScimWrapper.TryGetValueFromJTokenDictionary(read.CustomAttributes, "urn:ext:roles", out int[] roles));
        Assert.Equal(new[] { 1, 2 }, roles);
        // A missing schema name gives false and the default value, which is null for an array.
        Assert.False(NewtonsoftScimWrapper.TryGetValueFromJTokenDictionary(read.CustomAttributes, "urn:other", out int[] none));
        Assert.Null(none);
    }

    [Fact]
    public void ErrorCarriesTheScimErrorSchema()
    {
        // No schemas value is set here, yet the written error carries the SCIM error schema URN.
        // Status travels as a string.
        JObject error = JObject.Parse(NewtonsoftScimWrapper.Serialize(new ScimError { Detail = "userName missing", Status = "400" }));

        Assert.Equal("urn:ietf:params:scim:api:messages:2.0:Error", (string)error["schemas"][0]);
        Assert.Equal(("userName missing", "400"), ((string)error["detail"], (string)error["status"]));
    }
}
