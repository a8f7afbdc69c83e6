/*
 * Chooses which CA template view to build for incoming JSON from its authorityType value, for the
 * base converter to fill.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities
{
    using System;
    using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
    using WebEntities.Certificates;
    using Newtonsoft.Json;
    using NJsonSchema.Converters;
    using Newtonsoft.Json.Linq;
    public class CATemplateJsonConverter : JsonCreationConverter<Certificates.CATemplateView>
    {
        public CATemplateJsonConverter(string discriminator) : base(discriminator)
        {
        }

        protected override Certificates.CATemplateView Create(Type objectType, JObject jObject)
        {
            // JSON without an authorityType field gets no view, and null is returned.
            if (jObject == null || jObject["authorityType"] == null)
            {
                return null;
            }

            CAType type;
            // If the value does not parse, type stays at CAType's default and goes through the
            // same comparisons as any other value.
            Enum.TryParse(jObject["authorityType"].ToString(), out type);

            if (type == CAType.GenericSCEP)
            {
                return new GenericSCEPTemplateView();
            }
            else if (type == CAType.AdcsSCEP)
            {
                return new AdcsTemplateView();
            }
            else
            {
                return null;
            }
        }
    }
}
