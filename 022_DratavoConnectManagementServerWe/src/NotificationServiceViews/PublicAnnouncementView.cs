/*
 * Wraps a notification-service announcement contract as a NotificationView. The constructor copies
 * Id and Kind into the base, and the title, text, follow-up link and text, and dismissal flag into
 * its own properties, each under one camelCase JSON name for both serializers.
 */
using Newtonsoft.Json;
using Dratavo.NotificationService.Api.Contracts;
using System;

namespace Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews
{
	public class PublicAnnouncementView : NotificationView
	{
		public PublicAnnouncementView(PublicAnnouncement publicAnnouncement)
		{
			Id = publicAnnouncement.Id;
			Kind = publicAnnouncement.Kind;
			AnnouncementTitle = publicAnnouncement.AnnouncementTitle;
			AnnouncementText = publicAnnouncement.AnnouncementText;
			FollowUpUri = publicAnnouncement.FollowUpUri;
			FollowUpText = publicAnnouncement.FollowUpText;
			// The contract's CanBeDissmissed value is exposed here under the name canBeDismissed.
			CanBeDismissed = publicAnnouncement.CanBeDissmissed;
		}

		[JsonProperty("announcementText")]
		[System.Text.Json.Serialization.JsonPropertyName("announcementText")]
		public string AnnouncementText { get; set; }

		[JsonProperty("announcementTitle")]
		[System.Text.Json.Serialization.JsonPropertyName("announcementTitle")]
		public string AnnouncementTitle { get; set; }

		[JsonProperty("canBeDismissed")]
		[System.Text.Json.Serialization.JsonPropertyName("canBeDismissed")]
		public bool CanBeDismissed { get; set; }

		[JsonProperty("followUpText")]
		[System.Text.Json.Serialization.JsonPropertyName("followUpText")]
		public string FollowUpText { get; set; }

		/// <summary>
		/// Typed as Uri and assigned straight from the contract, so both serializers write it in
		/// its string form.
		/// </summary>
		[JsonProperty("followUpUri")]
		[System.Text.Json.Serialization.JsonPropertyName("followUpUri")]
		public Uri FollowUpUri { get; set; }

		/// <summary>
		/// Redeclares Id with the same JSON name, hiding the base property; it reads and
		/// writes the base value.
		/// </summary>
		[JsonProperty("id")]
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public new string Id { get => base.Id; set => base.Id = value; }
	}
}
