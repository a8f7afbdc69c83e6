using System.Collections.Generic;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>
    /// Keeps track of which connection is subscribed to which features.
    /// </summary>
    internal interface ISubscriptionController
    {
        /// <summary>
        /// Manages subscription and removal of consumers from the subscription dictionary.
        /// Creates the dictionary of Features and its Subscriptions.
        /// </summary>
        /// <param name="connectionId">The connectionId to subscribe or unsubscribe</param>
        /// <param name="subscriptions">List of Features as the key of the subscription</param>
        void Subscribe(string connectionId, List<string> subscriptions);

        /// <summary>
        /// Removes a consumer from all subscriptions
        /// </summary>
        /// <param name="connectionId">The connectionId to unsubscribe</param>
        void Unsubscribe(string connectionId);

        /// <summary>
        /// Gets a list of all of the subscribed Features
        /// </summary>
        /// <returns>A list of Features being subscribed to</returns>
        HashSet<string> GetSubscribedFeatures();
    }
}
