namespace Dratavo.IoT.ManagementServer.WebEntities.NotificationServiceViews
{
    using System;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using NJsonSchema.NewtonsoftJson.Converters;
    using Dratavo.NotificationService.Api.Contracts;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Questionnaire notification; the view copies the contract fields.
    /// </summary>
    public class NetPromoterScoreQuestionnaireView : NotificationView
    {
        public NetPromoterScoreQuestionnaireView(NetPromoterScoreQuestionary netPromoterScoreQuestionary)
        {
            Id = netPromoterScoreQuestionary.Id;
            Kind = netPromoterScoreQuestionary.Kind;
            ScoreQuestion = netPromoterScoreQuestionary.ScoreQuestion;
            LowestScoreMessage = netPromoterScoreQuestionary.LowestScoreMessage;
            HighestScoreMessage = netPromoterScoreQuestionary.HighestScoreMessage;
            // The questions array is shared with the source contract.
            Questions = netPromoterScoreQuestionary.Questions;
        }
        
        /// <summary>
        /// The message appropriate for the end of the spectrum with the highest score.
        /// </summary>
        [JsonProperty("highestScoreMessage")]
        [System.Text.Json.Serialization.JsonPropertyName("highestScoreMessage")]
        public string HighestScoreMessage { get; set; }
        
        /// <summary>
        /// Hides the base Id with a new property of the same name; it reads and writes the base
        /// value, so code typed as NotificationView sees the Id as well.
        /// </summary>
        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public new string Id { get => base.Id; set => base.Id = value; }
        
        /// <summary>
        /// The message appropriate for the end of the spectrum with the lowest score.
        /// </summary>
        [JsonProperty("lowestScoreMessage")]
        [System.Text.Json.Serialization.JsonPropertyName("lowestScoreMessage")]
        public string LowestScoreMessage { get; set; }
        
        /// <summary>
        /// Array of strings for the Questions to be presented to the user when responding to the Questionnaire.
        /// </summary>
        [JsonProperty("questions")]
        [System.Text.Json.Serialization.JsonPropertyName("questions")]
        public string[] Questions { get; set; }
        
        /// <summary>
        /// The phrase containing the type of question to be presented to the user. Ex: How likely would you be to recommend this product?
        /// </summary>
        [JsonProperty("scoreQuestion")]
        [System.Text.Json.Serialization.JsonPropertyName("scoreQuestion")]
        public string ScoreQuestion { get; set; }
    }
    
    /// <summary>
    /// Newtonsoft writes the concrete type under "discriminator", while System.Text.Json writes the
    /// notification kind number under "Kind"; both must stay registered for every derived view.
    /// </summary>
    [KnownType(typeof(PublicAnnouncementView))]
    [KnownType(typeof(NetPromoterScoreQuestionnaireView))]
    [Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
    [JsonDerivedType(typeof(NetPromoterScoreQuestionnaireView), (int)NotificationKind.Questionnaire)]
    [JsonDerivedType(typeof(PublicAnnouncementView), (int)NotificationKind.Announcement)]
    public class NotificationView
    {
        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// For System.Text.Json the discriminator key "Kind" is separate from this "kind" property.
        /// </summary>
        [JsonProperty("kind")]
        [System.Text.Json.Serialization.JsonPropertyName("kind")]
        public NotificationKind Kind { get; set; }
    }
    
    /// <summary>
    /// Announcement notification shown to the user, optionally with a follow-up link.
    /// </summary>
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
            // The contract property is spelled CanBeDissmissed and must be read by that name.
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
        
        [JsonProperty("followUpUri")]
        [System.Text.Json.Serialization.JsonPropertyName("followUpUri")]
        public Uri FollowUpUri { get; set; }
        
        /// <summary>
        /// Same hiding of the base Id as in the questionnaire view; it reads and writes the base
        /// value.
        /// </summary>
        [JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public new string Id { get => base.Id; set => base.Id = value; }
    }
}
