using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dratavo.CompanyHub;
using Dratavo.Diagnostics;
using Dratavo.Tools;
using Dratavo.Utilities.Collections;
using Xunit;

namespace Dratavo.Foundation.Utilities.Tests
{
    public class CompanyHubTests
    {
        [Fact]
        public void EnrollmentTokenTravelsAsBase64AndAsAetx()
        {
            var token = new AppEnrollToken(true);
            Assert.True(token.Valid);

            var fromBase64 = new AppEnrollToken { Base64 = token.Base64 };
            Assert.Equal(token.Xml, fromBase64.Xml);
            Assert.Equal("cTboiaYM1YOuL/AOmWEokNqOgrXGF3ZbpDqppdjzSTw$", fromBase64.Token.UniqueID);

            string aetx = "<wap-provisioningdoc><characteristic type=\"EnrollmentToken\"><characteristic type=\"AET\">" +
                          "<parm name=\"AET\" datatype=\"string\" value=\"" + token.Base64 + "\" /></characteristic></characteristic></wap-provisioningdoc>";
            var fromAetx = new AppEnrollToken();
            Assert.True(fromAetx.FromAetx(aetx));
            Assert.True(fromAetx.Valid);
            Assert.Equal("ENTERPRISE_ID_PLACEHOLDER", fromAetx.Token.EnterpriseId.Value);
        }

        [Fact]
        public void TokenWithoutSignatureKeysIsNotValid()
        {
            var token = new AppEnrollToken { Xml = "<AET><EnterpriseId Value=\"e\" /></AET>" };

            Assert.False(token.Valid);
            Assert.Null(new AppEnrollToken { Xml = "not xml" }.Token);
        }

        [Theory]
        [InlineData("http://host/apps/app.xap", 8.0f, true)]
        [InlineData("http://host/apps/app.appx", 8.0f, false)]
        [InlineData("http://host/apps/app.APPX", 8.1f, true)]
        [InlineData("http://host/install?file=app.xap", 8.0f, true)]
        [InlineData("app.zip", 10f, false)]
        public void DeviceSupportDependsOnPackageKindAndOsVersion(string uri, float version, bool supported)
        {
            Assert.Equal(supported, AppStoreParameters.IsDeviceSupported(version, uri));
        }
    }

    public class ToolsTests
    {
        [Fact]
        public void ETagIsTheBase64Sha1OfTheContentReadOnce()
        {
            int calls = 0;
            byte[] content = Encoding.UTF8.GetBytes("resource");
            var tagged = new ETaggedContent(() => { calls++; return content; });

            Assert.Equal(Convert.ToBase64String(SHA1.HashData(content)), tagged.ETag);
            Assert.Same(content, tagged.Content);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void StringResourcesConvertToUtf8()
        {
            Assert.True(ResourceConverter.TryGetConverter(typeof(string), out var converter));
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, converter("é"));
            Assert.False(ResourceConverter.TryGetConverter(typeof(int), out _));
        }
    }

    public class CollectionsTests
    {
        [Fact]
        public void PagifyCutsTheSourceIntoPagesInOrder()
        {
            var pages = Enumerable.Range(1, 7).Pagify(3).Select(page => page.ToArray()).ToList();

            Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, new[] { 7 } }, pages);
            Assert.Empty(new int[0].Pagify(3));
        }

        [Fact]
        public void NextPageBeforeTheCurrentOneIsReadThrows()
        {
            using (var pages = Enumerable.Range(1, 7).Pagify(3).GetEnumerator())
            {
                Assert.True(pages.MoveNext());
                Assert.Throws<InvalidOperationException>(() => pages.MoveNext());
            }
        }

        [Fact]
        public void SinglePassCacheCountedFirstCanStillBeEnumeratedOnce()
        {
            var cached = Enumerable.Range(1, 3).Select(i => i).Cache(allowSecondPass: false);

            Assert.Equal(3, cached.Count);
            Assert.Equal(new[] { 1, 2, 3 }, cached);
            Assert.Throws<InvalidOperationException>(() => cached.GetEnumerator());
        }
    }

    public class DiagnosticsTests
    {
        private sealed class RecordingTracer : ITracer
        {
            public readonly List<(TraceLevel Level, string Text)> Lines = new List<(TraceLevel, string)>();

            public void Write(TraceLevel traceLevel, string text) => Lines.Add((traceLevel, text));
        }

        [Fact]
        public void ProgramTraceWritesLogNameAndMessageToTheTracer()
        {
            var tracer = new RecordingTracer();
            IProgramTrace trace = new TracerProgramTrace(tracer);

            trace.Write(TraceLevel.Warning, "Db", "open {0}");

            Assert.Equal((TraceLevel.Warning, "[Db] open {0}"), tracer.Lines.Single());
        }

        [Fact]
        public void ExceptionsAreTracedWithTheirDetailsAndMessage()
        {
            var tracer = new RecordingTracer();

            tracer.WriteError(new InvalidOperationException("boom"), "while {0}", "saving");

            Assert.Equal(TraceLevel.Error, tracer.Lines.Single().Level);
            Assert.Contains("System.InvalidOperationException: boom", tracer.Lines.Single().Text);
            Assert.EndsWith("while saving" + Environment.NewLine, tracer.Lines.Single().Text);
        }
    }
}
