using System;
using System.Collections.Concurrent;
using Dratavo.RemoteControl.Server.Interfaces;

namespace Dratavo.RemoteControl.Server
{
	/// <summary>
	/// Device Context
	/// </summary>
	public class SessionContext
	{
		/// <summary>
		/// constructor
		/// </summary>
		public SessionContext()
		{
			// Created once here, and the private setter keeps the same concurrent dictionary for
			// the whole life of the context. Several threads can update it without it ever being
			// replaced.
			Clients = new ConcurrentDictionary<Int32, ClientContext>();
		}

		/// <summary>Device Model</summary>
		public string DeviceModel { get; set; }

		/// <summary>Device Screen Width</summary>
		public Int32 ScreenWidth { get; set; }

		/// <summary>Device Screen Height</summary>
		public Int32 ScreenHeight { get; set; }

		/// <summary>Connected clients</summary>
		public ConcurrentDictionary<Int32, ClientContext> Clients { get; private set; }

        /// <summary>
        /// Device version for smartphone RC(10XX) and tablet RC(80XX-90XX) 
        /// </summary>
        public byte DeviceVersionHI { get; set; }

        /// <summary>
        /// Device version for smartphone RC (little endian) 
        /// </summary>
        public byte DeviceVersionLow { get; set; }

		/// <summary>
		/// flag whether if device enabled user interaction
		/// </summary>
		public bool DisableUserInteraction { get; set; }

		/// <summary>
		/// flag whether if device enabled display
		/// </summary>
		public bool DisableUserDisplay { get; set; }

        /// <summary>
        /// device rotation
        /// </summary>
        public Int32 Rotation { get; set; }

		/// <summary>
		/// client side rotation
		/// </summary>
		public Int32 ClientSideRotation { get; set; }

        /// <summary>
        /// flags
        /// </summary>
        public Int32 Flags { get; set; }

        /// <summary>
        /// Device OS Type
        /// </summary>
		public Int32 OSType { get; set; }
        
	}
}
