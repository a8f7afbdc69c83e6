/*
 * Wraps a notification-service questionnaire contract as a NotificationView. The constructor
 * copies Id and Kind into the base, and the score question, lowest and highest score messages and
 * follow-up questions into its own properties, each under one camelCase JSON name for both
 * serializers.
 */
using Newtonsoft.Json;
using Dratavo.NotificationService.Api.Contracts;

namespace Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews
{
	public class NetPromoterScoreQuestionnaireView : NotificationView
	{
		public NetPromoterScoreQuestionnaireView(NetPromoterScoreQuestionary netPromoterScoreQuestionary)
		{
			Id = netPromoterScoreQuestionary.Id;
			Kind = netPromoterScoreQuestionary.Kind;
			ScoreQuestion = netPromoterScoreQuestionary.ScoreQuestion;
			LowestScoreMessage = netPromoterScoreQuestionary.LowestScoreMessage;
			HighestScoreMessage = netPromoterScoreQuestionary.HighestScoreMessage;
			Questions = netPromoterScoreQuestionary.Questions;
		}

		[JsonProperty("highestScoreMessage")]
		[System.Text.Json.Serialization.JsonPropertyName("highestScoreMessage")]
		public string HighestScoreMessage { get; set; }

		/// <summary>
		/// Mirrors the base Id under the same JSON name, so whichever property a serializer binds,
		/// it reads and writes the one stored value.
		/// </summary>
		[JsonProperty("id")]
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get => base.Id; set => base.Id = value; }

		[JsonProperty("lowestScoreMessage")]
		[System.Text.Json.Serialization.JsonPropertyName("lowestScoreMessage")]
		public string LowestScoreMessage { get; set; }

		[JsonProperty("questions")]
		[System.Text.Json.Serialization.JsonPropertyName("questions")]
		public string[] Questions { get; set; }

		[JsonProperty("scoreQuestion")]
		[System.Text.Json.Serialization.JsonPropertyName("scoreQuestion")]
		public string ScoreQuestion { get; set; }
	}
}
