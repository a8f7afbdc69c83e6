/*
 * Serves as the base view for notifications, which both serializers read and write
 * polymorphically. Newtonsoft.Json goes through NJsonSchema's JsonInheritanceConverter with a
 * "discriminator" property and the KnownType list. System.Text.Json uses a "Kind" discriminator
 * with 1 for questionnaires and 2 for announcements.
 */
using NJsonSchema.NewtonsoftJson.Converters;
using Newtonsoft.Json;
using Dratavo.NotificationService.Api.Contracts;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews
{
	[Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
	[KnownType(typeof(PublicAnnouncementView))]
	[KnownType(typeof(NetPromoterScoreQuestionnaireView))]
	[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
	[JsonDerivedType(typeof(NetPromoterScoreQuestionnaireView), 1)]
	[JsonDerivedType(typeof(PublicAnnouncementView), 2)]
	public class NotificationView
	{
		[JsonProperty("id")]
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonProperty("kind")]
		[System.Text.Json.Serialization.JsonPropertyName("kind")]
		public NotificationKind Kind { get; set; }
	}
}
