using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Messaging.Configuration
{
	/// <summary>
	/// The "messaging" section:
	/// <c>&lt;messaging&gt;&lt;restMessenger maxRetries="5"&gt;&lt;messages&gt;&lt;message name="Ticket.Created"&gt;&lt;recipients&gt;&lt;restApi name="history" baseUri="https://host:8443/history/" /&gt;&lt;/recipients&gt;&lt;/message&gt;&lt;/messages&gt;&lt;/restMessenger&gt;&lt;/messaging&gt;</c>.
	/// </summary>
	public class MessagingConfigSection : ConfigurationSection
	{
		[ConfigurationProperty("restMessenger")]
		public RestMessengerConfigElement RestMessenger
		{
			get
			{
				// System.Configuration creates this element with default values when restMessenger
				// is absent.
				return (RestMessengerConfigElement) this["restMessenger"];
			}
		}
	}

	/// <summary>
	/// A message name and the services it is delivered to.
	/// </summary>
	public class RestMessageConfigElement : ConfigurationElement
	{
		/// <summary>
		/// Name is the key GetElementKey returns, so every message must have one.
		/// </summary>
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			get
			{
				return (string) this["name"];
			}
		}

		[ConfigurationProperty("recipients")]
		public RestApiConfigElementCollection Recipients
		{
			get
			{
				return (RestApiConfigElementCollection) this["recipients"];
			}
		}
	}

	/// <summary>
	/// The attribute and the two overrides must agree. With BasicMap the children are read as plain
	/// "message" elements, without add, remove or clear tags.
	/// </summary>
	[ConfigurationCollection(typeof(RestMessageConfigElement), AddItemName = "message", CollectionType = ConfigurationElementCollectionType.BasicMap)]
	public class RestMessageConfigCollection : ConfigurationElementCollection, IEnumerable<RestMessageConfigElement>
	{
		protected override string ElementName => "message";

		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

		protected override ConfigurationElement CreateNewElement()
		{
			return new RestMessageConfigElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((RestMessageConfigElement) element).Name;
		}

		IEnumerator<RestMessageConfigElement> IEnumerable<RestMessageConfigElement>.GetEnumerator()
		{
			// The non-generic enumerator yields ConfigurationElement, so each item is cast to the
			// typed element.
			foreach (RestMessageConfigElement element in (IEnumerable) this)
			{
				yield return element;
			}
		}
	}
}
