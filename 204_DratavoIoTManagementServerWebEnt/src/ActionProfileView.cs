namespace Dratavo.IoT.ManagementServer.WebEntities
{
    using System.Collections.Generic;
    using System.Linq;

    using DataStructures.SystemComponentEntities;

    using Newtonsoft.Json;

    /// <summary>
    /// Represents an action profile
    /// </summary>
    public class ActionProfileView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionProfileView"/> class.
        /// </summary>
        public ActionProfileView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionProfileView"/> class.
        /// </summary>
        /// <param name="actionProfile">action profile instance to convert into webentities model instance.</param>
        public ActionProfileView(ActionProfile actionProfile)
        {
            // The profile must not be null; reading its Id throws a NullReferenceException
            // otherwise.
            Id = actionProfile.Id;
            DeviceTypeId = actionProfile.DeviceTypeId;
            Name = actionProfile.Name;
            // A null action list stays null instead of becoming empty, so readers of Actions must
            // check for null. Otherwise each action is wrapped in a new BrowserInputActionView,
            // keeping the original order.
            Actions = actionProfile.Actions?.Select(browserInputAction => new BrowserInputActionView(browserInputAction)).ToList();
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the device type id.
        /// </summary>
        [JsonProperty("deviceTypeId")]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the browser input actions
        /// </summary>
        [JsonProperty("actions")]
        public List<BrowserInputActionView> Actions { get; set; }

        /// <summary>
        /// Returns an instance of the <see cref="ActionProfile"/> with the same values as this instance.
        /// </summary>
        /// <returns>an instance of the <see cref="ActionProfile"/> with the same values as this instance.</returns>
        public ActionProfile ConvertToDataStructure()
        {
            // A null Actions converts back to null, so a round trip from ActionProfile and back
            // keeps a missing list missing rather than turning it into an empty one.
            return new ActionProfile()
            {
                Actions = Actions?.Select(action => action.ConvertToDataStructure()).ToList(),
                DeviceTypeId = DeviceTypeId,
                Id = Id,
                Name = Name
            };
        }
    }
}
